// Stand-in for the Emgu.CV package (Emgu.CV.Bitmap and the WPF BitmapSourceConvert extensions): conversions
// between images and System.Drawing/WPF bitmaps, and reading/writing image files through WPF's codecs.
// The pixel packing (Bitmaps.ToBgra) is plain C#; only the last step touches WPF or System.Drawing.
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Emgu.CV.Structure;

namespace Emgu.CV;

public static class Bitmaps
{
    /// <summary>8-bit BGRA bytes of a one-, three- (BGR) or four-channel Mat, values rounded and clamped to 0..255.</summary>
    public static byte[] ToBgra(Mat m)
    {
        var v = m.ToDoubles(); int n = m.NumberOfChannels, p = m.Rows * m.Cols;
        var r = new byte[p * 4];
        static byte B(double d) => (byte)Math.Clamp(Math.Round(d), 0, 255);
        for (int i = 0; i < p; i++)
        {
            r[i * 4] = B(v[i * n]);
            r[i * 4 + 1] = B(v[i * n + (n > 1 ? 1 : 0)]);
            r[i * 4 + 2] = B(v[i * n + (n > 2 ? 2 : 0)]);
            r[i * 4 + 3] = n == 4 ? B(v[i * n + 3]) : (byte)255;
        }
        return r;
    }

    public static BitmapSource ToBitmapSource(this IInputArray image)
    {
        var m = image.AsMat();
        var bmp = BitmapSource.Create(m.Cols, m.Rows, 96, 96, PixelFormats.Bgra32, null, ToBgra(m), m.Cols * 4);
        bmp.Freeze();
        return bmp;
    }

    public static System.Drawing.Bitmap ToBitmap<TColor, TDepth>(this Image<TColor, TDepth> image)
        where TColor : struct, IColor where TDepth : struct, System.Numerics.INumber<TDepth>
    {
        var bytes = ToBgra(image.Mat);
        // The result is always 32bpp ARGB, with alpha 255 for one- and three-channel images. Emgu
        // instead gives an 8-bit indexed grey bitmap for Gray and a 24bpp RGB bitmap for Bgr.
        var bmp = new System.Drawing.Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        var data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bmp.PixelFormat);
        for (int y = 0; y < image.Height; y++)
            System.Runtime.InteropServices.Marshal.Copy(bytes, y * image.Width * 4, data.Scan0 + y * data.Stride, image.Width * 4);
        bmp.UnlockBits(data);
        return bmp;
    }

    public static Image<TColor, TDepth> ToImage<TColor, TDepth>(this System.Drawing.Bitmap bitmap)
        where TColor : struct, IColor where TDepth : struct, System.Numerics.INumber<TDepth>
    {
        int w = bitmap.Width, h = bitmap.Height;
        var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, w, h), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        var bytes = new byte[w * h * 4];
        for (int y = 0; y < h; y++)
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, bytes, y * w * 4, w * 4);
        bitmap.UnlockBits(data);
        var a = new byte[h, w, 4];
        Buffer.BlockCopy(bytes, 0, a, 0, bytes.Length);
        return new Mat(a).ToImage<TColor, TDepth>();
    }
}

internal static class ImageFile
{
    public static (int Width, int Height, byte[] Bgra) Read(string fileName)
    {
        using var stream = File.OpenRead(fileName);
        var frame = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
        var bgra = new FormatConvertedBitmap(frame, PixelFormats.Bgra32, null, 0);
        var bytes = new byte[bgra.PixelWidth * bgra.PixelHeight * 4];
        bgra.CopyPixels(bytes, bgra.PixelWidth * 4, 0);
        return (bgra.PixelWidth, bgra.PixelHeight, bytes);
    }

    public static void Write(string fileName, int width, int height, byte[] bgra)
    {
        BitmapEncoder encoder = Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" => new JpegBitmapEncoder(),
            ".bmp" => new BmpBitmapEncoder(),
            ".tif" or ".tiff" => new TiffBitmapEncoder(),
            _ => new PngBitmapEncoder()
        };
        encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, bgra, width * 4)));
        using var stream = File.Create(fileName);
        encoder.Save(stream);
    }
}
