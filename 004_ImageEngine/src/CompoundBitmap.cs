using System;
using ImageEngine.Contract;
using P1.ImageSdk;
using IBitmapImage = ImageEngine.Contract.IBitmapImage;

namespace ImageEngine
{
  /// <summary>
  /// Compound bitmap that contains per-pixel copy of two images.
  /// </summary>
  class CompoundBitmap : Contract.IBitmapImage
  {
    private ReadOnlyMemory<byte> _bitmapMemory;

    /// <summary>
    /// Builds the preview by joining the two thumbnails; the overlap is given in raw pixels and
    /// rescaled to thumbnail pixels.
    /// </summary>
    public static CompoundBitmap FromImages(IHaveAuxAndMetaDataOfImage masterRaw,
                                            IHaveAuxAndMetaDataOfImage slaveRaw, int pixelsOverlap)
    {
      var masterBitmap = masterRaw.Thumbnail;
      var slaveBitmap = slaveRaw.Thumbnail;

      // Fix of bitmaps with undefined crop size.
      var masterCrop = masterBitmap.SourceCrop;
      // A zero crop dimension is treated as undefined, and the full metadata size is used instead.
      if (masterCrop.Width == 0 || masterCrop.Height == 0) {
        masterCrop.Width = masterRaw.Metadata.Width;
        masterCrop.Height = masterRaw.Metadata.Height;
      }

      var slaveCrop = slaveBitmap.SourceCrop;
      if (slaveCrop.Width == 0 || slaveCrop.Height == 0) {
        // The slave crop takes the master's metadata size, so both halves are sized alike.
        slaveCrop.Width = masterRaw.Metadata.Width;
        slaveCrop.Height = masterRaw.Metadata.Height;
      }

      var bytesPerPixel = masterBitmap.BytesPerPixel();

      // Width and height come from crop height and crop width, so the joint canvas is built in
      // rotated orientation. The width sums to master height plus slave height minus one overlap,
      // for example 1000 + 1000 - 100 = 1900.
      var thumbnailCrop = new P1.ImageSdk.Rect {
        X = 0, Y = 0,
        Width = masterCrop.Height - pixelsOverlap
                + pixelsOverlap
                + (slaveCrop.Height - pixelsOverlap),
        Height = Math.Min(masterCrop.Width, slaveCrop.Width)
      };

      // Scales the raw overlap into thumbnail pixels, for example 1200 wide thumbnail, 100
      // overlap, 6000 crop height gives 20.
      var thumbnailOverlap = masterBitmap.Width * pixelsOverlap / masterCrop.Height;

      // A ratio of 1.0 makes the whole overlap a cross-fade instead of a hard cut.
      return new CompoundBitmap(masterBitmap, slaveBitmap, thumbnailOverlap, thumbnailCrop, 1.0);
    }

    /// <summary>
    /// When one side is null the other is copied as is; with both present the overlap is joined row
    /// by row. Rows are assumed to be tightly packed at the stated stride.
    /// </summary>
    public unsafe CompoundBitmap(IBitmapImage master, IBitmapImage slave, int pixelsOverlap, P1.ImageSdk.Rect sourceRect, double crossFadeAreaRatio = 0.02)
    {
      if (master == null) {
        InitFromSingleBitmap(slave, sourceRect);
        return;
      }

      if (slave == null) {
        InitFromSingleBitmap(master, sourceRect);
        return;
      }

      Format = master.Format;
      SourceCrop = sourceRect;

      var bytesPerPixel = master.BytesPerPixel();

      // Overlap pixels must count as even number. 
      pixelsOverlap = pixelsOverlap - pixelsOverlap % 2;
      var overlapBytes = pixelsOverlap * bytesPerPixel;

      // Area of the images that is used for cross-fading, defined in pixels, even number.
      var crossFadePixels = (int)(pixelsOverlap * crossFadeAreaRatio);
      // At least 2 pixels are faded, but never more than the overlap; with ratio 0.02
      // and overlap 100 this gives 2.
      crossFadePixels = Math.Min(Math.Max(crossFadePixels - crossFadePixels % 2, 2), pixelsOverlap);

      // Convert to bytes.
      var crossFadeBytes = crossFadePixels * bytesPerPixel;

      // Dimensions and dimension-dependent properties of the compound bitmap.
      Width = master.Width + slave.Width - pixelsOverlap;
      // The shorter height is used so neither source is read past its last row.
      Height = Math.Min(master.Height, slave.Height);
      // A compound row is both source rows minus the shared overlap, for example 3000 + 3000 - 300
      // = 5700 bytes.
      Stride = master.Stride + slave.Stride - overlapBytes;
      var compoundBitmapSize = Stride * Height;

      // Buffer for compound bitmap.
      var bitmap = new byte[compoundBitmapSize];
      fixed (byte* compoundBuffer = bitmap) {

        // Buffers for reading.
        fixed (byte* masterBuffer = &master.Data.GetPinnableReference()) {
          fixed (byte* slaveBuffer = &slave.Data.GetPinnableReference()) {

            var currentCompoundPixel = compoundBuffer;
            var currentMasterPixel   = masterBuffer;
            var currentSlavePixel    = slaveBuffer;

            // End of the compound bitmap.
            var compoundEnd = currentCompoundPixel + compoundBitmapSize;

            var masterStride = master.Stride;
            var slaveStride  = slave.Stride;

            // Each pass writes exactly one compound row and moves both source pointers on by one
            // full row of their own.
            do  {

              // Everything up to an overlaping area.
              var currentEnd = currentMasterPixel + masterStride - overlapBytes;
              while (currentMasterPixel < currentEnd) {
                *currentCompoundPixel++ = *currentMasterPixel++;
              }

              // Everything up to an area which is used for crossfading.
              currentEnd = currentMasterPixel + (overlapBytes - crossFadeBytes)/2;
              while (currentMasterPixel < currentEnd) {
                *currentCompoundPixel++ = *currentMasterPixel++;
                // The slave pointer moves in step with the master through the overlap so both
                // point at the same image position when the fade starts.
                currentSlavePixel++;
              }

              // Area for cross fade.
              var gain = 1.0/crossFadePixels;
              // The gain starts at 1 with only master weight and drops by 1/crossFadePixels per
              // pixel, so the last faded pixel is close to slave only.
              var currentGain = 1.0;

              currentEnd = currentMasterPixel + crossFadeBytes;

              var pix  = 0;

              // Cross fade loop.
              while (currentMasterPixel < currentEnd) {
                *currentCompoundPixel++ = (byte)(currentGain*(*currentMasterPixel++) + (1 - currentGain)*(*currentSlavePixel++));

                // Decrease gain for each next pixel.
                if (++pix == bytesPerPixel) {
                  // The gain changes once per pixel, not per byte, so all channels of a pixel
                  // share one weight.
                  currentGain -= gain;
                  pix = 0;
                }
              }

              // Rest of overlap area that's updated completely by slave image.
              currentEnd = currentSlavePixel + (overlapBytes - crossFadeBytes)/2;
              while (currentSlavePixel < currentEnd) {
                *currentCompoundPixel++ = *currentSlavePixel++;
                // The master pointer keeps pace so it ends the row at the start of the next master
                // row.
                currentMasterPixel++;
              }

              // Rest of a slave image.
              currentEnd = currentSlavePixel + (slaveStride - overlapBytes);
              while (currentSlavePixel < currentEnd) {
                *currentCompoundPixel++ = *currentSlavePixel++;
              }

            } while (currentCompoundPixel < compoundEnd);

          } // End of fixed. Slave buffer can be released.
        }   // End of fixed. Master buffer can be released.
      }     // End of fixed. Bitmap buffer can be released.

      CreateBitmapMemory(bitmap);
    }

    #region IBitmapImage implementation

    /// <summary>
    /// Format of bitmap content.
    /// </summary>
    public BitmapFormat Format { get; private set; }

    /// <summary>
    /// Width of whole image.
    /// </summary>
    public int Width { get; private set; }

    /// <summary>
    /// Height of whole image.
    /// </summary>
    public int Height { get; private set; }

    /// <summary>
    /// Actual size and position of image that is represented in this IBitmapImage.
    /// Coordinates of SourceCrop are relative to full size of raw (crop and rotate applied)
    /// </summary>
    public P1.ImageSdk.Rect SourceCrop { get; private set; }

    /// <summary>
    /// Stride
    /// </summary>
    public int Stride { get; private set; }

    /// <summary>
    /// Bitmap is represented as a managed memory buffer.
    /// </summary>
    public ReadOnlySpan<byte> Data => _bitmapMemory.Span;

    #endregion


    #region Clean-up methods

    /// <summary>
    /// Data is a managed array, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
    }

    #endregion

    #region Helper methods

    /// <summary>
    /// Converts one bitmap image to compound bitmap.
    /// </summary>
    /// <param name="bitmap">Image(driver)</param>
    /// <param name="sourceRect">Size and position of source (region, in user's setting)</param>
    private void InitFromSingleBitmap(IBitmapImage bitmap, P1.ImageSdk.Rect sourceRect)
    { 
      Format = bitmap.Format;
      SourceCrop = sourceRect;
      Width = bitmap.Width;
      Height = bitmap.Height;
      Stride = bitmap.Stride;

      // The source is copied because the caller disposes it right after construction.
      CreateBitmapMemory(bitmap.Data.ToArray());    // Copy bitmap buffer.
    }

    private void CreateBitmapMemory(byte[] data)
    {
      _bitmapMemory = new ReadOnlyMemory<byte>(data);
    }
    #endregion
  }
}
