/*
 * Loads one image's preview, either from the project's preview file or from the preview embedded
 * in the left or right raw file, and derives brightness statistics, histograms, overlap-region
 * intensities and adjusted copies from it. The loaded pixels live in _originalImage, and most
 * adjustment methods write their output to _balancedImage. Several of them call Reload first so
 * they start from freshly loaded pixels. Gradient correction combines AverageIntensity, captured
 * at load time, with quadratic coefficients that DrawIntensityLines fits from column and row
 * means. Overlap methods turn an Overlap into a pixel polygon through a shared MappingUtils and
 * mask images with it to measure intensity. Several drawing methods paint directly onto
 * _originalImage, so later statistics on that image include the drawn pixels.
 */
namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers
{
    using Emgu.CV;
    using Emgu.CV.CvEnum;
    using Emgu.CV.Structure;
    using iXProcess.ColorBalancing;
    using iXProcess.Project;
    using iXProcess.ThumbnailBatchEngine;
    using MathNet.Numerics;
    using MathNet.Numerics.LinearRegression;
    using P1.ImageSdk;
    using DalveRix.Logging;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Media.Imaging;

    internal class Thumbnail
    {
        /// <summary>
        /// All preview values load through the same preview path, so the value only ends up
        /// recorded in PreviewSource. Only SourceRawLeft and SourceRawRight read pixels from a raw
        /// file instead.
        /// </summary>
        public enum Source
        {
            SourcePreviewAuto,
            SourcePreview,
            SourcePreviewFromIIQ,
            SourcePreviewAdjusted,
            SourcePreviewAdjustedTemp,
            SourcePreviewThumbnailAnalyzed,
            SourcePreviewColorBalanced,
            SourceRawLeft,
            SourceRawRight
        }

        private readonly ProjectManager _projectManager;
        /// <summary>
        /// Shared by every instance. GetOverlapPoints locks on it, so overlap conversions run one
        /// at a time across all thumbnails.
        /// </summary>
        private static readonly MappingUtils _utils = new MappingUtils();

        private Source _source;
        private Image<Bgr, byte>? _originalImage;
        private Image<Bgr, byte>? _balancedImage;
        /// <summary>
        /// Quadratic coefficients [c0, c1, c2] for value = c0 + c1*x + c2*x², as returned by
        /// MathNet's Fit.Polynomial in ascending powers. DrawIntensityLines replaces both arrays,
        /// and GetBalancedBitmapSource(double) consumes them.
        /// </summary>
        public double[] IntensityCoefficientsX { get; private set; } = new double[3];
        public double[] IntensityCoefficientsY { get; private set; } = new double[3];
        /// <summary>
        /// Per-channel running totals. GenerateHistogram adds to them on every call, and no method
        /// here clears them, so they accumulate across images.
        /// </summary>
        private double[] _histogramR = new double[256];
        private double[] _histogramG = new double[256];
        private double[] _histogramB = new double[256];

        /// <summary>
        /// Loading happens immediately. If the preview is missing or unreadable, construction still
        /// succeeds with OriginalImage null and AverageIntensity 0, so callers must check
        /// OriginalImage.
        /// </summary>
        public Thumbnail(ProjectManager projectManager, ImageData imageData, Source source = Source.SourcePreviewAuto)
        {
            _projectManager = projectManager;
            ImageData = imageData;
            _source = source;
            Reload();
        }

        public void Reload()
        {
            // Every preview source goes through LoadThumbnail and both raw sources go through
            // LoadThumbnailFromRawFile. The bool results are discarded, so a failed reload is only
            // visible through OriginalImage.
            switch (_source)
            {
                case Source.SourcePreviewAuto:
                case Source.SourcePreview:
                case Source.SourcePreviewFromIIQ:
                case Source.SourcePreviewAdjusted:
                case Source.SourcePreviewAdjustedTemp:
                case Source.SourcePreviewThumbnailAnalyzed:
                    LoadThumbnail(_source);
                    break;

                case Source.SourcePreviewColorBalanced:
                    LoadThumbnail(_source);
                    break;

                case Source.SourceRawLeft:
                    LoadThumbnailFromRawFile(_source);
                    break;
                case Source.SourceRawRight:
                    LoadThumbnailFromRawFile(_source);
                    break;
            }
        }

        /// <summary>
        /// The source argument does not influence the path: it is always
        /// ImageData.GetPreviewPath(false). It is only stored in PreviewSource, and that happens
        /// even when the file turns out to be missing and null is returned.
        /// </summary>
        public string? GetPreviewPath(Source source)
        {
            var path = ImageData.GetPreviewPath(false);
            PreviewSource = source;
            if (!File.Exists(path))
            {
                return null;
            }

            return path;
        }

        /// <summary>
        /// A missing path makes ReadImageFile return null, so _originalImage is cleared and
        /// GetAverageImage yields 0 for AverageIntensity. A successful load replaces the previous
        /// image, which discards anything drawn on it.
        /// </summary>
        public bool LoadThumbnail(Source source)
        {
            var path = GetPreviewPath(source);
            _originalImage = ReadImageFile(path);
            _source = source;
            //use intensity to tweak the gain coefficents to make it intensity invariant
            AverageIntensity = GetAverageImage(_originalImage);
            return _originalImage != null;
        }


        /// <summary>
        /// Resolves the raw file for this image's UniqueID through the project's PathAnalyzer. Only
        /// the two raw sources produce a path: other preview values fall through with a null path
        /// and return false after a warning. PreviewSource is updated only on success, and failures
        /// before the conversion leave _originalImage as it was.
        /// </summary>
        public bool LoadThumbnailFromRawFile(Source source)
        {
            try
            {
                string? path = null;
                
                switch (source)
                {
                    case Source.SourcePreviewAuto:
                        //method deprecated, use the specific preview method
                        return false;
                    case Source.SourceRawLeft:
                        path = _projectManager.PathAnalyzer.PathToLeftRawFile(ImageData.UniqueID);
                        break;
                    case Source.SourceRawRight:
                        path = _projectManager.PathAnalyzer.PathToRightRawFile(ImageData.UniqueID);
                        break;
                }

                if (string.IsNullOrEmpty(path))
                {
                    Logger.LogWarning($"ImageData: failed getting camera serial number from IIQ for {ImageData.NiceName}. path is null or empty");
                    return false;
                }

                if (!File.Exists(path))
                {
                    Logger.LogWarning($"ImageData: failed getting camera serial number from IIQ for {ImageData.NiceName}. {path} does not exist");
                    return false;
                }

                // The Image<Rgb, byte> wraps the preview buffer at that pointer using its stride.
                // The Convert call then produces a separate BGR image, matching the channel order
                // the rest of the class indexes (channel 2 is red).
                var tempPreview = new RawImage(path).GetPreview();
                var intptr = tempPreview.GetIntPtr().Ptr;

                var rgbImage = new Image<Rgb, byte>(tempPreview.Width, tempPreview.Height, tempPreview.Stride, intptr);
                _originalImage = rgbImage.Convert<Bgr, byte>();
                AverageIntensity = GetAverageImage(_originalImage);
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Unable to load preview from IIQ file: " + ex.Message);
                return false;
            }

            PreviewSource = source;
            return true;
        }
        /// <summary>
        /// Returns null both for a null path and for any load exception, which is logged. Callers
        /// cannot distinguish a missing file from a decode failure.
        /// </summary>
        Image<Bgr, byte>? ReadImageFile(string? path)
        {
            if (path == null)
            {
                return null;
            }

            try
            {
                return new Image<Bgr, byte>(path);
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Unable to open file " + path + ": " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Hands the image to PreviewsManager as a BitmapSource under the static PreviewSetId. A
        /// null image is ignored silently.
        /// </summary>
        void SavePreview(Image<Bgr, byte>? image)
        {
            if (image == null)
            {
                return;
            }

            var bitmap = image.Mat.ToBitmapSource();
            _projectManager.PreviewsManager.OnUpdatePreviewInSet(bitmap, new PreviewJobDescriptor(ImageData, PreviewSetId), true);
        }

        public BitmapSource? GetBitmapSource()
        {
            if (_originalImage == null)
            {
                return null;
            }

            return _originalImage.Mat.ToBitmapSource();
        }

        /// <summary>
        /// Builds a grey image the size of _originalImage whose brightness depends only on the
        /// column.
        /// </summary>
        public BitmapSource? GetGreyBitmapSource()
        {
            var grayImage = new Image<Gray, byte>(_originalImage.Size);

            double value;
            for (int x = 0; x < grayImage.Cols; x++)
            {
                value = IntensityCoefficientsX[0] + IntensityCoefficientsX[1] * x + IntensityCoefficientsX[2] * Math.Pow(x, 2);
                // The ramp uses integer arithmetic. On a 512-wide image, column 256 gives
                // 256*255/512 = 127, column 0 gives 0 and the last column gives 254.
                value = x * 255 / grayImage.Cols;
                for (int y = 0; y < grayImage.Rows; y++)
                {
                    grayImage.Data[y, x, 0] = (byte)value;
                }
            }

            return grayImage?.Mat.ToBitmapSource();
        }

        /// <summary>
        /// Reload runs before scaling, so the gain always applies to freshly loaded pixels, and any
        /// lines drawn on _originalImage are gone afterwards.
        /// </summary>
        public Image<Bgr, byte>? CreateBalancedWithGain(double gain)
        {
            if (_originalImage == null)
            {
                return null;
            }

            Reload();// slow, but need an original image to transform on

            _balancedImage = _originalImage.Clone();

            // Mul returns a new image, so _originalImage keeps its unscaled pixels and only
            // _balancedImage holds the result.
            _balancedImage = _originalImage.Mul(gain);

            return _balancedImage;
        }

        /// <summary>
        /// dehazeParameters rows are R, G, B. Column 0 is the amount cut at the dark end and column
        /// 1 the amount cut at the bright end. Each channel is stretched linearly as (v - low) *
        /// 256 / (256 - low - high) and clamped to 0..255. For example, low 10 and high 20 give a
        /// scale of 256/226 ≈ 1.133, so a value of 100 becomes 90 * 1.133 ≈ 102. A wrongly shaped
        /// array returns _originalImage untouched and records nothing.
        /// </summary>
        public Image<Bgr, byte>? GetBalancedDeHazed(int[,] dehazeParameters, bool saveAdjustment = true, Image<Bgr, byte>? image = null)
        {
            if (dehazeParameters.GetLength(0) != 3 || dehazeParameters.GetLength(1) != 2)
            {
                return _originalImage;
            }

            // An explicit image lets GetBalancedImage(ThumbnailAdjustments) chain this step after
            // a gain or gradient step. Otherwise the loaded original is used.
            if (image == null)
            {
                if (_originalImage == null)
                {
                    return null;
                }
                image = _originalImage;
            }

            // A double-precision copy serves as the output buffer, so the stretched values are
            // kept unrounded until the final byte conversion.
            var newImage = image.Convert<Bgr, double>();

            double r1 = dehazeParameters[0, 0];
            double r2 = dehazeParameters[0, 1];
            double g1 = dehazeParameters[1, 0];
            double g2 = dehazeParameters[1, 1];
            double b1 = dehazeParameters[2, 0];
            double b2 = dehazeParameters[2, 1];
            double rs = 256.0 / (256 - r1 - r2);
            double gs = 256.0 / (256 - g1 - g2);
            double bs = 256.0 / (256 - b1 - b2);

            for (int x = 0; x < image.Width; x++)
            {
                for (int y = 0; y < image.Height; y++)
                {
                    //the data is packed into BGR
                    double r = image.Data[y, x, 2];
                    double g = image.Data[y, x, 1];
                    double b = image.Data[y, x, 0];

                    r = Math.Max(0, Math.Min(255, (r - r1) * rs));
                    g = Math.Max(0, Math.Min(255, (g - g1) * gs));
                    b = Math.Max(0, Math.Min(255, (b - b1) * bs));

                    newImage.Data[y, x, 2] = r;
                    newImage.Data[y, x, 1] = g;
                    newImage.Data[y, x, 0] = b;
                }
            }

            _balancedImage = newImage.Convert<Bgr, byte>();

            if (saveAdjustment)
            {
                // The saved levels are a 3x3 matrix of fractions with rows as black point,
                // midpoint and white point and columns as R, G, B. This layout is transposed
                // relative to dehazeParameters. With low 10 and high 20, a channel stores 10/255 ≈
                // 0.039, (235 + 10)/2/255 ≈ 0.480 and 235/255 ≈ 0.922.
                // GetBalancedImage(ThumbnailAdjustments) reverses this to recover 10 and 20.
                float[,] hones = new float[3, 3];
                float r01 = dehazeParameters[0, 0];
                float g01 = dehazeParameters[1, 0];
                float b01 = dehazeParameters[2, 0];

                float r11 = 255 - dehazeParameters[0, 1];
                float g11 = 255 - dehazeParameters[1, 1];
                float b11 = 255 - dehazeParameters[2, 1];

                float r21 = (r11 + r01) / 2.0f;
                float g21 = (g11 + g01) / 2.0f;
                float b21 = (b11 + b01) / 2.0f;

                hones[0, 0] = r01 / 255;
                hones[0, 1] = g01 / 255;
                hones[0, 2] = b01 / 255;

                hones[1, 0] = r21 / 255;
                hones[1, 1] = g21 / 255;
                hones[1, 2] = b21 / 255;

                hones[2, 0] = r11 / 255;
                hones[2, 1] = g11 / 255;
                hones[2, 2] = b11 / 255;


                var adjust = new ThumbnailAdjustments(ImageData.ImageID, 1, null, null, hones);
                // The list is appended to on every call with saveAdjustment set, so repeated calls
                // add one entry each.
                ImageData.ThumbnailAdjustmentsList.Add(adjust);
            }

            return _balancedImage;
        }

        /// <summary>
        /// Reloads, then scales _originalImage in place, capping each channel at 255.
        /// Convert.ToByte rounds to nearest with ties to even, so 100 * 1.255 = 125.5 is stored as
        /// 126. A negative gain produces negative values, which makes Convert.ToByte throw
        /// OverflowException.
        /// </summary>
        public void GainOriginal(double gain)
        {
            if (_originalImage == null)
            {
                return;
            }

            Reload();

            double average = 0;
            double average_int = 0;
            for (int x = 0; x < _originalImage.Cols; x++)
            {
                for (int y = 0; y < _originalImage.Rows; y++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        double val = _originalImage.Data[y, x, c];
                        val = Math.Min(255, val * gain);
                        _originalImage.Data[y, x, c] = Convert.ToByte(val);
                        average_int += _originalImage.Data[y, x, c];
                        average += val;
                    }
                }
            }
            // The three logged averages compare the unrounded sum, the stored bytes and OpenCV's
            // own mean, which shows how much the byte rounding shifts the brightness.
            var count = _originalImage.Rows * _originalImage.Cols * 3;
            average /= count;
            double new_average = average_int / (double)count;
            Logger.LogDebug($"Gain: {gain:F4} Average: {average:F4} (double) {new_average:F4} (int) OpenCV: {GetAverageImage(_originalImage):F4}");
            return;
        }

        /// <summary>
        /// Reloads, then equalizes a clone, so _originalImage keeps the loaded pixels and
        /// _balancedImage receives the equalized copy.
        /// </summary>
        public Image<Bgr, byte>? CreateEqualized()
        {
            if (_originalImage == null)
            {
                return null;
            }

            Reload();

            _balancedImage = _originalImage.Clone();

            _balancedImage._EqualizeHist();

            return _balancedImage;
        }

        /// <summary>
        /// Returns whatever the last adjustment stored, or null if no adjustment has run yet.
        /// </summary>
        public BitmapSource? GetBalancedBitmapSource()
        {
            try
            {
                return _balancedImage?.Mat.ToBitmapSource();
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Cannot open image: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The mean of the three channel means equals the mean over every pixel and channel. For
        /// example, channel means B 90, G 120 and R 150 give 120.
        /// </summary>
        public double GetAverageImage(Image<Bgr, byte> image)
        {
            if (image == null)
            {
                return 0;
            }
            image.AvgSdv(out var avg, out var _);
            return (avg.Blue + avg.Green + avg.Red) / 3;
        }

        /// <summary>
        /// Builds a 256-bin grey histogram, restricted by the optional mask, and returns the mean
        /// grey level of pixels in bins 50 through 149 only. With 10 pixels at 60 and 30 at 100 the
        /// result is (600 + 3000)/40 = 90. If no pixel falls in that band, sum is 0 and the
        /// division yields NaN.
        /// </summary>
        public double GetAverageOfMidTones(Image<Bgr, byte> image, Image<Gray, byte>? mask = null)
        {
            if (image == null)
            {
                return 0;
            }

            //DenseHistogram
            var grayImage = image.Convert<Gray, byte>();
            DenseHistogram dh = new(256, new RangeF(0.0f, 255.0f));
            dh.Calculate(new Image<Gray, byte>[] { grayImage }, true, mask);
            float[] hist = new float[256];
            dh.CopyTo(hist);

            double weightedAverage = 0;
            int sum = 0;
            int Dark = 50;
            int Bright = 150;

            for (int i = Dark; i < Bright; i++)
            {
                sum += Convert.ToInt32(hist[i]);
                weightedAverage += hist[i] * i;
            }

            weightedAverage /= sum;

            image.AvgSdv(out var avg, out var std);

            double average = (avg.Blue + avg.Green + avg.Red) / 3;
            return weightedAverage;
        }

        /// <summary>
        /// Reads the LeftSidelap overlaps. When this image is the From side and To is set, it adds
        /// To. In every other case it adds From when that is set. A missing or empty sidelap gives
        /// an empty list.
        /// </summary>
        public List<ImageData> GetLeftImages()
        {
            var images = new List<ImageData>();
            var overlaps = ImageData.LeftSidelap;
            if (overlaps == null || overlaps.Overlaps.Count == 0)
            {
                return images;
            }

            foreach (var overlap in overlaps.Overlaps)
            {
                if (overlap.FromImageId == ImageData.UniqueID && overlap.ToImage != null)
                {
                    images.Add(overlap.ToImage);
                }
                else if (overlap.FromImage != null)
                {
                    images.Add(overlap.FromImage);
                }
            }
            return images;
        }

        /// <summary>
        /// Same selection as GetLeftImages, applied to RightSidelap.
        /// </summary>
        public List<ImageData> GetRightImages()
        {
            var images = new List<ImageData>();
            var overlaps = ImageData.RightSidelap;
            if (overlaps == null || overlaps.Overlaps.Count == 0)
            {
                return images;
            }

            foreach (var overlap in overlaps.Overlaps)
            {
                if (overlap.FromImageId == ImageData.UniqueID && overlap.ToImage != null)
                {
                    images.Add(overlap.ToImage);
                }
                else if(overlap.FromImage != null)
                {
                    images.Add(overlap.FromImage);
                }
            }
            return images;
        }

        /// <summary>
        /// Returns the end of the forward overlap that is not this image. The result is null when
        /// there is no forward overlap or that end is unset.
        /// </summary>
        public ImageData? GetForwardImage()
        {
            var overlap = ImageData.ForwardOverlap;
            if (overlap == null) { return null; }

            if (overlap.FromImageId == ImageData.UniqueID)
            {
                return overlap.ToImage;
            }
            return overlap.FromImage;
        }
        /// <summary>
        /// Mirror of GetForwardImage for the backward overlap.
        /// </summary>
        public ImageData? GetBackwardImage()
        {
            var overlap = ImageData.BackwardOverlap;
            if (overlap == null) { return null; }

            if (overlap.FromImageId == ImageData.UniqueID)
            {
                return overlap.ToImage;
            }
            return overlap.FromImage;
        }

        /// <summary>
        /// Applies gradient correction with the stored IntensityCoefficientsX and Y, where the
        /// default gain 1 is used as given. It then draws the column and row intensity profiles
        /// onto the result. Any exception is logged and gives null.
        /// </summary>
        public BitmapSource? GetBalancedBitmapSource(double gain = 1)
        {
            try
            {
                var balancedImage = GetBalancedImage(IntensityCoefficientsX, IntensityCoefficientsY, gain);

                DrawIntensityLineX(balancedImage);

                return balancedImage?.Mat.ToBitmapSource();
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Cannot open image: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Steps run in a fixed order: record the adjustment, then either gradient correction (when
        /// any coefficients exist) or a plain gain (when Gain is not 1), and finally levels on top
        /// of that result. When neither of the first two applies, the levels step falls back to
        /// _originalImage. With no levels either, the result is null.
        /// </summary>
        public Image<Bgr, byte>? GetBalancedImage(ThumbnailAdjustments adjustments, bool saveAdjustment = true)
        {
            if (saveAdjustment)
            {
                ImageData.ThumbnailAdjustmentsList.Add(adjustments);
            }

            Image<Bgr, byte>? balancedImage = null;

            if (adjustments.HasCoefficientsX || adjustments.HasCoefficientsY)
            {
                balancedImage = GetBalancedImage(adjustments.CoefficientsX, adjustments.CoefficientsY, adjustments.Gain, adjustments.HasCoefficientsX, adjustments.HasCoefficientsY);
            }
            else if (adjustments.Gain != 1)
            {
                balancedImage = CreateBalancedWithGain(adjustments.Gain);
            }

            if (adjustments.HasLevels)
            {
                float[,] levels = adjustments.Levels;
                // Inverse of the encoding in GetBalancedDeHazed. A black point of 0.039 becomes 10
                // and a white point of 0.922 becomes 255 - 235 = 20.
                int[,] hones = new int[3, 2];
                hones[0, 0] = Convert.ToInt32(levels[0, 0] * 255);
                hones[1, 0] = Convert.ToInt32(levels[0, 1] * 255);
                hones[2, 0] = Convert.ToInt32(levels[0, 2] * 255);
                hones[0, 1] = Convert.ToInt32(255 - levels[2, 0] * 255);
                hones[1, 1] = Convert.ToInt32(255 - levels[2, 1] * 255);
                hones[2, 1] = Convert.ToInt32(255 - levels[2, 2] * 255);

                // Passing saveAdjustment through means the levels step appends its own entry to
                // ThumbnailAdjustmentsList in addition to the one added above.
                balancedImage = GetBalancedDeHazed(hones, saveAdjustment, balancedImage);
            }

            return balancedImage;
        }
        /// <summary>
        /// Reads the preview from disk rather than using _originalImage, so drawings on
        /// _originalImage never reach this result. A negative gain means use
        /// ImageData.ThumbnailGain when colour balancing is set, otherwise 1. Any coefficient array
        /// that is used must have exactly three entries, or the method returns null.
        /// </summary>
        Image<Bgr, byte>? GetBalancedImage(double[] xCoefficients, double[] yCoefficients, double gain = -1, bool useXGradient = true, bool useYGradient = true)
        {
            try
            {
                var path = GetPreviewPath(PreviewSource);
                if (path == null)
                {
                    return null;
                }

                if (gain < 0)
                {
                    if (ImageData.IsThumbnailColorbalancingSet)
                    {
                        gain = ImageData.ThumbnailGain;
                    }
                    else
                    {
                        gain = 1;
                    }
                }

                if (useXGradient)
                {
                    if (xCoefficients == null || xCoefficients.Length != 3)
                    {
                        Logger.LogDebug("No xCoefficient");
                        return null;
                    }
                }
                if (useYGradient)
                {
                    if (yCoefficients == null || yCoefficients.Length != 3)
                    {
                        Logger.LogDebug("No yCoefficient");
                        return null;
                    }
                }
                var image = new Image<Bgr, byte>(path);

                for (int x = 0; x < image.Cols; x++)
                {
                    double value = 1;
                    double gainToApply = gain;
                    if (useXGradient)
                    {
                        // The column factor is AverageIntensity * gain / predicted, where
                        // predicted = AverageIntensity + c0 + c1*x + c2*x². For example, with
                        // AverageIntensity 120 and coefficients summing to -20 at this column,
                        // predicted is 100 and the factor is 1.2 * gain, so darker-predicted
                        // columns are brightened.
                        value = AverageIntensity + xCoefficients[0] + xCoefficients[1] * x + xCoefficients[2] * Math.Pow(x, 2);
                        gainToApply = AverageIntensity * gain / value;
                    }
                    else
                    {
                        gainToApply = gain;
                    }
                    for (int y = 0; y < image.Rows; y++)
                    {
                        //the data is packed into BGR
                        for (int c = 0; c < 3; c++)
                        {
                            double col_gain = gainToApply;

                            if (useYGradient)
                            {
                                // The row factor multiplies the column factor in the same way, so
                                // the two corrections compound.
                                double row = AverageIntensity + yCoefficients[0] + yCoefficients[1] * y + yCoefficients[2] * Math.Pow(y, 2);
                                col_gain = AverageIntensity * col_gain / row;
                            }

                            double temp = image.Data[y, x, c];

                            temp *= col_gain;

                            // Clamping happens before the cast and the cast truncates. A product
                            // of 107.9 stores 107, and 300 stores 255.
                            image.Data[y, x, c] = (byte)Math.Clamp(temp, 0, 255);
                        }
                    }
                }

                _balancedImage = image;
                return image;
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Cannot open image: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Absolute paths are normalized. Anything else is joined onto the project's
        /// FullFlightPlanPath without normalization, so "previews/a.jpg" becomes that folder
        /// followed by previews/a.jpg.
        /// </summary>
        private string GetFullyQualifiedPath(string path)
        {
            if (Path.IsPathFullyQualified(path) && Path.IsPathRooted(path))
            {
                return Path.GetFullPath(path);
            }

            return Path.Join(_projectManager.FullFlightPlanPath, path);
        }

        /// <summary>
        /// Draws onto the given image, not _originalImage, and stores nothing. Column means are
        /// plotted in red as y = Rows - mean, so brighter columns plot higher. Row means are
        /// plotted in red as x positions, and a blue quadratic fit of the column profile is drawn
        /// on top. Scaling uses _originalImage's size, so both images are expected to share
        /// dimensions.
        /// </summary>
        public void DrawIntensityLineX(Image<Bgr, byte>? image)
        {
            if (image == null) { return; }
            var grayImage = image.Convert<Gray, float>();

            //Let's add the average values

            var xData = new double[image.Cols];
            var yData = new double[image.Cols];
            var results = new Mat();
            // ReduceAvg with SingleRow collapses the image to 1×Cols column means, so GetData
            // returns an array indexed as [0, column].
            CvInvoke.Reduce(grayImage, results, ReduceDimension.SingleRow, ReduceType.ReduceAvg);
            var resultData = results.GetData(true);

            var points = new System.Drawing.Point[results.Cols];
            for (int i = 0; i < resultData.Length; i++)
            {
                var obj = resultData.GetValue(0, i);
                if (obj != null)
                {
                    // A mean of 200 on a 600-row image plots at y = 400. A mean above Rows clamps
                    // to the top edge.
                    var pixelValue = Math.Max(0, _originalImage.Rows - Convert.ToInt32(obj));
                    points[i] = new System.Drawing.Point(i, pixelValue);
                    xData[i] = i;
                    yData[i] = Convert.ToDouble(obj);
                }
            }
            image.DrawPolyline(points, false, new Bgr(0, 0, 255), 2);

            var results2 = new Mat();
            CvInvoke.Reduce(grayImage, results2, ReduceDimension.SingleCol, ReduceType.ReduceAvg);
            var resultData2 = results2.GetData(true);

            var points2 = new System.Drawing.Point[results2.Rows];
            for (int i = 0; i < resultData2.Length; i++)
            {
                var obj = resultData2.GetValue(i, 0);
                if (obj != null)
                {
                    // Row means become x coordinates, capped at Cols so they stay within the
                    // width.
                    var pixelValue = Math.Min(_originalImage.Cols, Convert.ToInt32(obj));
                    points2[i] = new System.Drawing.Point(pixelValue, i);
                }
            }
            image.DrawPolyline(points2, false, new Bgr(0, 0, 255), 2);

            // An order-2 fit over every column index gives [c0, c1, c2]. The blue curve is this
            // fit plotted with the same y = Rows - value mapping.
            var xPolyFit = Fit.Polynomial(xData, yData, 2, DirectRegressionMethod.QR);
            var points3 = new System.Drawing.Point[xData.Length];
            for (int i = 0; i < xData.Length; i++)
            {
                var predictedValue = xPolyFit[0] + xPolyFit[1] * xData[i] + xPolyFit[2] * Math.Pow(xData[i], 2);
                var pixelValue = Math.Max(0, _originalImage.Rows - Convert.ToInt32(predictedValue));
                points3[i] = new System.Drawing.Point(i, pixelValue);
            }
            image.DrawPolyline(points3, false, new Bgr(255, 0, 0), 1);
        }

        /// <summary>
        /// Same profiles and fit as DrawIntensityLineX, but it also fits the row profile and stores
        /// both fits in IntensityCoefficientsX and IntensityCoefficientsY. The means come from
        /// grayImage, taken before any drawing, so the lines drawn here do not affect the fits.
        /// They do stay in _originalImage afterwards.
        /// </summary>
        public void DrawIntensityLines()
        {
            if (_originalImage == null) { return; }
            var grayImage = _originalImage.Convert<Gray, float>();

            //Let's add the average values

            var xData = new double[_originalImage.Cols];
            var yData = new double[_originalImage.Cols];
            var results = new Mat();
            CvInvoke.Reduce(grayImage, results, ReduceDimension.SingleRow, ReduceType.ReduceAvg);
            var resultData = results.GetData(true);

            var points = new System.Drawing.Point[results.Cols];
            for (int i = 0; i < resultData.Length; i++)
            {
                var obj = resultData.GetValue(0, i);
                if (obj != null)
                {
                    var pixelValue = Math.Max(0, _originalImage.Rows - Convert.ToInt32(obj));
                    points[i] = new System.Drawing.Point(i, pixelValue);
                    xData[i] = i;
                    yData[i] = Convert.ToDouble(obj);
                }
            }
            _originalImage.DrawPolyline(points, false, new Bgr(0, 0, 255), 2);

            var yData2 = new double[_originalImage.Rows];
            var xData2 = new double[_originalImage.Rows];

            var results2 = new Mat();
            CvInvoke.Reduce(grayImage, results2, ReduceDimension.SingleCol, ReduceType.ReduceAvg);
            var resultData2 = results2.GetData(true);

            var points2 = new System.Drawing.Point[results2.Rows];
            for (int i = 0; i < resultData2.Length; i++)
            {
                var obj = resultData2.GetValue(i, 0);
                if (obj != null)
                {
                    var pixelValue = Math.Min(_originalImage.Cols, Convert.ToInt32(obj));
                    points2[i] = new System.Drawing.Point(pixelValue, i);
                    yData2[i] = i;
                    xData2[i] = Convert.ToDouble(obj);
                }
            }
            _originalImage.DrawPolyline(points2, false, new Bgr(0, 0, 255), 2);


            //get the trend line
            var xPolyFit = Fit.Polynomial(xData, yData, 2, DirectRegressionMethod.QR);
            IntensityCoefficientsX = xPolyFit;
            var points3 = new System.Drawing.Point[xData.Length];
            for (int i = 0; i < xData.Length; i++)
            {
                var predictedValue = xPolyFit[0] + xPolyFit[1] * xData[i] + xPolyFit[2] * Math.Pow(xData[i], 2);
                var pixelValue = Math.Max(0, _originalImage.Rows - Convert.ToInt32(predictedValue));
                points3[i] = new System.Drawing.Point(i, pixelValue);
            }
            _originalImage.DrawPolyline(points3, false, new Bgr(255, 0, 0), 1);

            // Fits row mean as a function of row index, which is the form the Y gradient
            // correction evaluates per row.
            var yPolyFit = Fit.Polynomial(yData2, xData2, 2, DirectRegressionMethod.QR);
            IntensityCoefficientsY = yPolyFit;
            var points5 = new System.Drawing.Point[yData2.Length];
            for (int i = 0; i < yData2.Length; i++)
            {
                var predictedValue = yPolyFit[0] + yPolyFit[1] * yData2[i] + yPolyFit[2] * Math.Pow(yData2[i], 2);
                var pixelValue = Math.Min(_originalImage.Cols, Convert.ToInt32(predictedValue));
                points5[i] = new(pixelValue, i);
            }
            _originalImage.DrawPolyline(points5, false, new Bgr(255, 0, 0), 1);
        }
        
        /// <summary>
        /// Plots the given quadratic over column indices in white, using the same y = Rows - value
        /// mapping as the intensity profile. coefficients needs at least three entries, and the
        /// xData and yData arrays only set the point count.
        /// </summary>
        public void DrawTrendLineX(double[] coefficients)
        {
            if (_originalImage == null) 
            {
                Logger.LogWarning("Thumbnail has no _originalImage"); 
                return; 
            }
            var xData = new double[_originalImage.Cols];
            var yData = new double[_originalImage.Cols];

            var points = new System.Drawing.Point[xData.Length];
            for (int i = 0; i < xData.Length; i++)
            {
                var predictedValue = coefficients[0] + coefficients[1] * i + coefficients[2] * Math.Pow(i, 2);
                var pixelValue = Math.Max(0, _originalImage.Rows - Convert.ToInt32(predictedValue));
                points[i] = new System.Drawing.Point(i, pixelValue);
            }
            _originalImage.DrawPolyline(points, false, new Bgr(System.Drawing.Color.White), 1);
        }
        /// <summary>
        /// Plots the quadratic as an x coordinate for each row, capped at Cols, in white on
        /// _originalImage.
        /// </summary>
        public void DrawTrendLineY(double[] coefficients)
        {
            var yData2 = new double[_originalImage.Rows];
            var xData2 = new double[_originalImage.Rows];
            var points5 = new System.Drawing.Point[yData2.Length];
            for (int i = 0; i < yData2.Length; i++)
            {
                var predictedValue = coefficients[0] + coefficients[1] * i + coefficients[2] * Math.Pow(i, 2);
                var pixelValue = Math.Min(_originalImage.Cols, Convert.ToInt32(predictedValue));
                points5[i] = new(pixelValue, i);
            }
            _originalImage.DrawPolyline(points5, false, new Bgr(System.Drawing.Color.White), 1);
        }

        public void DrawGroundTrack()
        {
            if (_originalImage == null) { return; }
            // The angle 90 - groundTrack turns a clockwise-from-up angle into DrawArrow's
            // counterclockwise-from-right convention: a track of 0 draws straight up and 90 draws
            // to the right. Because lineInEnd is true, no head is drawn.
            DrawArrow(90 - ImageData.GetGroundTrack(), 80, new Bgr(System.Drawing.Color.Magenta), 2);
        }

        public void DrawSunLine()
        {
            if (_originalImage == null) { return; }
            var yaw = ImageData.TriggerPosition.Yaw;
            var sunAzimuth = ImageData.SunAngleAzimuth;

            //sun azimuth measured from north, rotate 90 degrees

            double direction = (180 + (yaw - sunAzimuth - 90)) % 360;
            DrawArrow(direction, 100, new Bgr(0, 255, 255), 2, false);
        }

        /// <summary>
        /// Draws from the image centre at the given angle, counterclockwise from the positive x
        /// axis. The vertical offset is subtracted because rows grow downward. On a 640x480 image,
        /// 90° with length 100 ends at (320, 140). Coordinates are truncated to ints.
        /// </summary>
        void DrawArrow(double degrees, double length, Bgr color, int thickness, bool lineInEnd = true)
        {
            double radians = (Math.PI / 180) * degrees;
            double h1 = Math.Cos(radians) * length;
            double v1 = Math.Sin(radians) * length;
            h1 = h1 + _originalImage.Cols / 2.0;
            v1 = (_originalImage.Rows / 2.0) - v1;

            var points = new System.Drawing.Point[2];
            points[0] = new System.Drawing.Point(_originalImage.Cols / 2, _originalImage.Rows / 2);
            points[1] = new System.Drawing.Point((int)h1, (int)v1);

            _originalImage.DrawPolyline(points, false, color, thickness);

            var arrowHeadPoints = new System.Drawing.Point[3];
            // The head is two barbs at ±15° of one fifth of the length, meeting at the centre, so
            // the V sits at the start of the line.
            if (!lineInEnd)
            {
                double radians2 = (Math.PI / 180) * (degrees + 15);
                double radians3 = (Math.PI / 180) * (degrees - 15);
                double length2 = length / 5;
                double h21 = Math.Cos(radians2) * length2 + _originalImage.Cols / 2.0;
                double v21 = _originalImage.Rows / 2.0 - Math.Sin(radians2) * length2;

                double h31 = Math.Cos(radians3) * length2 + _originalImage.Cols / 2.0;
                double v31 = _originalImage.Rows / 2.0 - Math.Sin(radians3) * length2;

                arrowHeadPoints[0] = new System.Drawing.Point((int)h21, (int)v21);
                arrowHeadPoints[1] = new System.Drawing.Point(_originalImage.Cols / 2, _originalImage.Rows / 2);
                arrowHeadPoints[2] = new System.Drawing.Point((int)h31, (int)v31);

                _originalImage.DrawPolyline(arrowHeadPoints, false, color, thickness);
            }
        }

        /// <summary>
        /// Calculates a vertical line in the middle of the image, and returns the largest of the
        /// differences between sequential values to get a relative approach to stitch error.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public double GetStitchError(Image<Bgr, byte>? image)
        {
            double average = 0;
            if (image == null) { return average; }
            var grayImage = image.Convert<Gray, float>();

            //Let's add the average values
            var results = new Mat();
            CvInvoke.Reduce(grayImage, results, ReduceDimension.SingleRow, ReduceType.ReduceAvg);
            //this only grabs values from the first column, which should be enough as its scaled
            var resultData = results.GetData(true);

            // The check looks at a window of about 20 column means around the centre. It reads
            // index middle - 10, so the image must be at least 20 pixels wide or GetValue throws.
            var index = 10;
            var middle = resultData.Length / 2;
            double previous = Convert.ToDouble(resultData.GetValue(0, middle - index));
            double max = 0;
            // Compares consecutive column means from middle - 10 up to middle + 9, giving 19
            // differences. On a 100-wide image that covers columns 40 to 59. A null image returns
            // 0.
            for (int i = -index + 1; i < index; i++)
            {
                double current = Convert.ToDouble(resultData.GetValue(0, middle + i));
                double diff = Math.Abs(current - previous);
                max = Math.Max(max, diff);

                previous = current;
            }
            return max;
        }

        public BitmapSource? GetNeighborOverlap(Overlap overlap, out double intensity, Image<Bgr, byte>? neighborImage = null)
        {
            intensity = 0;
            // Takes the overlap end that is not this image. Even when neighborImage is supplied,
            // that end's preview file must exist on disk.
            var other = overlap.FromImageId == ImageData.UniqueID ? overlap.ToImage : overlap.FromImage;
            if (other == null) { return null; }

            var path = other.OriginalPreviewFilePath;
            if (!File.Exists(path))
            {
                return null;
            }

            if (neighborImage == null)
            {
                neighborImage = ReadImageFile(path);
            }

            if (neighborImage == null) { return null; }

            var points = GetOverlapPoints(overlap, false);
            if (points == null)
            {
                return null;
            }

            //images have equal width, height
            var mask = new Image<Gray, byte>(_originalImage.Cols, _originalImage.Rows);
            // The polygon is the neighbour's side of the overlap (thisImage false), rasterized
            // into a mask the size of this image.
            mask.FillConvexPoly(points, new Gray(1), Emgu.CV.CvEnum.LineType.EightConnected);

            var neighbor = neighborImage.And(new Bgr(255, 255, 255), mask);
            if (neighbor != null)
            {
                // The And keeps pixels inside the polygon and zeroes the rest, and the average
                // covers the whole frame. A polygon covering a quarter of the image with mean 160
                // therefore yields 40.
                neighbor.AvgSdv(out var avg, out var _);
                intensity = (avg.Blue + avg.Green + avg.Red) / 3;
                return neighbor.Mat.ToBitmapSource();
            }

            return null;
        }

        /// <summary>
        /// thisImage selects this image's side of the overlap, false selects the other side.
        /// useImage ends up true exactly when the wanted side is the From image. Returns null
        /// without an overlap or a loaded image.
        /// </summary>
        System.Drawing.Point[]? GetOverlapPoints(Overlap? overlap, bool thisImage = true)
        {
            if (overlap == null || _originalImage == null)
            {
                return null;
            }

            bool useImage = true;
            if (overlap.FromImageId == ImageData.UniqueID)
            {
                useImage = thisImage;
            }
            else
            {
                useImage = !thisImage;
            }

            List<MappingUtils.NormalizedPoint>? points;
            lock (_utils)
            {
                points = _utils.ConvertOverlapToNormalizedPoints(overlap, useImage, false);
            }

            if (points != null)
            {
                var python_bounding = new System.Drawing.Point[points.Count];
                for (int i = 0; i < points.Count; i++)
                {
                    // Normalized 0..1 coordinates are scaled by this image's size and truncated.
                    // On 640x480, (0.5, 0.25) becomes (320, 120).
                    int h1 = (int)(points[i].X * _originalImage.Cols);
                    int v1 = (int)(points[i].Y * _originalImage.Rows);
                    python_bounding[i] = new System.Drawing.Point(h1, v1);


                }


                double gt = (ImageData.GetGroundTrack() + 360) % 360;

                if (gt < 45 || gt > 315)
                {
                    return python_bounding;
                }
                else if (gt < 135)
                {
                    return python_bounding;
                }

                return python_bounding;
            }
            return null;
        }

        /// <summary>
        /// Masks this image with its own side of the overlap. Unlike GetNeighborOverlap, the
        /// average passes the mask, so only polygon pixels count. averageMid applies the 50 to 149
        /// band from GetAverageOfMidTones to the same region. otherImageData is the opposite end of
        /// the overlap.
        /// </summary>
        public Image<Bgr, byte>? GetOverlapImage(Overlap overlap, out double average, out double averageMid, out ImageData? otherImageData)
        {
            average = 0;
            averageMid = 0;
            otherImageData = null;
            if (overlap == null || _originalImage == null)
            {
                return null;
            }
            var points = GetOverlapPoints(overlap);
            if (points == null)
            {
                return null;
            }
            otherImageData = overlap.FromImage.UniqueID == ImageData.UniqueID ? overlap.ToImage : overlap.FromImage;

            var mask = new Image<Gray, byte>(_originalImage.Cols, _originalImage.Rows);
            mask.FillConvexPoly(points, new Gray(1), Emgu.CV.CvEnum.LineType.EightConnected);
            var image = _originalImage.And(new Bgr(255, 255, 255), mask);
            image.AvgSdv(out var avg, out var _, mask);
            average = (avg.Blue + avg.Green + avg.Red) / 3;
            averageMid = GetAverageOfMidTones(image, mask);
            return image;
        }

        /// <summary>
        /// points is computed only to return early when the overlap has no polygon. The neighbour
        /// is then loaded as a new Thumbnail with the same PreviewSource, which reads its preview
        /// from disk, and measures its own side.
        /// </summary>
        public Image<Bgr, byte>? GetOverlapOfOtherImage(Overlap overlap, out double average, out double averageMid, out ImageData? otherImageData)
        {
            average = 0;
            averageMid = 0;
            otherImageData = null;
            if (overlap == null || _originalImage == null)
            {
                return null;
            }
            var points = GetOverlapPoints(overlap, false);
            if (points == null)
            {
                return null;
            }
            var thumbData = overlap.FromImageId == ImageData.UniqueID ? overlap.ToImage : overlap.FromImage;
            otherImageData = thumbData;
            Thumbnail thumb = new Thumbnail(_projectManager, thumbData, PreviewSource);
            return thumb.GetOverlapImage(overlap, out average, out averageMid, out ImageData? _);
        }

        /// <summary>
        /// Draws this image's overlap polygon as a closed green outline on _originalImage.
        /// </summary>
        public void DrawOverlap(Overlap? overlap)
        {
            if (overlap == null || _originalImage == null)
            {
                return;
            }
            var points = GetOverlapPoints(overlap);
            if (points == null)
            {
                return;
            }

            _originalImage.DrawPolyline(points, true, new Bgr(0, 255, 0), 1);
        }

        /// <summary>
        /// Defaults to _originalImage. Each channel is added into the running histograms, but only
        /// bins 1 through 254 are accumulated, so bins 0 and 255 never contribute. Exceptions are
        /// logged and return false.
        /// </summary>
        public bool GenerateHistogram(Image<Bgr, byte>? image = null)
        {
            if (image == null)
            {
                image = _originalImage;
            }
            if (image == null)
            {
                return false;
            }

            // separate input image to r,g,b planes

            var image_8 = image.Convert<Bgr, float>();
            try
            {
                float[] B = new float[256];
                float[] G = new float[256];
                float[] R = new float[256];
                DenseHistogram dh = new DenseHistogram(256, new RangeF(0.0f, 255.0f));
                var separateB = image_8[0];
                var separateG = image_8[1];
                var separateR = image_8[2];

                // blue plane 
                dh.Calculate(new Image<Gray, float>[] { separateB }, true, null);
                dh.CopyTo(B);
                // Calculate is called with accumulate true, so the histogram must be cleared
                // between channels or green would include the blue counts.
                dh.Clear();

                dh.Calculate(new Image<Gray, float>[] { separateG }, true, null);
                dh.CopyTo(G);
                dh.Clear();

                dh.Calculate(new Image<Gray, float>[] { separateR }, true, null);
                dh.CopyTo(R);

                for (int i = 1; i < 255; i++)
                {
                    _histogramR[i] += R[i];
                    _histogramG[i] += G[i];
                    _histogramB[i] += B[i];
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogWarning("GenerateHistogram Exception: " + ex.Message);
            }
            return false;
        }

        public ImageData ImageData { get; }

        /// <summary>
        /// Static, so every Thumbnail saves and removes previews in the same set. SavePreview and
        /// RemoveThumbnail read it.
        /// </summary>
        public static string PreviewSetId { get; set; } = "";

        /// <summary>
        /// Set on every load and used as the baseline in gradient correction.
        /// </summary>
        public double AverageIntensity { get; private set; } = 0;
        public Source PreviewSource { get; private set; } = Source.SourcePreviewAuto;

        public Image<Bgr, byte>? BalancedImage => _balancedImage;
        public Image<Bgr, byte>? OriginalImage => _originalImage;

        public double[] HistogramR => _histogramR;
        public double[] HistogramG => _histogramG;
        public double[] HistogramB => _histogramB;

        /// <summary>
        /// The return value is true in every case, including when there was no image and nothing
        /// was saved.
        /// </summary>
        public bool GenerateNewThumbnail(Image<Bgr, byte>? image = null)
        {
            if (image == null)
            {
                image = _originalImage;
            }

            //save it over the existing one

            SavePreview(image);
            return true;
        }

        /// <summary>
        /// Removes this image's preview from the set named by the static PreviewSetId.
        /// </summary>
        public bool RemoveThumbnail()
        {
            _projectManager.PreviewsManager.RemoveImagePreview(ImageData, PreviewSetId);
            return true;
        }

        /// <summary>
        /// Computes a weighted mean of ITU-R 601 luminance and maps it to a logarithmic value. Each
        /// axis uses the weight w(t) = 1 - (0.5*cos(2πt) + 0.5)³, which is 0 at t = 0 and 1 at the
        /// centre, so the edges count little. A weighted mean of 128 gives (128/255)^1.8 * 255 +
        /// 0.5 ≈ 74.3, then log2(74.3 / 45.9) ≈ 0.695, then minus 0.3 ≈ 0.395.
        /// </summary>
        public float GetExposureDeviation(Image<Bgr, byte>? image = null)
        {
            if (image == null)
            {
                image = _originalImage;
            }
            if (image == null)
            {
                return 0;
            }

            int imageWidth = image.Width;
            int imageHeight = image.Height;

            float[] histogram = new float[256];
            float[] hann = new float[imageWidth];

            for (int i = 0; i < imageWidth; ++i)
            {
                hann[i] = 1 - (float)(Math.Pow((Math.Cos((((float)i / imageWidth) * 2) * MathF.PI) * 0.5) + 0.5, 3));
            }


            for (int row = 0; row < imageHeight; row++)
            {
                float vertWindow = 1 - (float)(Math.Pow((Math.Cos((((float)row / imageHeight) * 2) * MathF.PI) * 0.5) + 0.5, 3));

                for (int col = 0; col < imageWidth; col++)
                {
                    var val = (int)((image.Data[row, col, 2] * 0.299f) + (image.Data[row, col, 1] * 0.587f) + (image.Data[row, col, 0] * 0.114f));  // Luminance per pixel ITU-R 601
                    histogram[(val > 255) ? 255 : val] += hann[col] * vertWindow;
                }
            }

            float cnt = 0;
            float sum = 0;
            for (int i = 0; i <= 255; ++i)
            {
                sum += histogram[i] * i;
                cnt += histogram[i];
            }

            // A zero total weight returns 0, as happens for an empty image or one a single pixel
            // wide, where every horizontal weight is 0.
            if (cnt == 0)
            {
                return 0;
            }
            return (float)(Math.Log(((float)Math.Pow((sum / cnt) / 255, 1.8f) * 255 + 0.5f) / 45.9f) / Math.Log(2)) - 0.3f;
        }

        /// <summary>
        /// Measures the mean intensity of the shared region in both ends' original previews. The
        /// From image is always masked with the From-side polygon and the To image with the To-side
        /// polygon, whichever end this thumbnail is. Masks are sized to this image. A missing
        /// overlap, a missing file, a missing polygon or any exception returns false.
        /// </summary>
        public bool GetOverlapIntensity(Overlap? overlap, out double fromIntensity, out double toIntensity)
        {
            fromIntensity = 0;
            toIntensity = 0;
            if (overlap == null)
            {
                return false;
            }

            // lots of potential for failures
            if (!File.Exists(overlap.FromImage.OriginalPreviewFilePath))
            {
                Logger.LogDebug("fromImage preview does not exist");
                return false;
            }
            if (!File.Exists(overlap.ToImage.OriginalPreviewFilePath))
            {
                Logger.LogDebug("fromImage preview does not exist");
                return false;
            }

            try
            {
                var image_F = ReadImageFile(overlap.FromImage.OriginalPreviewFilePath);

                var points = GetOverlapPoints(overlap, overlap.FromImageId == ImageData.UniqueID);
                if (points == null) { Logger.LogDebug("No overlap points!"); return false; }
                var mask = new Image<Gray, byte>(_originalImage.Cols, _originalImage.Rows);
                mask.FillConvexPoly(points, new Gray(1), Emgu.CV.CvEnum.LineType.EightConnected);
                // Averages cover the whole masked frame, so zeros outside the polygon lower both
                // intensities in proportion to the polygon's area.
                var image_FO = image_F.And(new Bgr(255, 255, 255), mask);
                if (image_FO != null)
                {
                    image_FO.AvgSdv(out var avg_FO, out var _);
                    fromIntensity = (avg_FO.Blue + avg_FO.Green + avg_FO.Red) / 3;
                }

                var image_T = ReadImageFile(overlap.ToImage.OriginalPreviewFilePath);

                points = GetOverlapPoints(overlap, overlap.FromImageId != ImageData.UniqueID);
                if (points == null) { Logger.LogDebug("No overlap points!"); return false; }
                mask = new Image<Gray, byte>(_originalImage.Cols, _originalImage.Rows);
                mask.FillConvexPoly(points, new Gray(1), Emgu.CV.CvEnum.LineType.EightConnected);
                var image_TO = image_T.And(new Bgr(255, 255, 255), mask);
                if (image_TO != null)
                {
                    image_TO.AvgSdv(out var avg_TO, out var _);
                    toIntensity = (avg_TO.Blue + avg_TO.Green + avg_TO.Red) / 3;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Unable to calculate overlap intensity. Exception: " + ex.Message);
                return false;
            }
            return true;
        }
    }
}
