// Stand-in for the Emgu.CV package: the CvInvoke functions and DenseHistogram the program calls, in plain C#.
using System.Drawing;
using System.Numerics;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV;

public static class CvInvoke
{
    /// <summary>Reduces the image to one row (SingleRow) or one column (SingleCol); Default depth keeps the source's.</summary>
    public static void Reduce(IInputArray src, IOutputArray dst, ReduceDimension dim = ReduceDimension.Auto, ReduceType type = ReduceType.ReduceSum, DepthType dtype = DepthType.Default)
    {
        var m = src.AsMat();
        var r = PixelMath.Reduce(m.ToDoubles(), m.Rows, m.Cols, m.NumberOfChannels, dim, type, out int rows, out int cols);
        var t = dtype == DepthType.Default ? m.Data3.GetType().GetElementType()! : Mat.TypeOf(dtype);
        dst.Assign(Mat.Create(rows, cols, m.NumberOfChannels, t, r));
    }

    /// <summary>Smallest and largest value of a one-channel array and their first locations.</summary>
    public static void MinMaxLoc(IInputArray arr, ref double minVal, ref double maxVal, ref Point minLoc, ref Point maxLoc, IInputArray? mask = null)
    {
        var m = arr.AsMat();
        PixelMath.MinMax(m.ToDoubles(), m.Rows, m.Cols, m.NumberOfChannels, 0, mask?.AsMat().ToDoubles(), out minVal, out maxVal, out minLoc, out maxLoc);
    }

    public static MCvScalar Mean(IInputArray src, IInputArray? mask = null)
    {
        var m = src.AsMat();
        return MCvScalar.From(PixelMath.Mean(m.ToDoubles(), m.Rows, m.Cols, m.NumberOfChannels, mask?.AsMat().ToDoubles(), out _));
    }

    public static void GaussianBlur(IInputArray src, IOutputArray dst, Size ksize, double sigmaX, double sigmaY = 0, BorderType borderType = BorderType.Reflect101)
    {
        var m = src.AsMat();
        var r = PixelMath.GaussianBlur(m.ToDoubles(), m.Rows, m.Cols, m.NumberOfChannels, ksize, sigmaX, sigmaY, borderType);
        dst.Assign(Mat.Create(m.Rows, m.Cols, m.NumberOfChannels, m.Data3.GetType().GetElementType()!, r));
    }
}

/// <summary>A one-dimensional histogram with uniform bins over [min, max); its counts are a binSize x 1 float Mat.</summary>
public class DenseHistogram : Mat
{
    private readonly int _binSize;
    private readonly RangeF _range;

    public DenseHistogram(int binSize, RangeF range) : base(new float[binSize, 1, 1])
    {
        _binSize = binSize;
        _range = range;
    }

    public Mat Mat => this;

    public void Calculate<TDepth>(Image<Gray, TDepth>[] imgs, bool accumulate, Image<Gray, byte>? mask)
        where TDepth : struct, INumber<TDepth>
    {
        var counts = (float[,,])Data3;
        if (!accumulate) Clear();
        var m = mask == null ? null : ((IInputArray)mask).AsMat().ToDoubles();
        double scale = _binSize / (double)(_range.Max - _range.Min);
        foreach (var img in imgs)
        {
            var v = ((IInputArray)img).AsMat().ToDoubles();
            for (int i = 0; i < v.Length; i++)
            {
                if (m != null && m[i] == 0) continue;
                int bin = (int)Math.Floor((v[i] - _range.Min) * scale);
                if (bin >= 0 && bin < _binSize) counts[bin, 0, 0]++;
            }
        }
    }

    public void Clear() => Array.Clear(Data3);
}
