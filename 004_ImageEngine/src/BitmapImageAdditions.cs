/*
 * Maps a bitmap's format to a bytes-per-pixel count and a bit depth; any format other than Bgr24
 * or Grey16 throws ArgumentOutOfRangeException.
 */
using ImageEngine.Contract;
using System;

namespace ImageEngine
{
  internal static class BitmapImageAdditions
  {
    public static int BytesPerPixel(this IBitmapImage image)
    {
      return image.Format switch
      {
        P1.ImageSdk.BitmapFormat.Bgr24 => 3,
        P1.ImageSdk.BitmapFormat.Grey16 => 2*3,
        _ => throw new ArgumentOutOfRangeException(nameof(image.Format), "Unsupported bitmap format.")
      };
    }

    /// <summary>
    /// Returns 8 for Bgr24 and 16 for Grey16.
    /// </summary>
    public static int Bits(this IBitmapImage image)
    {
      return image.Format switch
      {
        P1.ImageSdk.BitmapFormat.Bgr24 => 8,
        P1.ImageSdk.BitmapFormat.Grey16 => 2*8,
        _ => throw new ArgumentOutOfRangeException(nameof(image.Format), "Unsupported bitmap format.")
      };
    }
  }
}
