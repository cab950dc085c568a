// Stand-in for the Emgu.CV package: Mat, Matrix<T> and the array interfaces, in plain C#.
// A Mat holds its pixels in a pinned T[rows, cols, channels] array (byte, float or double).
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;

namespace Emgu.CV;

public interface IInputArray { internal Mat AsMat(); }
public interface IOutputArray { internal void Assign(Mat result); }
public interface IInputOutputArray : IInputArray, IOutputArray { }

public class Mat : IInputOutputArray, IDisposable
{
    /// <summary>
    /// An empty Mat reports depth Cv32F with one channel here, whereas an empty OpenCV Mat has type
    /// CV_8UC1, which is depth Cv8U.
    /// </summary>
    private Array _data = new float[0, 0, 1];
    private GCHandle _handle;

    public Mat() { }

    internal Mat(Array data) { SetData(data); }

    internal Array Data3 => _data;
    public int Rows => _data.GetLength(0);
    public int Cols => _data.GetLength(1);
    public int NumberOfChannels => _data.GetLength(2);
    public DepthType Depth => DepthOf(_data.GetType().GetElementType()!);
    /// <summary>The bytes of one row; rows here are packed, with no padding.</summary>
    public int Step => Cols * NumberOfChannels * Marshal.SizeOf(_data.GetType().GetElementType()!);
    public IntPtr DataPointer => _handle.IsAllocated ? _handle.AddrOfPinnedObject() : IntPtr.Zero;

    internal void SetData(Array data)
    {
        if (_handle.IsAllocated) _handle.Free();
        _data = data;
        _handle = GCHandle.Alloc(data, GCHandleType.Pinned);
    }

    /// <summary>
    /// sbyte and short elements (Cv8S, Cv16S) throw NotSupportedException in this stub, although
    /// OpenCV supports those depths.
    /// </summary>
    internal static DepthType DepthOf(Type t) =>
        t == typeof(byte) ? DepthType.Cv8U : t == typeof(float) ? DepthType.Cv32F : t == typeof(double) ? DepthType.Cv64F
        : t == typeof(int) ? DepthType.Cv32S : t == typeof(ushort) ? DepthType.Cv16U : throw new NotSupportedException(t.Name);

    internal static Type TypeOf(DepthType d) => d switch
    {
        DepthType.Cv8U => typeof(byte), DepthType.Cv32F => typeof(float), DepthType.Cv64F => typeof(double),
        DepthType.Cv32S => typeof(int), DepthType.Cv16U => typeof(ushort), _ => throw new NotSupportedException(d.ToString())
    };

    /// <summary>The pixels as doubles, row by row, channels interleaved.</summary>
    internal double[] ToDoubles()
    {
        var r = new double[_data.Length];
        switch (_data)
        {
            case byte[,,] b: { int i = 0; foreach (var v in b) r[i++] = v; break; }
            case float[,,] f: { int i = 0; foreach (var v in f) r[i++] = v; break; }
            case double[,,] d: Buffer.BlockCopy(d, 0, r, 0, r.Length * 8); break;
            case int[,,] n: { int i = 0; foreach (var v in n) r[i++] = v; break; }
            case ushort[,,] u: { int i = 0; foreach (var v in u) r[i++] = v; break; }
        }
        return r;
    }

    /// <summary>A new array of the given depth holding the values, rounded and saturated for integer depths.</summary>
    internal static Array FromDoubles(int rows, int cols, int channels, Type t, double[] v)
    {
        var a = Array.CreateInstance(t, rows, cols, channels);
        int i = 0;
        switch (a)
        {
            case byte[,,] b: for (int y = 0; y < rows; y++) for (int x = 0; x < cols; x++) for (int c = 0; c < channels; c++) b[y, x, c] = (byte)Math.Clamp(Math.Round(v[i++], MidpointRounding.ToEven), 0, 255); break;
            case float[,,] f: for (int y = 0; y < rows; y++) for (int x = 0; x < cols; x++) for (int c = 0; c < channels; c++) f[y, x, c] = (float)v[i++]; break;
            case double[,,] d: Buffer.BlockCopy(v, 0, d, 0, v.Length * 8); break;
            case int[,,] n: for (int y = 0; y < rows; y++) for (int x = 0; x < cols; x++) for (int c = 0; c < channels; c++) n[y, x, c] = (int)Math.Clamp(Math.Round(v[i++]), int.MinValue, int.MaxValue); break;
            case ushort[,,] u: for (int y = 0; y < rows; y++) for (int x = 0; x < cols; x++) for (int c = 0; c < channels; c++) u[y, x, c] = (ushort)Math.Clamp(Math.Round(v[i++]), 0, 65535); break;
        }
        return a;
    }

    internal static Mat Create(int rows, int cols, int channels, Type t, double[] v) => new(FromDoubles(rows, cols, channels, t, v));

    /// <summary>The data as [rows, cols] (one channel) or [rows, cols, channels].</summary>
    public Array GetData(bool jagged = true)
    {
        // The jagged argument is ignored and the result is never flat. Emgu returns a
        // one-dimensional array when jagged is false.
        if (NumberOfChannels > 1) return (Array)_data.Clone();
        var t = _data.GetType().GetElementType()!;
        var r = Array.CreateInstance(t, Rows, Cols);
        for (int y = 0; y < Rows; y++)
            for (int x = 0; x < Cols; x++)
                r.SetValue(_data.GetValue(y, x, 0), y, x);
        return r;
    }

    /// <summary>Copies the values, converted to T, into the given flat array.</summary>
    public void CopyTo<T>(T[] data) where T : struct
    {
        var v = ToDoubles();
        for (int i = 0; i < Math.Min(v.Length, data.Length); i++)
            data[i] = (T)Convert.ChangeType(v[i], typeof(T));
    }

    public void CopyTo(IOutputArray dst) => dst.Assign(this);

    public void MinMax(out double[] minValues, out double[] maxValues, out System.Drawing.Point[] minLocations, out System.Drawing.Point[] maxLocations)
    {
        int n = NumberOfChannels;
        minValues = new double[n]; maxValues = new double[n];
        minLocations = new System.Drawing.Point[n]; maxLocations = new System.Drawing.Point[n];
        var v = ToDoubles();
        for (int c = 0; c < n; c++)
        {
            PixelMath.MinMax(v, Rows, Cols, n, c, null, out minValues[c], out maxValues[c], out minLocations[c], out maxLocations[c]);
        }
    }

    public Image<TColor, TDepth> ToImage<TColor, TDepth>() where TColor : struct, Structure.IColor where TDepth : struct, System.Numerics.INumber<TDepth>
        => Image<TColor, TDepth>.FromMat(this);

    Mat IInputArray.AsMat() => this;
    void IOutputArray.Assign(Mat result) => SetData((Array)result._data.Clone());

    public void Dispose()
    {
        if (_handle.IsAllocated) _handle.Free();
        GC.SuppressFinalize(this);
    }

    ~Mat() { if (_handle.IsAllocated) _handle.Free(); }
}

/// <summary>A one-channel matrix of T.</summary>
public class Matrix<T> : IInputOutputArray, IDisposable where T : struct
{
    public Matrix(int rows, int cols) { Data = new T[rows, cols]; }
    public T[,] Data { get; private set; }
    public int Rows => Data.GetLength(0);
    public int Cols => Data.GetLength(1);

    Mat IInputArray.AsMat()
    {
        var a = new T[Rows, Cols, 1];
        for (int y = 0; y < Rows; y++) for (int x = 0; x < Cols; x++) a[y, x, 0] = Data[y, x];
        return new Mat(a);
    }

    void IOutputArray.Assign(Mat result)
    {
        var v = result.ToDoubles();
        var data = new T[result.Rows, result.Cols];
        int n = result.NumberOfChannels;
        for (int y = 0; y < result.Rows; y++)
            for (int x = 0; x < result.Cols; x++)
                data[y, x] = (T)Convert.ChangeType(v[(y * result.Cols + x) * n], typeof(T));
        Data = data;
    }

    public void Dispose() { }
}
