using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using P1.ImageSdk;

namespace iXProcess.ColorBalancing;

/// <summary>
/// P1.ImageSDK IBitmapImage has performance issues when getting values even if it is just one value. Also it's not supporting 48-bit images.
/// </summary>
internal class LargeBitmapImage {
    /// <summary>
    /// Interleaved RGB with one ushort per channel, whether the source is 8 or 16 bit.
    /// </summary>
    public ushort[] Data { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public int Stride { get; }
    public BitmapFormat BitmapFormat;
    public int SaturationLimit;

    public LargeBitmapImage(IBitmapImage bitmapImageInterface)
    {
        Height = bitmapImageInterface.Height;
        Width = bitmapImageInterface.Width;
        BitmapFormat = bitmapImageInterface.Format;
        //Stride is the length of a row of pixels, calculate by width * bbp
        if (BitmapFormat == BitmapFormat.RGB48)
        {
            // The SDK stride is in bytes; RGB48 uses two bytes per channel, so halving it gives
            // ushort elements.
            Stride = bitmapImageInterface.Stride/2;
            // Thresholds for ignoring bright pixels, in the format's own range: 60000 of 65535 or
            // 230 of 255.
            SaturationLimit = 60000;
        }
        else
        {
            Stride = bitmapImageInterface.Stride;
            SaturationLimit = 230;
        }
        
        // Data is sized at Stride per row, matching readers that index it with Stride, so pixels
        // past the first row line up.
        Data = new ushort[Stride * Height];

        using var ixPtr = bitmapImageInterface.GetIntPtr();
        unsafe
        {
            // Converting the Bitmap image to a ushort array for performance
            var ptr = ixPtr.Ptr;
            var index = 0;
            for (var y = 0; y < Height; y++)
            {
                index = y * Stride;
                for (var x = 0; x < Width; x++)
                {
                    for (var c = 0; c < 3; c++)
                    {
                        
                        if (BitmapFormat == BitmapFormat.RGB48)
                        {
                            ushort* pixel = (ushort*)ptr;
                            if (pixel != null)
                            {
                                // Reads the source at the running index, which starts each row at
                                // y * Stride so row padding in the source stride is skipped.
                                Data[index] = *(pixel + index);
                            }
                        }
                        else
                        {
                            byte* pixel = (byte*)ptr;
                            if (pixel != null)
                            {
                                Data[index] = *(pixel + index);
                            }
                        }
                        index += 1;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Writes the pixels to a file, a TIFF for a ".tif"/".tiff" name and a JPEG otherwise; 48-bit
    /// images keep their 16 bits per channel in a TIFF.
    /// </summary>
    public void SaveImage(string path)
    {
        BitmapSource source;
        if (BitmapFormat == BitmapFormat.RGB48)
            source = BitmapSource.Create(Width, Height, 96, 96, PixelFormats.Rgb48, null, Data, Stride * 2);
        else
        {
            var bytes = new byte[Data.Length];
            for (var i = 0; i < Data.Length; i++)
                bytes[i] = (byte)Data[i];
            source = BitmapSource.Create(Width, Height, 96, 96, PixelFormats.Bgr24, null, bytes, Stride);
        }

        var extension = Path.GetExtension(path).ToLowerInvariant();
        BitmapEncoder encoder = extension is ".tif" or ".tiff" ? new TiffBitmapEncoder() : new JpegBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(source));
        using var stream = File.Create(path);
        encoder.Save(stream);
    }
}
