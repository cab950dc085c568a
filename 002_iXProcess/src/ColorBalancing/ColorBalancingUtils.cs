/*
 * Measures the average brightness of the pixels inside an overlap region of a converted bitmap.
 * IterateOverOverlapPixels turns the overlap into pixel-space corners and calls one callback for
 * each inside pixel and another for each outside pixel. GetAvgLumaOverlap sums the inside channels
 * and blacks out the outside ones, so the returned bitmap shows only the measured area.
 */
using iXProcess.Project;
using P1.ImageSdk;
using DalveRix.Logging;

namespace iXProcess.ColorBalancing;

internal class ColorBalancingUtils {
    private readonly MappingUtils _mappingUtils;

    public ColorBalancingUtils(MappingUtils mappingUtils)
    {
        _mappingUtils = mappingUtils;
    }

    /// <summary>
    /// Scales normalized corners to pixels and rounds them; for example, (0.5, 0.25) on a 200×100
    /// image becomes (100, 25). A null overlap is only logged, and the conversion still runs. If no
    /// corners come back, no callback fires.
    /// </summary>
    private void IterateOverOverlapPixels(int width, int height, Overlap overlap, bool isFromImage, Action<int, int> pixelInOverlap, Action<int, int> pixelNotInOverlap)
    {
        if (overlap == null)
        {
            Logger.LogInformation("Overlap is null");
        }

        List<MappingUtils.NormalizedPoint> corners;
        // Serializes use of the MappingUtils instance, which the owner also holds.
        lock (_mappingUtils)
        {
            corners = _mappingUtils.ConvertOverlapToNormalizedPoints(overlap, isFromImage);
        }

        if (corners == null)
        {
            Logger.LogDebug("Corners are null");
            return;
        }

        var cornerPoints = corners.Select(corner => new MappingUtils.Pt
        {
            x = (int)Math.Round(corner.X * width, 0),
            y = (int)Math.Round(corner.Y * height, 0)
        }).ToList();
        // Iterates the image from left to right and from top to bottom
        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                if (MappingUtils.Hit(x, y, cornerPoints))
                    pixelInOverlap?.Invoke(x, y);
                else
                    pixelNotInOverlap?.Invoke(x, y);
            }
        }
    }

    /// <summary>
    /// The divisor starts at Data.Length, which includes stride padding, and drops by 3 for each
    /// pixel that is outside or too bright. For example, a 2×1 image with stride 6 and one inside
    /// pixel (10, 20, 30) gives 60 / 3 = 20.
    /// </summary>
    public double GetAvgLumaOverlap(LargeBitmapImage bitmap, Overlap overlap, bool isFromImage, bool ignoreBrightPixels)
    {
        long sum = 0;
        var length = bitmap.Data.Length;
        if (length == 0)
            throw new Exception("Mean of image was not calculated");
        // Determines the mean out of all the pixels in an overlapping area
        IterateOverOverlapPixels(bitmap.Width, bitmap.Height, overlap, isFromImage, (x, y) =>
            {
                // Each pixel takes three consecutive ushort channels, and rows start Stride
                // entries apart.
                var i = x * 3 + y * bitmap.Stride;
                var glowThreshold = bitmap.SaturationLimit;
                if (ignoreBrightPixels && (bitmap.Data[i] > glowThreshold || bitmap.Data[i + 1] > glowThreshold ||
                                           bitmap.Data[i + 2] > glowThreshold))
                {
                    length -= 3;
                    return;
                }

                sum += bitmap.Data[i] + bitmap.Data[i + 1] + bitmap.Data[i + 2];
            },
            (x, y) =>
            {
                var i = x * 3 + y * bitmap.Stride;
                // Sets the pixel to BLACK as it is not relevant for calculation
                bitmap.Data[i] = 0;
                bitmap.Data[i + 1] = 0;
                bitmap.Data[i + 2] = 0;
                length -= 3;
            });
        // If no pixel is counted, both sum and length reach 0 and the division yields NaN.
        return sum / (double)length;
    }

    /// <summary>
    /// Converts the raw image with the given config, copies it into a LargeBitmapImage, and
    /// disposes the SDK bitmap. The returned copy has its outside pixels zeroed.
    /// </summary>
    public LargeBitmapImage GetAvgLumaOverlap(RawImage rawImage, Overlap overlap, bool isFromImage, bool ignoreBrightPixels, out double result, ConvertConfig config = null)
    {
        config ??= new ConvertConfig();
        var bitmapImageInterface = rawImage.Convert(config);
        var bitmap = new LargeBitmapImage(bitmapImageInterface);
        result = GetAvgLumaOverlap(bitmap, overlap, isFromImage, ignoreBrightPixels);
        bitmapImageInterface.Dispose();
        return bitmap;
    }
}
