/*
 * Converts images between WPF bitmap sources and GDI+ bitmaps, scales them, and writes JPEG files
 * from raw pixel buffers with three bytes per pixel. GetBitmap is the shared step that copies WPF
 * pixels into a 24bpp GDI+ bitmap; both ConvertBitmapSourceToBitmapImage and Scale start from it.
 * Save and SwapRgb repack tightly packed rows into 4-byte-aligned rows before building a GDI+
 * bitmap. Save then always writes a preview through SaveLowResPreview at LowResScale. Load goes
 * the other way, turning 4-byte pixels into the packed 3-byte layout.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using DalveRix.Logging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System;

namespace iXProcess.MapManagement.MapThumbnails
{
    class GenerateThumbnail
    {
        /// <summary>
        /// Fraction of each side kept in the preview, so 1000x750 becomes 250x187 after truncation.
        /// </summary>
        public const double LowResScale = 0.25;
        
            public GenerateThumbnail()
        {
            
        }

        /// <summary>
        /// Convert BitmapSource to BitmapImage
        /// </summary>
        /// <param name="bitmapSource"></param>
        /// <returns></returns>
        public static BitmapImage ConvertBitmapSourceToBitmapImage(BitmapSource bitmapSource)
        {
            // Get Bitmap
            Bitmap bmpOrig = GetBitmap(bitmapSource);

            using (MemoryStream memoryStream = new())
            {
                // Save to a memory stream...
                bmpOrig.Save(memoryStream, ImageFormat.Bmp);
                // Save leaves the stream positioned at its end; BitmapImage reads from the current
                // position, so without the rewind it would read nothing.
                memoryStream.Position = 0;

                BitmapImage bitmapImage = new();
                try
                {
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = memoryStream;
                    // OnLoad makes EndInit read the whole stream at once, which lets the using
                    // block dispose the stream while the returned image stays usable.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();

                    bmpOrig.Dispose();
                }
                catch (Exception e)
                {
                    Logger.LogError("Unable to load bitmap " + e.Message);
                }
                // The same object is returned whether or not loading succeeded, so a caller gets
                // no null to signal the failure.
                return bitmapImage;
            }

        }

        public static Bitmap GetBitmap(BitmapSource source)
        {
            Bitmap bmp = new(
              source.PixelWidth,
              source.PixelHeight,
              PixelFormat.Format24bppRgb);
            BitmapData data = bmp.LockBits(
              new Rectangle(System.Drawing.Point.Empty, bmp.Size),
              ImageLockMode.WriteOnly,
              PixelFormat.Format24bppRgb);
            // Int32Rect.Empty copies the whole source, byte for byte with no format conversion, so
            // each source row has to fit in the 24bpp stride given here.
            source.CopyPixels(
              Int32Rect.Empty,
              data.Scan0,
              data.Height * data.Stride,
              data.Stride);
            bmp.UnlockBits(data);
            return bmp;
        }
        /// <summary>
        /// This scales the source image
        /// </summary>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static BitmapSource Scale(BitmapSource data,int width,int height ,double scale = 0.25)
        {
            int calculatedWidth;
            int calculatedHeight;
            Bitmap BitmapResult = null;

            Bitmap bmpOrig = GetBitmap(data);
            try
            {
                
                // The width and height come from truncating the original size times scale, so
                // 1000x750 at 0.25 gives 250x187.
                calculatedWidth = (int)(bmpOrig.Width * scale);
                calculatedHeight = (int)(bmpOrig.Height * scale);
                BitmapResult = new Bitmap(bmpOrig, new System.Drawing.Size(calculatedWidth, calculatedHeight));

                BitmapData bmp = BitmapResult.LockBits(new Rectangle(0, 0, BitmapResult.Width, BitmapResult.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                // The GDI+ buffer is read here while still locked, and only then unlocked and
                // released.
                BitmapSource scaledImage = 
                    System.Windows.Media.Imaging.BitmapSource.Create(bmp.Width, bmp.Height,
                    BitmapResult.HorizontalResolution, BitmapResult.VerticalResolution, 
                    System.Windows.Media.PixelFormats.Rgb24, null, 
                    bmp.Scan0, bmp.Stride * bmp.Height, bmp.Stride);

                BitmapResult.UnlockBits(bmp);

                return scaledImage;
            }
            catch (Exception ex)
            {
                Logger.LogError("GenerateThumbnail: Could not scale image. " + ex.Message);
            }
            finally
            {
                // The finally block also runs on the return inside try, so both GDI+ bitmaps are
                // disposed on success and on failure; null is returned only after an exception.
                BitmapResult?.Dispose();
                bmpOrig.Dispose();
            }
            return null;
        }
        /// <summary>
        /// Saves the low resolution preview and, optionally, the full size image as jpeg
        /// </summary>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="filename"></param>
        /// <param name="lowResFilename"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public static bool Save(byte[] data, int width, int height, string filename, string lowResFilename, long quality = 50, bool saveHighRes = false)
        {
            // data must hold at least width*height*3 bytes, packed row after row with no padding.
            int bytesPerRow = (width * 3);
            const int pixelFormatBytesPerPixels = 3;
            // Rounds each row up to a multiple of four bytes as GDI+ requires: width 5 gives 15
            // bytes, rounded to 16; width 4 stays at 12.
            int stride = (((width * 3) + 3) & ~3);

            byte[] bytes = new byte[stride * height];

            for (int y = 0; y < height; y++)
            {
                int dataIndex = y * bytesPerRow;
                int bytesIndex = y * stride;

                for (int x = 0; x < width; x++)
                {
                    bytes[bytesIndex++] = data[dataIndex];
                    bytes[bytesIndex++] = data[dataIndex + 1];
                    bytes[bytesIndex++] = data[dataIndex + 2];

                    dataIndex += pixelFormatBytesPerPixels;
                }
            }

            // The bitmap built from this pointer uses the array in place, so the array is pinned
            // so it cannot move while the bitmap exists.
            GCHandle unmanaged = GCHandle.Alloc(bytes, GCHandleType.Pinned);

            try
            {
                // The using declaration disposes the bitmap when the try block ends, which is
                // before the finally frees the pinned array.
                IntPtr unmanagedPointer = unmanaged.AddrOfPinnedObject();
                using Bitmap bmpOrig = new(width, height, stride, PixelFormat.Format24bppRgb, unmanagedPointer);

                // Get the 'image/jpeg' encoder.
                ImageCodecInfo jpgEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);

                // Create an Encoder object based on the GUID
                // for the Quality parameter category.
                System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;

                // Create an EncoderParameters object.
                // An EncoderParameters object has an array of EncoderParameter
                // objects. In this case, there is only one
                // EncoderParameter object in the array.
                EncoderParameters myEncoderParameters = new();

                // The quality setting applies only to the full-size file; the preview is saved
                // with the default JPEG settings.
                EncoderParameter myEncoderParameter = new(myEncoder, quality);
                myEncoderParameters.Param = new EncoderParameter[] { myEncoderParameter };

                if (saveHighRes)
                {
                    bmpOrig.Save(filename, jpgEncoder, myEncoderParameters);
                }
                

                // Runs whether or not saveHighRes is set, so the preview is always written and the
                // full-size file is optional.
                SaveLowResPreview(bmpOrig, lowResFilename, GenerateThumbnail.LowResScale);

                return true;
            }
            catch (Exception)
            {
                // Any exception is swallowed, including a missing JPEG encoder or a preview size
                // that truncates to zero, and the caller sees only false.
                return false;
            }
            finally
            {
                unmanaged.Free();
            }
        }

        public static Bitmap SwapRgb(byte[] data, int width, int height)
        {
            int bytesPerRow = (width * 3);
            const int pixelFormatBytesPerPixels = 3;
            // Uses the same row padding as Save, and each pixel's three bytes keep the order they
            // came in.
            int stride = (((width * 3) + 3) & ~3);

            byte[] bytes = new byte[stride * height];

            for (int y = 0; y < height; y++)
            {
                int dataIndex = y * bytesPerRow;
                int bytesIndex = y * stride;

                for (int x = 0; x < width; x++)
                {
                    bytes[bytesIndex++] = data[dataIndex];
                    bytes[bytesIndex++] = data[dataIndex + 1];
                    bytes[bytesIndex++] = data[dataIndex + 2];

                    dataIndex += pixelFormatBytesPerPixels;
                }
            }

            GCHandle unmanaged = GCHandle.Alloc(bytes, GCHandleType.Pinned);

            try
            {
                IntPtr unmanagedPointer = unmanaged.AddrOfPinnedObject();
                Bitmap bmpOrig = new(width, height, PixelFormat.Format24bppRgb);
                BitmapData bmpData = bmpOrig.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                // Copies the whole padded buffer, stride*height bytes, into the bitmap's locked
                // memory, so the returned bitmap does not depend on the pinned array; the caller
                // owns and must dispose it.
                Marshal.Copy(bytes, 0, bmpData.Scan0, bytes.Length);
                bmpOrig.UnlockBits(bmpData);

                return bmpOrig;
            }
            catch (Exception)
            {

                // Returns null instead of throwing, so callers must check for it.
                return null;
            }
            finally
            {
                unmanaged.Free();
            }

        }

        /// <summary>
        /// This saves the thumbnail as a .jpg
        /// </summary>
        /// <param name="bmpOrig"></param>
        /// <param name="path"></param>
        /// <param name="scale"></param>
        public static void SaveLowResPreview(Bitmap bmpOrig, string path, double scale = 0.25)
        {
            int calculatedWidth;
            int calculatedHeight;
            Bitmap BitmapResult;

            calculatedWidth = (int)(bmpOrig.Width * scale);
            calculatedHeight = (int)(bmpOrig.Height * scale);
            // Resizes by drawing the original at the new size; a side under 1/scale pixels
            // truncates to zero, and the Bitmap constructor then throws to the caller.
            BitmapResult = new Bitmap(bmpOrig, new System.Drawing.Size(calculatedWidth, calculatedHeight));

            BitmapResult.Save(path, ImageFormat.Jpeg);

            BitmapResult.Dispose();
        }

        public static bool Load(BitmapImage bitmap, out byte[] data, out int width, out int height)
        {
            width = bitmap.PixelWidth;
            height = bitmap.PixelHeight;
            // The source is read as 4 bytes per pixel, while the output keeps 3.
            int heightWidthPixels = width * height; //4 bytes/pixel
            int heightWidthBytes = heightWidthPixels * 3;
            data = new byte[heightWidthBytes];

            byte[] localData = new byte[heightWidthPixels * 4];
            // A stride of width*4 assumes rows with no padding and four bytes per pixel in the
            // source.
            bitmap.CopyPixels(new Int32Rect(0, 0, width, height), localData, width * 4, 0);
            int iPixels = 0;
            int iBytes = 0;
            while (iBytes < heightWidthBytes)
            {
                // Reverses the order of the first three bytes of each pixel and drops the fourth,
                // so a pixel [10,20,30,255] becomes [30,20,10].
                data[iBytes++] = localData[iPixels + 2];
                data[iBytes++] = localData[iPixels + 1];
                data[iBytes++] = localData[iPixels];
                iPixels += 4;
            }


            // Returns true on every path that does not throw.
            return true;
        }

        
    }
}
