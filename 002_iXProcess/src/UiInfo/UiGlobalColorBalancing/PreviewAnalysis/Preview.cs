/*
 * Keeps a working copy of one image's preview as float BGR pixels, possibly downscaled, and
 * measures it: average and mid-tone brightness, exposure deviation, clipping, and a straight-line
 * fit of brightness across columns and across rows. Gain, GainMap and SetLevels change that copy
 * in place, append a record to _adjustmentList, then recompute the measurements. The list is the
 * single record of what was done: ReApplyAdjustments replays it on a fresh load, GetLargeImage
 * rebuilds it on the full-size file, and GetConvertConfig turns it into a ConvertConfig. The
 * constructor must succeed in loading the file; otherwise _image stays null, IsValid is false and
 * Gain, GainMap and SetLevels do nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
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

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    /// <summary>
    /// Instances share one static MappingUtils, so overlap conversion is serialized through a lock.
    /// </summary>
    internal class Preview
    {
        /// <summary>
        /// Analysis settings passed in once at construction and read again on every reload and
        /// every mid-tone measurement.
        /// </summary>
        public class Options
        {
            /// <summary>
            /// When true, Luminosity returns MidToneLuminosity instead of AverageLuminosity.
            /// </summary>
            public bool UseMidToneLuminosity = false;
            /// <summary>
            /// These two limits are handed to ExposureUtility.CalculateLuminosityOfMidTones for
            /// both whole-image and masked overlap measurements.
            /// </summary>
            public int MidToneLowerLimit = 50;
            public int MidToneUpperLimit = 150;
            /// <summary>
            /// Only 2, 4 and 8 are recognised by LoadImage; any other value leaves the image at
            /// full size.
            /// </summary>
            public int ReduceSize = 2; // scale to 1/2, 1/4 or 1/8 i.e. this is the divider
        }

        /// <summary>
        /// Static and shared by every Preview; GetOverlapPoints locks on it before each use.
        /// </summary>
        private static readonly MappingUtils _utils = new MappingUtils();

        /// <summary>
        /// Set by GainMap to -1 when the image is flown backwards and to 1 otherwise; replaying
        /// adjustments sets it back to 1.
        /// </summary>
        public int FlightDirection;
        private readonly ProjectManager _projectManager;
        /// <summary>
        /// Raw grey average of each column, left to right, refilled by every CalculateCoefficients
        /// call.
        /// </summary>
        public List<double> IntensityX
        {
            get;
            private set;
        } = new List<double>();

        /// <summary>
        /// Raw grey average of each row, top to bottom, refilled by every CalculateCoefficients
        /// call.
        /// </summary>
        public List<double> IntensityY
        {
            get;
            private set;
        } = new List<double>();

        /// <summary>
        /// The working image that all adjustments modify; null when loading failed, which makes
        /// IsValid false.
        /// </summary>
        private Image<Bgr, float> _image;
        private string _path;

        /// <summary>
        /// Straight-line fit from Fit.Polynomial: index 0 is the intercept and index 1 the slope,
        /// over normalized x in [0, 1).
        /// </summary>
        private double[] _coefficientsX = new double[2];
        private double[] _coefficientsY = new double[2];

        /// <summary>
        /// One recorded step. Its kind follows from which fields are null: GainMapX set means a
        /// gain map, Levels set means levels, neither means a plain gain. Gain maps and levels
        /// store Gain 1, so multiplying every Gain in the list yields the plain gain alone.
        /// </summary>
        private class Adjustment
        {
            public Adjustment(double gain, double[] gainMapX, double[] gainMapY, double[,] levels)
            {
                Gain = gain;
                GainMapX = gainMapX;
                GainMapY = gainMapY;
                Levels = levels;
            }

            public double Gain { get; }
            public double[] GainMapX { get; }
            public double[] GainMapY { get; }
            public double[,] Levels { get; }
        }

        /// <summary>
        /// Used for the size reduction on load, the mid-tone limits and the Luminosity choice.
        /// </summary>
        private Options _options;
        /// <summary>
        /// Ordered history of applied steps, oldest first; replay, printing, the large preview and
        /// the convert config all read it in this order.
        /// </summary>
        private List<Adjustment> _adjustmentList = new List<Adjustment>();

        /// <summary>
        /// Loading comes first because every measurement below reads _image; on failure the warning
        /// is logged and no measurement runs.
        /// </summary>
        public Preview(ProjectManager projectManager, ImageData imageData, String path, Options options)
        {
            _projectManager = projectManager;
            ImageData = imageData;
            _options = options;
            _path = path;

            if (!LoadImage(path))
            {
                Logger.LogWarning("Cannot create preview for " + imageData.NiceName);
                return;
            }

            // AverageLuminosity comes from the channel means here; later Gain calls overwrite it
            // with their own sum.
            CalculateLuminosity();
            CalculateCoefficients();
            MidToneLuminosity = ExposureUtility.CalculateLuminosityOfMidTones(_image, null, _options.MidToneLowerLimit, _options.MidToneUpperLimit);
            ExposureDeviation = ExposureUtility.CalculateExposureDeviation(_image);
        }

        /// <summary>
        /// Largest sample over all three channels of the working image, read through OpenCV MinMax,
        /// which yields one maximum per channel.
        /// </summary>
        public double GetMaxValue()
        {
            _image.Mat.MinMax(out var minVal, out var maxVal, out var minLoc, out var maxLoc);
            return maxVal.Max();
        }

        /// <summary>
        /// Multiplies every sample by gain, relative to the current state; a gain of 1.2 twice
        /// gives 1.44 overall.
        /// </summary>
        public void Gain(double gain)
        {
            if (!IsValid) return;

            // The helper also counts samples above 255, so ClipCount and ClippedMaxValue reflect
            // the new gain.
            AverageLuminosity = SetImageGainAndReturnAverage(ref _image, gain);
            // Only the gain is stored; GetGain and GetConvertConfig multiply these entries to get
            // the total.
            _adjustmentList.Add(new Adjustment(gain, null, null, null));
            CalculateProperties();
        }


        /// <summary>
        /// Scales every sample in place and returns the mean of all samples after scaling. It also
        /// stores ClipCount (samples above 255), ClippedMaxValue and AverageLuminosity. Example: a
        /// sample of 140 with gain 2 becomes 280 and adds one to ClipCount. Values are not clamped,
        /// so brightness above 255 survives for later steps.
        /// </summary>
        private double SetImageGainAndReturnAverage(ref Image<Bgr, float> image, double gain)
        {
            var clipCount = 0;
            var maxValue = 0.0;
            var sum = 0.0;

            for (var col = 0; col < image.Cols; col++)
            for (var row = 0; row < image.Rows; row++)
            for (var cha = 0; cha < 3; cha++)
            {
                double f = image.Data[row, col, cha];
                f *= gain;
                maxValue = Math.Max(maxValue, f);
                sum += f;
                if (f > 255.0)
                    clipCount++;

                image.Data[row, col, cha] = (float) f;
            }

            ClipCount = clipCount;
            ClippedMaxValue = maxValue;
            // The divisor counts each sample once: 3 channels times rows times columns.
            return AverageLuminosity = sum / (3 * image.Rows * image.Cols);
        }

        /// <summary>
        /// Brings the total gain to absoluteGain by applying the ratio to the current total.
        /// Example: existing gains 1.5, absolute 3: relative gain 3 / 1.5 = 2 is applied, and the
        /// two entries are merged into one entry of 3.
        /// </summary>
        public void ReplaceWithAbsoluteGain(double absoluteGain)
        {
            var lastGain = _adjustmentList.LastOrDefault();
            var gain = absoluteGain;

            // With an empty list the current total is 1, so the absolute value is applied
            // unchanged.
            if (lastGain != null)
                gain = absoluteGain / GetGain();

            Gain(gain);

            // The relative gain just added is merged with the entry before it when that entry is
            // a plain gain, so repeated absolute requests do not grow the list. A gain map or
            // level step before it is kept as it is.
            if (_adjustmentList.Count >= 2 &&
                _adjustmentList[_adjustmentList.Count - 2].GainMapX == null &&
                _adjustmentList[_adjustmentList.Count - 2].Levels == null)
            {
                // The product of the two entries equals the combined effect, so the pixels need no
                // change; only the record shrinks.
                var cur = _adjustmentList[_adjustmentList.Count - 1].Gain;
                var prev = _adjustmentList[_adjustmentList.Count - 2].Gain;
                _adjustmentList.RemoveAt(_adjustmentList.Count - 1);
                _adjustmentList.RemoveAt(_adjustmentList.Count - 1);
                _adjustmentList.Add(new Adjustment(cur * prev, null, null, null));
            }
        }

        /// <summary>
        /// Reloads the file and discards all adjustments, repeating the constructor's measurements.
        /// On load failure the old image and list are kept.
        /// </summary>
        public void ResetAdjustments()
        {
            if (!LoadImage(_path))
            {
                Logger.LogWarning("Cannot create preview for " + ImageData.NiceName);
                return;
            }

            // Cleared only after a successful load, so the list never describes a different image
            // than _image.
            _adjustmentList.Clear();
            CalculateLuminosity();
            CalculateCoefficients();
            MidToneLuminosity = ExposureUtility.CalculateLuminosityOfMidTones(_image, null, _options.MidToneLowerLimit, _options.MidToneUpperLimit);
            ExposureDeviation = ExposureUtility.CalculateExposureDeviation(_image);
        }

        /// <summary>
        /// Rebuilds the working image from the file by replaying every recorded step, for example
        /// after ReduceSize or the file changed. On load failure nothing is touched.
        /// </summary>
        public void ReApplyAdjustments()
        {
            if (!LoadImage(_path))
                return;

            // A copy is needed because each replayed call appends to _adjustmentList while it is
            // being rebuilt.
            var currentAdjustments = new List<Adjustment>();
            foreach (var adjustment in _adjustmentList) currentAdjustments.Add(adjustment);
            _adjustmentList.Clear();
            // The stored arrays hold intercept at index 0 and slope at index 1, so they are
            // swapped back into GainMap's (ax, bx, ay, by) order; the flight direction is not
            // stored and replays as forward.
            foreach (var adjustment in currentAdjustments)
                if (adjustment.GainMapX != null)
                    GainMap(false,
                        adjustment.GainMapX[1],
                        adjustment.GainMapX[0],
                        adjustment.GainMapY[1],
                        adjustment.GainMapY[0]
                    );
                else if (adjustment.Levels != null)
                    SetLevels(adjustment.Levels);
                else
                    Gain(adjustment.Gain);
        }

        /// <summary>
        /// Returns the image name and one line per step, such as "0: 1.25" for a gain or "1:
        /// ax=0.10 bx=0.95 ay=0.00 by=1.00" for a gain map.
        /// </summary>
        public string PrintAdjustments()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"{ImageData.NiceName}");
            var index = 0;
            foreach (var adjustment in _adjustmentList)
            {
                // Gain maps print slope then intercept per axis; levels print black,white pairs
                // for rows 0, 1 and 2 in that order.
                if (adjustment.GainMapX != null)
                    sb.AppendLine($"{index}: ax={adjustment.GainMapX[1]:F2} " +
                                  $"bx={adjustment.GainMapX[0]:F2} " +
                                  $"ay={adjustment.GainMapY[1]:F2} " +
                                  $"by={adjustment.GainMapY[0]:F2}");
                else if (adjustment.Levels != null)
                    sb.AppendLine($"{index}: " +
                                  $"levels= " +
                                  $"{adjustment.Levels[0, 0]},{adjustment.Levels[0, 1]} " +
                                  $"{adjustment.Levels[1, 0]},{adjustment.Levels[1, 1]} " +
                                  $"{adjustment.Levels[2, 0]},{adjustment.Levels[2, 1]}");
                else
                    sb.AppendLine($"{index}: {adjustment.Gain:F2}");

                index++;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Applies a separable linear gain across columns and rows. The coefficients use the same
        /// normalized position (column / width) as CalculateCoefficients, so fitted slopes and
        /// intercepts are directly comparable.
        /// </summary>
        public void GainMap(bool isFlownBackwards, double ax, double bx, double ay, double by)
        {
            if (!IsValid) return;

            FlightDirection = isFlownBackwards ? -1 : 1;
            SetImageGainMap(ref _image, ax, bx, ay, by);
            // Stored as {intercept, slope, 0}, the same order Fit.Polynomial uses in
            // _coefficientsX.
            _adjustmentList.Add(new Adjustment(1, new[] {bx, ax, 0}, new[] {by, ay, 0}, null));
            CalculateLuminosity();
            CalculateProperties();
        }

        /// <summary>
        /// Per pixel gain = (ax * col / cols + bx) * (ay * row / rows + by), applied equally to all
        /// three channels. Example: cols 100, ax 0.2, bx 0.9, ay 0, by 1: column 0 gets 0.9 and
        /// column 50 gets 1.0.
        /// </summary>
        private void SetImageGainMap(ref Image<Bgr, float> image, double ax, double bx, double ay, double by)
        {
            var cols = image.Cols;
            var rows = image.Rows;
            // Dividing the slope by the size once turns pixel indices into normalized positions
            // without a division per pixel.
            double invX = ax / cols;
            double invY = ay / rows;

            for (var col = 0; col < cols; col++)
            {
                var gainFromX = invX * col + bx;
                for (var row = 0; row < rows; row++)
                {
                    // The column factor is computed once per column; only the row factor changes
                    // in the inner loop.
                    var gain = gainFromX * (invY * row + by);
                    for (var i = 0; i < 3; i++)
                    {
                        double pixel = image.Data[row, col, i];
                        // A negative gain would produce negative samples; they are clamped to 0,
                        // with no upper clamp.
                        pixel = Math.Max(0, pixel * gain);
                        image.Data[row, col, i] = (float) pixel;
                    }
                }
            }
        }

        /// <summary>
        /// The step is recorded and measurements refreshed only when the parameters have the
        /// required 3 by 2 shape.
        /// </summary>
        public void SetLevels(double[,] levelParameters)
        {
            if (!IsValid) return;
            // Levels change the average, so CalculateLuminosity must run here as well as
            // CalculateProperties.
            if (SetImageLevels(ref _image, levelParameters))
            {
                _adjustmentList.Add(new Adjustment(1, null, null, levelParameters));
                CalculateLuminosity();
                CalculateProperties();
            }
        }

        /// <summary>
        /// Applies a per-channel black and white level. Rows 0, 1 and 2 drive the red, green and
        /// blue channels. Column 0 is the black level and column 1 the amount taken off the top.
        /// Each sample becomes max(0, (v - black) * 256 / (256 - black - white)). Example: black
        /// 10, white 20: factor 256 / 226 ≈ 1.133, so 10 maps to 0 and 236 to 256.
        /// </summary>
        private bool SetImageLevels(ref Image<Bgr, float> image, double[,] levelParameters)
        {
            // A wrongly shaped array is rejected with a warning, and the image is left as it was.
            if (levelParameters.GetLength(0) != 3 ||
                levelParameters.GetLength(1) != 2)
            {
                Logger.LogWarning("Level parameters are out of bounds");
                return false;
            }

            // Results go into a double copy while the original float samples are read; the copy
            // replaces the image at the end.
            var processedImage = image.Convert<Bgr, double>();

            var blackR = levelParameters[0, 0];
            var whiteR = levelParameters[0, 1];
            var blackG = levelParameters[1, 0];
            var whiteG = levelParameters[1, 1];
            var blackB = levelParameters[2, 0];
            var whiteB = levelParameters[2, 1];

            var factorR = 256.0 / (256.0 - blackR - whiteR);
            var factorG = 256.0 / (256.0 - blackG - whiteG);
            var factorB = 256.0 / (256.0 - blackB - whiteB);

            for (var x = 0; x < image.Width; x++)
            for (var y = 0; y < image.Height; y++)
            {
                double r = image.Data[y, x, 2];
                double g = image.Data[y, x, 1];
                double b = image.Data[y, x, 0];

                r = Math.Max(0.0, (r - blackR) * factorR);
                g = Math.Max(0.0, (g - blackG) * factorG);
                b = Math.Max(0.0, (b - blackB) * factorB);

                processedImage.Data[y, x, 2] = r;
                processedImage.Data[y, x, 1] = g;
                processedImage.Data[y, x, 0] = b;
            }

            // The caller's reference is replaced with a new float image, which is why the
            // parameter is passed by ref.
            image = processedImage.Convert<Bgr, float>();

            return true;
        }


        /// <summary>
        /// Reloads the file at full resolution and applies the recorded steps in the order chosen
        /// by algorithm (0 to 4); other values return the unadjusted image after a warning.
        /// Exceptions are logged and give null. The helper calls also overwrite this instance's
        /// AverageLuminosity, ClipCount and ClippedMaxValue with full-size values.
        /// </summary>
        public Image<Bgr, byte> GetLargeImage(bool hilightClippedPixels = false, int algorithm = 1)
        {
            // This method returns a full size preview image with the adjustments applied,
            // instead of the image that was resized at load time.
            try
            {
                if (!IsValid) return null;

                if (!File.Exists(_path))
                {
                    Logger.LogWarning("Preview cannot be found at "+_path);
                    return null;
                }

                Image<Bgr, float> image = new Image<Bgr, float>(_path);

                Adjustment levels = null;
                Adjustment gainmap = null;
                var gain = 1.0;

                // Sorts the history for algorithms 1 to 4: the first gain map and first levels
                // step are kept, and all plain gains are multiplied into one factor.
                foreach (var adjustment in _adjustmentList)
                    if (adjustment.GainMapX != null && adjustment.GainMapY != null)
                    {
                        if (gainmap == null)
                            gainmap = adjustment;
                        else
                            Logger.LogWarning(
                                $"{ImageData.NiceName}: More than one gainmap found, we use only the first one");
                    }
                    else if (adjustment.Levels != null)
                    {
                        if (levels == null)
                            levels = adjustment;
                        else
                            Logger.LogWarning(
                                $"{ImageData.NiceName}: More than one level adjustment found, we use only the first one");
                    }
                    else
                    {
                        // Only plain gain entries reach this branch, so their product equals
                        // GetGain().
                        gain *= adjustment.Gain;
                    }

                switch (algorithm)
                {
                    // The only order that uses every gain map and levels entry, not just the first
                    // of each.
                    case 0: // Apply every adjustment in the order it was made
                        foreach (var adjustment in _adjustmentList)
                            if (adjustment.GainMapX != null)
                                SetImageGainMap(ref image, adjustment.GainMapX[1], adjustment.GainMapX[0],
                                    adjustment.GainMapY[1], adjustment.GainMapY[0]);
                            else if (adjustment.Levels != null)
                                SetImageLevels(ref image, adjustment.Levels);
                            else
                                SetImageGainAndReturnAverage(ref image, adjustment.Gain);

                        // A gain of 1 leaves pixels unchanged but recomputes clipping statistics
                        // and average for the final image.
                        SetImageGainAndReturnAverage(ref image, 1);
                        break;

                    // Default used by SaveLargeImage.
                    case 1: // Using convert config: Use Gain and gainmap - Same as output
                        SetImageGainAndReturnAverage(ref image, gain);

                        if (gainmap != null)
                            SetImageGainMap(ref image, gainmap.GainMapX[1], gainmap.GainMapX[0],
                                gainmap.GainMapY[1], gainmap.GainMapY[0]);
                        if (levels != null)
                            SetImageLevels(ref image, levels.Levels);

                        SetImageGainAndReturnAverage(ref image, 1);
                        break;

                    case 2: // Using convert config: Use Gain and Levels
                        SetImageGainAndReturnAverage(ref image, gain);
                        if (levels != null)
                            SetImageLevels(ref image, levels.Levels);
                        if (gainmap != null)
                            SetImageGainMap(ref image, gainmap.GainMapX[1], gainmap.GainMapX[0],
                                gainmap.GainMapY[1], gainmap.GainMapY[0]);
                        SetImageGainAndReturnAverage(ref image, 1);
                        break;

                    // Orders 3 and 4 apply the combined gain last, and that call already refreshes
                    // the statistics, so no gain-1 pass follows.
                    case 3: // levels, gainmap, gain
                        if (levels != null)
                            SetImageLevels(ref image, levels.Levels);

                        if (gainmap != null)
                            SetImageGainMap(ref image, gainmap.GainMapX[1], gainmap.GainMapX[0],
                                gainmap.GainMapY[1], gainmap.GainMapY[0]);

                        SetImageGainAndReturnAverage(ref image, gain);
                        break;

                    case 4: // gainmap, levels, gain
                        if (gainmap != null)
                            SetImageGainMap(ref image, gainmap.GainMapX[1], gainmap.GainMapX[0],
                                gainmap.GainMapY[1], gainmap.GainMapY[0]);

                        if (levels != null)
                            SetImageLevels(ref image, levels.Levels);

                        SetImageGainAndReturnAverage(ref image, gain);
                        break;

                    // The image is still returned, converted without any adjustment.
                    default:
                        Logger.LogWarning($"Large Preview: Illegal algorithm");
                        break;
                }

                return GetImage(image, hilightClippedPixels);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Unable to generate large preview, Exception: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Converts the current reduced working image to a bitmap and hands it, with the matching
        /// ConvertConfig, to the project's preview manager. Returns false when invalid or on an
        /// exception.
        /// </summary>
        public bool SaveImage(String setId, bool hilightClippedPixels = false)
        {
            if (!IsValid) return false;

            try
            {
                // With null, GetImage converts _image, so this saves the downscaled image and not
                // a full-size one.
                var bitmap = GetImage(null, hilightClippedPixels).ToBitmap();
                
                var descr = new PreviewJobDescriptor(ImageData, setId, GetConvertConfig());
                _projectManager.PreviewsManager.OnUpdatePreviewInSet(bitmap, descr, false, true);

                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Unable to convert preview to bitmap: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Full-size counterpart of SaveImage. Builds the image with GetLargeImage's default
        /// algorithm, which also updates this instance's luminosity and clipping values.
        /// </summary>
        public bool SaveLargeImage(String setId, bool hilightClippedPixels = false, bool notifyImage = true)
        {
            // This method saves a full size preview image with the adjustments applied,
            // instead of the image that was resized at load time.
            try
            {
                // Null covers an invalid preview, a missing file and a failed rebuild, all already
                // logged.
                var image = GetLargeImage(hilightClippedPixels);

                if (image == null)
                    return false;

                var bitmap = image.ToBitmap();

                var descr = new PreviewJobDescriptor(ImageData, setId, GetConvertConfig());
               
                _projectManager.PreviewsManager.OnUpdatePreviewInSet(bitmap, descr, updateLowRes: true, notifyImage: notifyImage);

                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Unable to generate large preview, Exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Loads the file into _image as float BGR and downscales it by the configured divider.
        /// Example: width 4000 with ReduceSize 4 gives width 1000; width 600 is left as is. Returns
        /// false with a warning on a missing or unreadable file, keeping the previous _image.
        /// </summary>
        private bool LoadImage(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    Logger.LogWarning("Preview cannot be found at "+path);
                    return false;
                }
                _image = new Image<Bgr, float>(path);

                double scaling = 1;
                // Nearest-neighbour resizing keeps original sample values instead of averaging
                // them.
                switch (_options.ReduceSize)
                {
                    case 2:
                        scaling = 0.5;
                        break;
                    case 4:
                        scaling = 0.25;
                        break;
                    case 8:
                        scaling = 0.125;
                        break;
                }

                // Scale to make preview faster. Only for images wider than 600 pixels
                if (_image.Width > 600 && scaling < 1)
                    _image = _image.Resize(scaling, Inter.Nearest);

                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Preview: Unable to open file " + path + ": " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Refreshes everything except AverageLuminosity, which the caller must set first, either
        /// through the gain helper or CalculateLuminosity. Rows and Cols are set only here, so they
        /// remain 0 until the first adjustment.
        /// </summary>
        private void CalculateProperties()
        {
            CalculateCoefficients();
            MidToneLuminosity = ExposureUtility.CalculateLuminosityOfMidTones(_image, null, _options.MidToneLowerLimit, _options.MidToneUpperLimit);
            ExposureDeviation = ExposureUtility.CalculateExposureDeviation(_image);
            Rows = _image.Rows;
            Cols = _image.Cols;
        }


        /// <summary>
        /// Mean of the three channel averages, e.g. channel means 90, 100 and 110 give 100.
        /// </summary>
        private void CalculateLuminosity()
        {
            if (_image == null) return;

            var s = _image.GetAverage();
            AverageLuminosity = (s.Red + s.Green + s.Blue) / 3;
        }

        /// <summary>
        /// Same counting as the gain helper without changing pixels: samples above 255 and the
        /// largest sample.
        /// </summary>
        public void CalculateClipping()
        {
            if (_image == null) return;

            var clipCount = 0;
            var maxValue = 0.0;

            for (var col = 0; col < _image.Cols; col++)
            for (var row = 0; row < _image.Rows; row++)
            for (var cha = 0; cha < 3; cha++)
            {
                var f = _image.Data[row, col, cha];
                maxValue = Math.Max(maxValue, f);
                if (f > 255.0)
                    clipCount++;
            }

            ClipCount = clipCount;
            ClippedMaxValue = maxValue;
        }

        /// <summary>
        /// Formats the overlap's source-image corner points, given in 0..1 coordinates, as pixel
        /// positions in the working image. Example: (0.5, 0.25) on 1000 by 750 gives " (500,187) ",
        /// truncated by the int cast.
        /// </summary>
        public string GetOverlapPointsAsString(Overlap overlap)
        {
            var points = overlap.FromImageNormalizedCornerPoints;
            var ps = new Point[points.Count];
            for (var i = 0; i < points.Count; i++)
            {
                var x = (int) (points[i].X * _image.Cols);
                var y = (int) (points[i].Y * _image.Rows);
                ps[i] = new Point(x, y);
            }

            var sb = new StringBuilder();
            foreach (var p in ps) sb.Append($" ({p.X},{p.Y})");
            sb.Append(" ");
            return sb.ToString();
        }

        /// <summary>
        /// Masks the working image to the overlap polygon and returns it with pixels outside set to
        /// 0. It also returns the mean brightness and mid-tone brightness inside the polygon. When
        /// no points come back, it returns null and both averages stay 0.
        /// </summary>
        public Image<Bgr, byte> GetOverlapImage(Overlap overlap, out double average, out double averageMid)
        {
            average = 0;
            averageMid = 0;

            var points = GetOverlapPoints(overlap);

            if (points == null)
                return null;

            // Mask value 1 marks the polygon; FillConvexPoly draws the points as one convex shape.
            var mask = new Image<Gray, byte>(_image.Cols, _image.Rows);
            mask.FillConvexPoly(points, new Gray(1));
            var sourceImage = GetImage();
            var colorMask = new Bgr(255, 255, 255);
            // The AND with white keeps pixels under the mask and zeroes the rest, so the returned
            // image shows only the overlap.
            Image<Bgr, byte> sourceImageMasked = sourceImage.And(colorMask, mask);

            // Passing the mask restricts the mean to the polygon, so the zeroed area does not pull
            // the average down.
            sourceImageMasked.AvgSdv(out var ave, out var std, mask);
            average = (ave.Blue + ave.Green + ave.Red) / 3;

            averageMid = ExposureUtility.CalculateLuminosityOfMidTones(sourceImage, mask, _options.MidToneLowerLimit, _options.MidToneUpperLimit);

            return sourceImageMasked;
        }

        /// <summary>
        /// Same masking for a vertical strip at the left or right edge covering percentage (0..1)
        /// of the width. Example: 1000 columns, 0.2, right side: columns 800 to 1000.
        /// </summary>
        public Image<Bgr, byte> GetOverlapImage(float percentage, bool isLeftOverlap, out double average)
        {
            var startX = isLeftOverlap ? 0 : (int) (_image.Cols * (1.0f - percentage));
            var endX = isLeftOverlap ? (int) (_image.Cols * percentage) : _image.Cols;
            var points = new[]
            {
                new Point(startX, 0),
                new Point(endX, 0),
                new Point(endX, _image.Rows),
                new Point(startX, _image.Rows)
            };

            var mask = new Image<Gray, byte>(_image.Cols, _image.Rows);
            mask.FillConvexPoly(points, new Gray(1));
            var sourceImage = GetImage();
            var colorMask = new Bgr(255, 255, 255);
            Image<Bgr, byte> sourceImageMasked = sourceImage.And(colorMask, mask);

            sourceImageMasked.AvgSdv(out var ave, out var std, mask);
            average = (ave.Blue + ave.Green + ave.Red) / 3;

            return sourceImageMasked;
        }

        /// <summary>
        /// Converts the overlap to polygon vertices in working-image pixels, or returns null when
        /// MappingUtils returns no points.
        /// </summary>
        private Point[] GetOverlapPoints(Overlap overlap)
        {
            // Tells the converter whether this image is the overlap's source or its target, which
            // decides the side of the overlap used.
            var fromThis = overlap.FromImageId == ImageData.UniqueID;

            List<MappingUtils.NormalizedPoint> points;
            // The MappingUtils instance is static and shared, so calls from different previews are
            // serialized.
            lock (_utils)
            {
                points = _utils.ConvertOverlapToNormalizedPoints(overlap, fromThis);
            }

            if (points != null)
            {
                var ps = new Point[points.Count];
                for (var i = 0; i < points.Count; i++)
                {
                    var x = (int) (points[i].X * _image.Cols);
                    var y = (int) (points[i].Y * _image.Rows);
                    ps[i] = new Point(x, y);
                }

                return ps;
            }

            return null;
        }


        /// <summary>
        /// Mean grey intensity of the whole working image, stored by CalculateCoefficients and used
        /// there as the normalizer.
        /// </summary>
        public double GreyAverage
        {
            get;
            private set;
        }

        /// <summary>
        /// Samples above 255 from the last gain pass or CalculateClipping.
        /// </summary>
        public int ClipCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Largest sample from the last gain pass or CalculateClipping, which may exceed 255.
        /// </summary>
        public double ClippedMaxValue
        {
            get;
            private set;
        }


        /// <summary>
        /// Fits a line to brightness across columns and across rows. Each column (or row) mean is
        /// divided by the overall grey mean, so 1.0 means as bright as the image average. Positions
        /// are normalized to i / size. Example: a relative brightness going from 0.9 at the left to
        /// about 1.1 at the right fits slope ≈ 0.2 and intercept ≈ 0.9.
        /// </summary>
        public void CalculateCoefficients()
        {
            var x = new double[_image.Cols];
            var yVals = new double[_image.Cols];

            var h = new double[_image.Rows];
            var v = new double[_image.Rows];

            var divX = 1.0 / _image.Cols;
            var divY = 1.0 / _image.Rows;

            var sumXGrey = new Mat();
            var sumYGrey = new Mat();

            // A single grey channel lets one reduction per axis produce one value per column or
            // row.
            var grey = _image.Convert<Gray, float>();
            // SingleRow averages down each column (one value per column); SingleCol averages
            // across each row (one value per row).
            CvInvoke.Reduce(grey, sumXGrey, ReduceDimension.SingleRow, ReduceType.ReduceAvg);
            CvInvoke.Reduce(grey, sumYGrey, ReduceDimension.SingleCol, ReduceType.ReduceAvg);

            var xArray = sumXGrey.GetData(true);
            var yArray = sumYGrey.GetData(true);

            IntensityX.Clear();
            IntensityY.Clear();

            var greyAverage = grey.GetAverage();
            var a = greyAverage.Intensity;

            GreyAverage = a;

            for (var i = 0; i < xArray.Length; i++)
            {
                var val = xArray.GetValue(0, i);

                if (val != null)
                {
                    // The same normalized position col / cols that SetImageGainMap uses, so the
                    // fitted line and gain maps share one coordinate system.
                    x[i] = i * divX;
                    yVals[i] = Convert.ToDouble(val) / a;

                    IntensityX.Add(Convert.ToDouble(val));
                }
            }

            // f(x) = m*x+c [m=Ax c=b]
            _coefficientsX = Fit.Polynomial(x, yVals, 1, DirectRegressionMethod.QR);

            for (var i = 0; i < yArray.Length; i++)
            {
                var val = yArray.GetValue(i, 0);

                if (val != null)
                {
                    v[i] = i * divY;
                    h[i] = Convert.ToDouble(val) / a;
                    IntensityY.Add(Convert.ToDouble(val));
                }
            }

            // Row fit over normalized y = row / rows, again intercept at index 0 and slope at
            // index 1.
            _coefficientsY = Fit.Polynomial(v, h, 1, DirectRegressionMethod.QR);
        }

        /// <summary>
        /// Slope and intercept of the column fit from the last CalculateCoefficients call.
        /// </summary>
        public void GetCoefficientsX(out double ax, out double b)
        {
            ax = _coefficientsX[1];
            b = _coefficientsX[0];
        }

        /// <summary>
        /// Slope and intercept of the row fit from the last CalculateCoefficients call.
        /// </summary>
        public void GetCoefficientsY(out double ax, out double b)
        {
            ax = _coefficientsY[1];
            b = _coefficientsY[0];
        }

        /// <summary>
        /// Converts float samples to bytes by rounding and capping at 255. Samples at or above
        /// clipLimit count as clipped; the default 255.5 is the first value that would round above
        /// 255. Without an image argument it converts the working image.
        /// </summary>
        public Image<Bgr, byte> GetImage(Image<Bgr, float> image = null, bool hilightClippedPixels = false,float clipLimit = 255.5f)
        {
            if (image == null)
                image = _image;

            var newImage = new Image<Bgr, byte>(image.Width, image.Height);

            for (var col = 0; col < image.Cols; col++)
            for (var row = 0; row < image.Rows; row++)
            for (var chn = 0; chn < 3; chn++)
            {
                var val = image.Data[row, col, chn];

                // Clipped samples skip the rounding path and are written directly.
                if (val >= clipLimit)
                {
                    // Highlighting writes magenta (blue 255, green 0, red 255) to the pixel
                    // instead of saturating one channel.
                    if (hilightClippedPixels)
                    {
                        newImage.Data[row, col, 0] = 255;
                        newImage.Data[row, col, 1] = 0;
                        newImage.Data[row, col, 2] = 255;
                    }
                    else
                    {
                        newImage.Data[row, col, chn] = 255;
                    }

                    continue;
                }

                // Math.Round uses banker's rounding, so 254.5 becomes 254.
                newImage.Data[row, col, chn] = Convert.ToByte(Math.Min(255.0, Math.Round(val)));
            }

            return newImage;
        }

        /// <summary>
        /// Returns the working image itself, not a copy, so changes made by a caller change this
        /// preview.
        /// </summary>
        public Image<Bgr, float> GetImageAsFloats()
        {
            return _image;
        }


        /// <summary>
        /// Product of every entry's Gain; gain maps and levels store 1, so this is the total plain
        /// gain. With no entries it is 1.
        /// </summary>
        public double GetGain()
        {
            var gain = 1.0;
            foreach (var adjustment in _adjustmentList)
                gain *= adjustment.Gain;
            return gain;
        }


        /// <summary>
        /// Translates the recorded steps into a copy of the image's default conversion settings.
        /// All gains are multiplied, but only the last gain map and last levels step are used, with
        /// a warning when there are more. Gain maps become a normalized polynomial and levels
        /// become black, mid-tone and white colors in 0..1.
        /// </summary>
        public ConvertConfig GetConvertConfig()
        {
            var config = ImageData.DefaultConfig.Clone();

            // Light falloff correction is always switched on in the returned config.
            config.LightFalloffCorrectionEnabled = true;

            var gain = 1.0;
            var gainMapX = new[] {1.0, 0.0};
            var gainMapY = new[] {1.0, 0.0};
            float[,] levels = null;
            var hasGainMap = false;

            // The loop does not check the kind before multiplying Gain; non-gain entries
            // contribute 1.
            foreach (var adjustment in _adjustmentList)
            {
                gain *= adjustment.Gain;
                if (adjustment.GainMapX != null && adjustment.GainMapY != null)
                {
                    if (hasGainMap)
                    {
                        Logger.LogWarning("Preview has multiple gain maps - we will use the last one");
                    }

                    gainMapX[0] = adjustment.GainMapX[0];
                    gainMapX[1] = adjustment.GainMapX[1];
                    gainMapY[0] = adjustment.GainMapY[0];
                    gainMapY[1] = adjustment.GainMapY[1];
                    hasGainMap = true;
                }

                if (adjustment.Levels != null)
                {
                    if (levels != null)
                    {
                        Logger.LogWarning("Preview has multiple levels - we will use the last one");
                    }

                    // Each row of the 3 by 3 array is one color (black, mid-tone, white) and each
                    // column one channel taken from rows 0, 1 and 2 of the stored levels.
                    levels = new float[3, 3];

                    // Black levels are scaled from 0..255 to 0..1, e.g. 10 becomes about 0.039.
                    levels[0, 0] = ((float) adjustment.Levels[0, 0]) / 255.0f;
                    levels[0, 1] = ((float) adjustment.Levels[1, 0]) / 255.0f;
                    levels[0, 2] = ((float) adjustment.Levels[2, 0]) / 255.0f;

                    // The mid-tone level is always 0 for every channel.
                    levels[1, 0] = 0 / 255.0f;
                    levels[1, 1] = 0 / 255.0f;
                    levels[1, 2] = 0 / 255.0f;

                    // Stored white values are amounts below 255, so the white point is (255 -
                    // white) / 255; 20 becomes 235 / 255 ≈ 0.922.
                    levels[2, 0] = ((float) ((255.0 - adjustment.Levels[0, 1]))) / 255.0f;
                    levels[2, 1] = ((float) ((255.0 - adjustment.Levels[1, 1]))) / 255.0f;
                    levels[2, 2] = ((float) ((255.0 - adjustment.Levels[2, 1]))) / 255.0f;
                }
            }

            // The first coefficient of each axis is 0, followed by the slope and then the
            // intercept, taken from the stored arrays.
            if (hasGainMap)
            {
                config.SetPolynomialTransformationNormalized_EndPipeline(0.0f,
                    (float) gainMapX[1], (float) gainMapX[0],
                    0.0f, (float) gainMapY[1], (float) gainMapY[0]);
            }

            // The product gain is converted together with the current AverageLuminosity, which
            // depends on the last gain pass or luminosity recomputation.
            config.Gain = ExposureUtility.CalculateConvertConfigGain(gain, AverageLuminosity);

            if (levels != null)
            {
                config.BlackLevel = new P1.ImageSdk.Color(levels[0, 0], levels[0, 1], levels[0, 2]);
                config.MidtoneLevel = new P1.ImageSdk.Color(levels[1, 0], levels[1, 1], levels[1, 2]);
                config.WhiteLevel = new P1.ImageSdk.Color(levels[2, 0], levels[2, 1], levels[2, 2]);
            }

            return config;
        }


        /// <summary>
        /// False when the constructor or a reload never produced an image.
        /// </summary>
        public bool IsValid => _image != null;

        public ImageData ImageData
        {
            get;
        }

        /// <summary>
        /// Brightness of the mid-tones between the option limits, refreshed after every adjustment.
        /// </summary>
        public double MidToneLuminosity
        {
            get;
            private set;
        }

        public double AverageLuminosity
        {
            get;
            private set;
        }

        /// <summary>
        /// Picks the mid-tone or overall average brightness based on Options.UseMidToneLuminosity.
        /// </summary>
        public double Luminosity
        {
            get
            {
                if (_options.UseMidToneLuminosity)
                    return MidToneLuminosity;

                return AverageLuminosity;
            }
        }

        public float ExposureDeviation
        {
            get;
            private set;
        }

        /// <summary>
        /// Size of the working image after any reduction, set by CalculateProperties only.
        /// </summary>
        public int Rows
        {
            get;
            private set;
        }

        public int Cols
        {
            get;
            private set;
        }
    }
}
