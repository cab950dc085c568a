// Stand-in for the Emgu.CV package: the pixel work behind CvInvoke and Image, on flat double arrays
// (row by row, channels interleaved), written in plain C#.
using System.Drawing;
using Emgu.CV.CvEnum;

namespace Emgu.CV;

internal static class PixelMath
{
    public static void MinMax(double[] v, int rows, int cols, int n, int c, double[]? mask,
        out double min, out double max, out Point minLoc, out Point maxLoc)
    {
        min = double.MaxValue; max = double.MinValue; minLoc = new Point(-1, -1); maxLoc = new Point(-1, -1);
        for (int y = 0; y < rows; y++)
            for (int x = 0; x < cols; x++)
            {
                if (mask != null && mask[y * cols + x] == 0) continue;
                double p = v[(y * cols + x) * n + c];
                if (p < min) { min = p; minLoc = new Point(x, y); }
                if (p > max) { max = p; maxLoc = new Point(x, y); }
            }
        if (minLoc.X < 0) { min = 0; max = 0; }
    }

    /// <summary>Reduces to one row (SingleRow) or one column (SingleCol) per channel.</summary>
    public static double[] Reduce(double[] v, int rows, int cols, int n, ReduceDimension dim, ReduceType type, out int outRows, out int outCols)
    {
        bool toRow = dim != ReduceDimension.SingleCol;
        outRows = toRow ? 1 : rows; outCols = toRow ? cols : 1;
        int len = toRow ? rows : cols;
        var r = new double[outRows * outCols * n];
        for (int i = 0; i < (toRow ? cols : rows); i++)
            for (int c = 0; c < n; c++)
            {
                double acc = type == ReduceType.ReduceMax ? double.MinValue : type == ReduceType.ReduceMin ? double.MaxValue : 0;
                for (int j = 0; j < len; j++)
                {
                    double p = toRow ? v[(j * cols + i) * n + c] : v[(i * cols + j) * n + c];
                    acc = type switch { ReduceType.ReduceMax => Math.Max(acc, p), ReduceType.ReduceMin => Math.Min(acc, p), _ => acc + p };
                }
                r[i * n + c] = type == ReduceType.ReduceAvg && len > 0 ? acc / len : acc;
            }
        return r;
    }

    public static double[] Mean(double[] v, int rows, int cols, int n, double[]? mask, out double[] sdv)
    {
        var sum = new double[n]; var sq = new double[n]; long count = 0;
        for (int i = 0; i < rows * cols; i++)
        {
            if (mask != null && mask[i] == 0) continue;
            count++;
            for (int c = 0; c < n; c++) { double p = v[i * n + c]; sum[c] += p; sq[c] += p * p; }
        }
        sdv = new double[n];
        var mean = new double[n];
        if (count == 0) return mean;
        for (int c = 0; c < n; c++)
        {
            mean[c] = sum[c] / count;
            sdv[c] = Math.Sqrt(Math.Max(0, sq[c] / count - mean[c] * mean[c]));
        }
        return mean;
    }

    /// <summary>
    /// Every border type other than Replicate and Reflect is mapped as Reflect101, including
    /// Constant and Wrap. For example, index -2 with length 5 gives 2. OpenCV pads Constant with
    /// zeros.
    /// </summary>
    private static int Border(int i, int len, BorderType border)
    {
        if (len == 1) return 0;
        while (i < 0 || i >= len)
        {
            if (border == BorderType.Replicate) return Math.Clamp(i, 0, len - 1);
            if (border == BorderType.Reflect) i = i < 0 ? -i - 1 : 2 * len - i - 1;
            else i = i < 0 ? -i : 2 * len - i - 2;
        }
        return i;
    }

    private static double[] Kernel(int size, double sigma)
    {
        // OpenCV uses fixed tables for odd sizes up to 7 when no sigma is given, so size 3 gives
        // 0.25, 0.5, 0.25. This stub always uses the formula: size 3 gives sigma 0.8 and weights
        // of about 0.24, 0.52, 0.24.
        if (sigma <= 0) sigma = 0.3 * ((size - 1) * 0.5 - 1) + 0.8;
        var k = new double[size]; double s = 0;
        for (int i = 0; i < size; i++) { double x = i - (size - 1) / 2.0; k[i] = Math.Exp(-x * x / (2 * sigma * sigma)); s += k[i]; }
        for (int i = 0; i < size; i++) k[i] /= s;
        return k;
    }

    /// <summary>Separable Gaussian blur; a sigma of 0 is taken from the kernel size, as OpenCV does.</summary>
    public static double[] GaussianBlur(double[] v, int rows, int cols, int n, Size ksize, double sigmaX, double sigmaY, BorderType border)
    {
        if (sigmaY <= 0) sigmaY = sigmaX;
        int kw = ksize.Width > 0 ? ksize.Width : Math.Max(1, (int)Math.Round(sigmaX * 6 + 1) | 1);
        int kh = ksize.Height > 0 ? ksize.Height : Math.Max(1, (int)Math.Round(sigmaY * 6 + 1) | 1);
        var kx = Kernel(kw, sigmaX); var ky = Kernel(kh, sigmaY);
        var tmp = new double[v.Length]; var r = new double[v.Length];
        for (int y = 0; y < rows; y++)
            for (int x = 0; x < cols; x++)
                for (int c = 0; c < n; c++)
                {
                    double s = 0;
                    for (int k = 0; k < kw; k++) s += kx[k] * v[(y * cols + Border(x + k - kw / 2, cols, border)) * n + c];
                    tmp[(y * cols + x) * n + c] = s;
                }
        for (int y = 0; y < rows; y++)
            for (int x = 0; x < cols; x++)
                for (int c = 0; c < n; c++)
                {
                    double s = 0;
                    for (int k = 0; k < kh; k++) s += ky[k] * tmp[(Border(y + k - kh / 2, rows, border) * cols + x) * n + c];
                    r[(y * cols + x) * n + c] = s;
                }
        return r;
    }

    public static double[] Resize(double[] v, int rows, int cols, int n, int newCols, int newRows, Inter inter)
    {
        var r = new double[newRows * newCols * n];
        double sx = (double)cols / newCols, sy = (double)rows / newRows;
        for (int y = 0; y < newRows; y++)
            for (int x = 0; x < newCols; x++)
                for (int c = 0; c < n; c++)
                {
                    double p;
                    // Cubic and Area both fall to bilinear sampling here. OpenCV uses bicubic
                    // weights for Cubic and averages pixel areas for Area when shrinking.
                    if (inter == Inter.Nearest)
                        p = v[(Math.Min((int)(y * sy), rows - 1) * cols + Math.Min((int)(x * sx), cols - 1)) * n + c];
                    else
                        p = Bilinear(v, rows, cols, n, c, (x + 0.5) * sx - 0.5, (y + 0.5) * sy - 0.5);
                    r[(y * newCols + x) * n + c] = p;
                }
        return r;
    }

    private static double Bilinear(double[] v, int rows, int cols, int n, int c, double fx, double fy)
    {
        fx = Math.Clamp(fx, 0, cols - 1); fy = Math.Clamp(fy, 0, rows - 1);
        int x0 = (int)fx, y0 = (int)fy, x1 = Math.Min(x0 + 1, cols - 1), y1 = Math.Min(y0 + 1, rows - 1);
        double ax = fx - x0, ay = fy - y0;
        double top = v[(y0 * cols + x0) * n + c] * (1 - ax) + v[(y0 * cols + x1) * n + c] * ax;
        double bottom = v[(y1 * cols + x0) * n + c] * (1 - ax) + v[(y1 * cols + x1) * n + c] * ax;
        return top * (1 - ay) + bottom * ay;
    }

    /// <summary>Rotates clockwise by the angle (degrees) about the image centre, same size; uncovered pixels get the background.</summary>
    public static double[] Rotate(double[] v, int rows, int cols, int n, double angle, double[] background)
    {
        var r = new double[v.Length];
        double a = angle * Math.PI / 180, cos = Math.Cos(a), sin = Math.Sin(a);
        double cx = (cols - 1) / 2.0, cy = (rows - 1) / 2.0;
        for (int y = 0; y < rows; y++)
            for (int x = 0; x < cols; x++)
            {
                double dx = x - cx, dy = y - cy;
                double sx = cos * dx + sin * dy + cx, sy = -sin * dx + cos * dy + cy;
                bool inside = sx > -0.5 && sy > -0.5 && sx < cols - 0.5 && sy < rows - 0.5;
                for (int c = 0; c < n; c++)
                    r[(y * cols + x) * n + c] = inside ? Bilinear(v, rows, cols, n, c, sx, sy) : background[c];
            }
        return r;
    }

    public static void SetPixel(double[] v, int rows, int cols, int n, int x, int y, double[] color)
    {
        if (x < 0 || y < 0 || x >= cols || y >= rows) return;
        for (int c = 0; c < n; c++) v[(y * cols + x) * n + c] = color[c];
    }

    /// <summary>A Bresenham line with a square pen of the given thickness.</summary>
    public static void Line(double[] v, int rows, int cols, int n, Point p0, Point p1, double[] color, int thickness)
    {
        int dx = Math.Abs(p1.X - p0.X), dy = -Math.Abs(p1.Y - p0.Y), sx = p0.X < p1.X ? 1 : -1, sy = p0.Y < p1.Y ? 1 : -1;
        int err = dx + dy, x = p0.X, y = p0.Y, half = Math.Max(1, thickness) / 2;
        while (true)
        {
            // The pen is a square of side 2*(thickness/2)+1, so thickness 2 draws three pixels
            // wide. OpenCV draws thick lines as filled polygons with round ends.
            for (int oy = -half; oy <= half; oy++)
                for (int ox = -half; ox <= half; ox++)
                    SetPixel(v, rows, cols, n, x + ox, y + oy, color);
            if (x == p1.X && y == p1.Y) break;
            int e2 = 2 * err;
            if (e2 >= dy) { err += dy; x += sx; }
            if (e2 <= dx) { err += dx; y += sy; }
        }
    }

    /// <summary>Fills the polygon (pixel centres inside it) and draws its outline.</summary>
    public static void FillPoly(double[] v, int rows, int cols, int n, Point[] pts, double[] color)
    {
        if (pts.Length == 0) return;
        int minY = Math.Max(0, pts.Min(p => p.Y)), maxY = Math.Min(rows - 1, pts.Max(p => p.Y));
        var xs = new List<double>();
        for (int y = minY; y <= maxY; y++)
        {
            xs.Clear();
            for (int i = 0; i < pts.Length; i++)
            {
                Point a = pts[i], b = pts[(i + 1) % pts.Length];
                if ((a.Y <= y && b.Y > y) || (b.Y <= y && a.Y > y))
                    xs.Add(a.X + (double)(y - a.Y) * (b.X - a.X) / (b.Y - a.Y));
            }
            xs.Sort();
            for (int i = 0; i + 1 < xs.Count; i += 2)
                for (int x = Math.Max(0, (int)Math.Ceiling(xs[i])); x <= Math.Min(cols - 1, (int)Math.Floor(xs[i + 1])); x++)
                    SetPixel(v, rows, cols, n, x, y, color);
        }
        for (int i = 0; i < pts.Length; i++) Line(v, rows, cols, n, pts[i], pts[(i + 1) % pts.Length], color, 1);
    }

    /// <summary>Histogram equalisation of each channel of an 8-bit image.</summary>
    public static void EqualizeHist(double[] v, int n)
    {
        int pixels = v.Length / n;
        for (int c = 0; c < n; c++)
        {
            var hist = new int[256];
            for (int i = 0; i < pixels; i++) hist[(int)Math.Clamp(v[i * n + c], 0, 255)]++;
            int first = 0; while (first < 255 && hist[first] == 0) first++;
            int total = pixels - hist[first];
            if (total == 0) continue;
            var lut = new double[256]; double scale = 255.0 / total; int sum = 0;
            for (int i = first + 1; i < 256; i++) { sum += hist[i]; lut[i] = Math.Round(sum * scale); }
            for (int i = 0; i < pixels; i++) v[i * n + c] = lut[(int)Math.Clamp(v[i * n + c], 0, 255)];
        }
    }
}
