// Stand-in for the Emgu.CV package: Image<TColor, TDepth>, in plain C#. The pixels are a
// TDepth[rows, cols, channels] array shared with the image's Mat; channels follow the colour
// type (Bgr: blue, green, red). Files are read and written through WPF's codecs.
using System.Drawing;
using System.Numerics;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV;

public class Image<TColor, TDepth> : IInputOutputArray, IDisposable
    where TColor : struct, IColor
    where TDepth : struct, INumber<TDepth>
{
    private static readonly int Channels = new TColor().Dimension;
    private readonly Mat _mat;

    public Image(int width, int height) { _mat = new Mat(new TDepth[height, width, Channels]); }

    public Image(Size size) : this(size.Width, size.Height) { }

    /// <summary>An image filled with one colour.</summary>
    public Image(int width, int height, TColor value) : this(width, height)
    {
        var c = Color(value);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                for (int k = 0; k < Channels; k++) Data[y, x, k] = FromDouble(c[k]);
    }

    /// <summary>Reads an image file, converted to this colour and depth.</summary>
    public Image(string fileName)
    {
        var (w, h, bgra) = ImageFile.Read(fileName);
        var v = new double[w * h * 4];
        for (int i = 0; i < v.Length; i++) v[i] = bgra[i];
        _mat = new Mat(Mat.FromDoubles(h, w, Channels, typeof(TDepth), ConvertColor(v, w * h, "Bgra", ColorName)));
    }

    /// <summary>Copies the pixels of a buffer with the given row stride in bytes.</summary>
    public Image(int width, int height, int stride, IntPtr scan0) : this(width, height)
    {
        // The rows are copied into the image's own array, so later changes to the buffer do not
        // show in the image. In Emgu this constructor wraps the given memory without copying it.
        int row = width * Channels * System.Runtime.InteropServices.Marshal.SizeOf<TDepth>();
        for (int y = 0; y < height; y++)
            unsafe { Buffer.MemoryCopy((void*)(scan0 + y * stride), (void*)(_mat.DataPointer + y * row), row, row); }
    }

    private Image(Mat mat) { _mat = mat; }

    internal static Image<TColor, TDepth> FromMat(Mat m)
    {
        string from = m.NumberOfChannels switch { 1 => "Gray", 4 => "Bgra", _ => "Bgr" };
        return Create(m.Cols, m.Rows, ConvertColor(m.ToDoubles(), m.Rows * m.Cols, from, ColorName));
    }

    internal static Image<TColor, TDepth> Create(int width, int height, double[] v)
        => new(new Mat(Mat.FromDoubles(height, width, Channels, typeof(TDepth), v)));

    private static string ColorName => typeof(TColor).Name;

    public TDepth[,,] Data => (TDepth[,,])_mat.Data3;
    public Mat Mat => _mat;
    public int Width => _mat.Cols;
    public int Height => _mat.Rows;
    public int Cols => _mat.Cols;
    public int Rows => _mat.Rows;
    public Size Size => new(Width, Height);
    public int NumberOfChannels => Channels;

    public TColor this[int row, int col]
    {
        get
        {
            var s = new double[4];
            for (int c = 0; c < Channels; c++) s[c] = double.CreateTruncating(Data[row, col, c]);
            return new TColor { MCvScalar = MCvScalar.From(s) };
        }
        set
        {
            var c = Color(value);
            for (int k = 0; k < Channels; k++) Data[row, col, k] = FromDouble(c[k]);
        }
    }

    /// <summary>One channel as a gray image.</summary>
    public Image<Gray, TDepth> this[int channel] => Split()[channel];

    public static Image<TColor, TDepth> operator +(Image<TColor, TDepth> a, Image<TColor, TDepth> b)
    {
        var v = a.Get(); var w = b.Get();
        for (int i = 0; i < v.Length; i++) v[i] += w[i];
        return a.New(v);
    }

    private static TDepth FromDouble(double d) =>
        typeof(TDepth) == typeof(float) || typeof(TDepth) == typeof(double) ? TDepth.CreateTruncating(d) : TDepth.CreateSaturating(Math.Round(d));

    private static double[] Color(TColor color) { var s = color.MCvScalar; return new[] { s.V0, s.V1, s.V2, s.V3 }; }

    private double[] Get() => _mat.ToDoubles();
    private void Set(double[] v)
    {
        var a = Mat.FromDoubles(Height, Width, Channels, typeof(TDepth), v);
        Array.Copy(a, _mat.Data3, a.Length);
    }
    private Image<TColor, TDepth> New(double[] v) => Create(Width, Height, v);

    /// <summary>Converts between Gray, Bgr, Bgra and Rgb pixels (gray = 0.299 R + 0.587 G + 0.114 B).</summary>
    internal static double[] ConvertColor(double[] v, int pixels, string from, string to)
    {
        if (from == to) return v;
        int nf = v.Length / Math.Max(1, pixels), nt = to == "Gray" ? 1 : to == "Bgra" ? 4 : 3;
        var r = new double[pixels * nt];
        for (int i = 0; i < pixels; i++)
        {
            double b, g, red;
            if (nf == 1) b = g = red = v[i];
            else if (from == "Rgb") { red = v[i * nf]; g = v[i * nf + 1]; b = v[i * nf + 2]; }
            else { b = v[i * nf]; g = v[i * nf + 1]; red = v[i * nf + 2]; }
            switch (to)
            {
                case "Gray": r[i] = 0.299 * red + 0.587 * g + 0.114 * b; break;
                case "Rgb": r[i * 3] = red; r[i * 3 + 1] = g; r[i * 3 + 2] = b; break;
                default:
                    r[i * nt] = b; r[i * nt + 1] = g; r[i * nt + 2] = red;
                    if (nt == 4) r[i * nt + 3] = nf == 4 ? v[i * nf + 3] : 255;
                    break;
            }
        }
        return r;
    }

    /// <summary>The same pixels in another colour and depth; values keep their scale.</summary>
    public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
        where TOtherColor : struct, IColor where TOtherDepth : struct, INumber<TOtherDepth>
        => Image<TOtherColor, TOtherDepth>.Create(Width, Height, ConvertColor(Get(), Width * Height, ColorName, typeof(TOtherColor).Name));

    public Image<TColor, TDepth> Clone() => New(Get());
    public Image<TColor, TDepth> CopyBlank() => new(Width, Height);

    public Image<Gray, TDepth>[] Split()
    {
        var v = Get(); int p = Width * Height;
        var r = new Image<Gray, TDepth>[Channels];
        for (int c = 0; c < Channels; c++)
        {
            var ch = new double[p];
            for (int i = 0; i < p; i++) ch[i] = v[i * Channels + c];
            r[c] = Image<Gray, TDepth>.Create(Width, Height, ch);
        }
        return r;
    }

    public Image<TColor, TDepth> Mul(double scale) => New(Get().Select(p => p * scale).ToArray());

    public Image<TColor, TDepth> Sub(Image<TColor, TDepth> img)
    {
        var a = Get(); var b = img.Get();
        for (int i = 0; i < a.Length; i++) a[i] -= b[i];
        return New(a);
    }

    /// <summary>Pixels where the mask is non-zero ANDed with the colour (integer depths; float pixels are kept), others zero.</summary>
    public Image<TColor, TDepth> And(TColor val, Image<Gray, byte>? mask = null)
    {
        var v = Get(); var c = Color(val); var m = mask?.Get();
        bool integer = typeof(TDepth) != typeof(float) && typeof(TDepth) != typeof(double);
        for (int i = 0; i < v.Length; i++)
        {
            if (m != null && m[i / Channels] == 0) { v[i] = 0; continue; }
            int k = i % Channels;
            v[i] = integer ? ((long)v[i] & (long)c[k]) : (c[k] != 0 ? v[i] : 0);
        }
        return New(v);
    }

    public void AvgSdv(out TColor average, out MCvScalar sdv, Image<Gray, byte>? mask = null)
    {
        var mean = PixelMath.Mean(Get(), Height, Width, Channels, mask?.Get(), out var s);
        average = new TColor { MCvScalar = MCvScalar.From(mean) };
        sdv = MCvScalar.From(s);
    }

    public TColor GetAverage(Image<Gray, byte>? mask = null)
    {
        AvgSdv(out var average, out _, mask);
        return average;
    }

    public Image<TColor, TDepth> Resize(int width, int height, Inter interpolationType)
        => Create(width, height, PixelMath.Resize(Get(), Height, Width, Channels, width, height, interpolationType));

    public Image<TColor, TDepth> Resize(double scale, Inter interpolationType)
        => Resize(Math.Max(1, (int)Math.Round(Width * scale)), Math.Max(1, (int)Math.Round(Height * scale)), interpolationType);

    public Image<TColor, TDepth> SmoothGaussian(int kernelSize)
        => New(PixelMath.GaussianBlur(Get(), Height, Width, Channels, new Size(kernelSize, kernelSize), 0, 0, BorderType.Reflect101));

    public Image<TColor, TDepth> Rotate(double angle, TColor background)
        => New(PixelMath.Rotate(Get(), Height, Width, Channels, angle, Color(background)));

    /// <summary>
    /// lineType and shift are ignored: lines are never anti-aliased and points are read as whole
    /// pixels. OpenCV anti-aliases for AntiAlias and reads coordinates with shift fractional bits.
    /// </summary>
    public void DrawPolyline(Point[] pts, bool isClosed, TColor color, int thickness = 1, LineType lineType = LineType.EightConnected, int shift = 0)
    {
        var v = Get(); var c = Color(color);
        for (int i = 0; i + 1 < pts.Length; i++) PixelMath.Line(v, Height, Width, Channels, pts[i], pts[i + 1], c, thickness);
        if (isClosed && pts.Length > 2) PixelMath.Line(v, Height, Width, Channels, pts[^1], pts[0], c, thickness);
        Set(v);
    }

    /// <summary>Draws the rectangle's outline, or fills it when the thickness is negative.</summary>
    public void Draw(Rectangle rect, TColor color, int thickness)
    {
        var v = Get(); var c = Color(color);
        if (thickness < 0)
        {
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++) PixelMath.SetPixel(v, Height, Width, Channels, x, y, c);
        }
        else
        {
            var p = new[] { new Point(rect.Left, rect.Top), new Point(rect.Right - 1, rect.Top), new Point(rect.Right - 1, rect.Bottom - 1), new Point(rect.Left, rect.Bottom - 1) };
            for (int i = 0; i < 4; i++) PixelMath.Line(v, Height, Width, Channels, p[i], p[(i + 1) % 4], c, thickness);
        }
        Set(v);
    }

    /// <summary>
    /// lineType and shift are ignored here, as in DrawPolyline, unlike OpenCV, which honours both.
    /// </summary>
    public void FillConvexPoly(Point[] pts, TColor color, LineType lineType = LineType.EightConnected, int shift = 0)
    {
        var v = Get();
        PixelMath.FillPoly(v, Height, Width, Channels, pts, Color(color));
        Set(v);
    }

    public void _EqualizeHist()
    {
        var v = Get();
        PixelMath.EqualizeHist(v, Channels);
        Set(v);
    }

    /// <summary>Writes the image (8 bits per channel) in the format of the file's extension.</summary>
    public void Save(string fileName) => ImageFile.Write(fileName, Width, Height, Bitmaps.ToBgra(_mat));

    Mat IInputArray.AsMat() => _mat;

    void IOutputArray.Assign(Mat result)
        => Set(ConvertColor(result.ToDoubles(), result.Rows * result.Cols, result.NumberOfChannels == 1 ? "Gray" : "Bgr", ColorName));

    public void Dispose() => _mat.Dispose();
}
