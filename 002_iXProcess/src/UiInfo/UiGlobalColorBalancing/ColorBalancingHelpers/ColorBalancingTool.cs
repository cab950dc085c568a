/*
 * Collects per-channel histograms from preview images and from raw files, adding each call's
 * counts into sums kept on the instance. The preview sums are turned into per-channel lower and
 * upper levels, and the static Dehaze methods use those levels to stretch pixel values. Preview
 * images come in through GetPreviewHistogram or the SetPreviewHistogram overloads, and every one
 * of them ends in the float overload; raw files come in through GetRawHistogram. The Clear methods
 * reset sums and counters, so a caller clears, feeds a set of images, then reads the averaged
 * properties or passes GetDehazeParameters' result to Dehaze or DehazeImage. The class also
 * resolves paths against the project's flight plan folder and reads a camera serial number from
 * raw files.
 */
using System.IO;
using Emgu.CV;
using Emgu.CV.Structure;
using iXProcess.Project;
using P1.ImageSdk;
using DalveRix.Logging;
using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Linq;
using Emgu.CV.CvEnum;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;
using Color = System.Drawing.Color;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers
{
    /// <summary>
    /// Holds running histogram sums. None of the instance methods lock, so one instance should be
    /// fed from a single caller at a time.
    /// </summary>
    internal class ColorBalancingTool
    {
        /// <summary>
        /// Used only for path lookups: the flight plan folder and the raw file for an image ID.
        /// </summary>
        private readonly ProjectManager _projectManager;

        /// <summary>
        /// Incremented once per bin pair in GetRawHistogram, so a successful call raises it by 256.
        /// The AreaHistogram getters divide by it.
        /// </summary>
        int _noOfImagesInAreaHistogram;
        /// <summary>
        /// Counts successful SetPreviewHistogram calls. The Preview getters divide the sums by it
        /// to give a per-image average.
        /// </summary>
        int _noOfImagesInPreviewHistogram;

        /// <summary>
        /// Holds channel 3 of the raw histogram. The R, G and B arrays below hold channels 0 to 2.
        /// </summary>
        double[] _areaHistogram = new double[256];
        double[] _areaHistogramR = new double[256];
        double[] _areaHistogramG = new double[256];
        double[] _areaHistogramB = new double[256];

        /// <summary>
        /// Running per-bin sums over all preview images since the last ClearPreviewHistogram. Bins
        /// 0 and 255 are never added to.
        /// </summary>
        double[] _previewHistogramR = new double[256];
        double[] _previewHistogramG = new double[256];
        double[] _previewHistogramB = new double[256];

        public ColorBalancingTool(ProjectManager projectManager)
        {
            _projectManager = projectManager;
        }

        public string SetPreviewHistogramFromBitmap(Bitmap bitmap)
        {
            // There is no null check here, unlike the byte overload. The image goes through 8-bit
            // BGR before it becomes float.
            Image<Bgr, byte> emguImage = bitmap.ToImage<Bgr, byte>();
            var emguFloatImage = emguImage.Convert<Bgr, float>();
            return SetPreviewHistogram(emguFloatImage);
        }

        public string SetPreviewHistogram(Image<Bgr, byte> image)
        {
            if (image == null)
            {
                // Returns a message instead of throwing, and the counter stays unchanged.
                return "image is null";
            }

            var emguFloatImage = image.Convert<Bgr, float>();
            return SetPreviewHistogram(emguFloatImage);
        }
      
        public string SetPreviewHistogram(Image<Bgr, float> image)
        {
            // Stays empty on success and also when an exception is only logged. Callers cannot
            // tell these apart from the return value; HasPreviewHistogram or the counter shows
            // success.
            string info="";

            try
            {
                var histR = new float[256];
                var histG = new float[256];
                var histB = new float[256];

                // 256 bins over 0 to 255, so each integer pixel value falls into its own bin.
                var hist = new DenseHistogram(256, new RangeF(0, 255));

                // Emgu's Bgr layout puts blue in channel 0 and red in channel 2.
                var imageB = image[0];
                var imageG = image[1];
                var imageR = image[2];

                // The second argument asks Calculate to accumulate, so the Clear after each copy
                // keeps one channel's counts out of the next.
                hist.Calculate(new Image<Gray, float>[] { imageB }, true, null);
                hist.CopyTo(histB);
                hist.Clear();
                
                hist.Calculate(new Image<Gray, float>[] { imageG }, true, null);
                hist.CopyTo(histG);
                hist.Clear();
                
                hist.Calculate(new Image<Gray, float>[] { imageR }, true, null);
                hist.CopyTo(histR);
                
                // empty first and last bin
                for (int i = 1; i < 255; i++)
                {
                    // Bins 0 and 255 stay at zero after a clear, so the level scans in
                    // GetDehazeParameters never stop on them while the limits are non-negative.
                    _previewHistogramR[i] += histR[i];
                    _previewHistogramG[i] += histG[i];
                    _previewHistogramB[i] += histB[i];
                }

                // Reached only when no step above threw, so a failed image adds nothing to the
                // average.
                _noOfImagesInPreviewHistogram++;
            }
            catch (Exception ex)
            {
                Logger.LogWarning("SetPreviewHistogram Exception: " + ex.Message);
            }

            return info;
        }

        public string GetPreviewHistogram(ImageData imageData)
        {
            // Returns "?" when an exception is logged, "File does not exist" when the preview is
            // missing, otherwise the empty string from SetPreviewHistogram.
            string info = "?";

            try
            {
                var path = imageData.GetPreviewPath(false);

                if (!File.Exists(path))
                {
                    info = "File does not exist";
                    return info;
                }

                var emguImage = new Image<Bgr, byte>(path);
                var emguFloatImage = emguImage.Convert<Bgr, float>();
                info = SetPreviewHistogram(emguFloatImage);
            }
            catch (Exception ex)
            {
                Logger.LogWarning("GetPreviewHistogram Exception: " + ex.Message);
            }

            return info;
        }

        /// <summary>
        /// Gets the dehaze levels per color channel from the preview histogram
        /// </summary>
        /// <param name="limitL">Bin count the lower level must exceed</param>
        /// <param name="limitH">Bin count the upper level must exceed</param>
        /// <param name="perColor">If false, all r,g,b share the same upper level and a balanced lower level</param>
        /// <param name="balance">Weight between the common and the per color lower level, 0 to 1</param>
        /// <returns>Lower level and distance of the upper level from 255 for r, g and b</returns>
        public int[,] GetDehazeParameters(int limitL, int limitH, bool perColor = true, double balance = 0)
        {
            // A channel whose bins never exceed the limit keeps 0 for that level.
            int[,] parameters = new int[3, 2];

            // Scans upward for the first bin with a count above limitL. For example, if R bins
            // exceed limitL from index 12 on, parameters[0,0] becomes 12.
            for (var i = 0; i < _previewHistogramR.Length; i++)
            {
                if (_previewHistogramR[i] <= limitL)
                {
                    continue;
                }

                parameters[0, 0] = i;
                break;
            }

            // Scans downward and stores the distance from 255, not the index. If the last R bin
            // above limitH is 240, parameters[0,1] becomes 15.
            for (var i = _previewHistogramR.Length - 1; i >= 0; i--)
            {
                if (_previewHistogramR[i] <= limitH)
                {
                    continue;
                }

                parameters[0, 1] = _previewHistogramR.Length - 1 - i;
                break;
            }

            for (var i = 0; i < _previewHistogramG.Length; i++)
            {
                if (_previewHistogramG[i] <= limitL)
                {
                    continue;
                }

                parameters[1, 0] = i;
                break;
            }

            for (var i = _previewHistogramG.Length - 1; i >= 0; i--)
            {
                if (_previewHistogramG[i] <= limitH)
                {
                    continue;
                }

                parameters[1, 1] = _previewHistogramG.Length - 1 - i;
                break;
            }

            for (var i = 0; i < _previewHistogramB.Length; i++)
            {
                if (_previewHistogramB[i] <= limitL)
                {
                    continue;
                }

                parameters[2, 0] = i;
                break;
            }

            for (var i = _previewHistogramB.Length - 1; i >= 0; i--)
            {
                if (_previewHistogramB[i] <= limitH)
                {
                    continue;
                }

                parameters[2, 1] = _previewHistogramB.Length - 1 - i;
                break;
            }

            if (!perColor)
            {
                if (balance < 0)
                {
                    balance = 0;
                }
                else if (balance > 1)
                {
                    balance = 1;
                }
                
                // The shared upper distance is the smallest of the three, so no channel is
                // stretched more at the top than its own scan allows.
                var mins = new[] { parameters[0, 0], parameters[1, 0], parameters[2, 0] };
                var maxs = new[] { parameters[0, 1], parameters[1, 1], parameters[2, 1] };
                var min = mins.Min();
                var max = maxs.Min();

                for (var i = 0; i < 3; i++)
                {
                    // For lower levels 10, 20 and 30 with balance 0.5, the result is 10, 15 and
                    // 20; balance 0 gives all 10, balance 1 keeps them per color. Convert.ToInt32
                    // rounds to nearest, with halves going to even.
                    parameters[i, 0] = min + Convert.ToInt32((parameters[i, 0] - min)*balance);
                    parameters[i, 1] = max;
                }
            }

            return parameters;
        }

        public string GetFullyQualifiedPath(string path)
        {
            // Absolute paths are normalised by GetFullPath; anything else is joined onto the
            // flight plan folder without normalising.
            if (Path.IsPathFullyQualified(path) && Path.IsPathRooted(path))
            {
                return Path.GetFullPath(path);
            }

            return Path.Join(_projectManager.FullFlightPlanPath, path);
        }
        
        public string GetRawHistogram(ImageData imageData)
        {
            // Returns "??" on every failure path, or a bins and channels summary on success.
            var info = "??";
            Histogram histogram = null;

            try
            {
                var path = _projectManager.PathAnalyzer.PathToLeftRawFile(imageData.UniqueID);

                if (string.IsNullOrEmpty(path))
                {
                    Logger.LogWarning("ImageData: failed getting camera serial number from IIQ for " + imageData.NiceName + ". path is null or empty");
                    return info;
                }

                if (!File.Exists(path))
                {
                    Logger.LogWarning($"ImageData: failed getting camera serial number from IIQ for {imageData.NiceName}. {path} does not exist");
                    return info;
                }

                var img = new RawImage(path);
                histogram = img.GetRawHistogramData();

                if (histogram == null) return info;
                // Only 512-bin raw histograms are used, because the loop below folds them into
                // exactly 256 bins.
                if (histogram.BinSize != 512) return info;

                for (var i = 0; i < 512; i += 2)
                {
                    // reducing bins from 512 to 256, adding an average over two
                    // divide by 2 to prevent overflow
                    _areaHistogramR[i / 2] += histogram.GetDataChannel(0)[i] + histogram.GetDataChannel(0)[i + 1];
                    // The halving also applies to the value already stored from earlier images.
                    // For a stored 10 and new bins 4 and 6, the result is (10 + 10) / 2 = 10, so
                    // older images weigh less with each call.
                    _areaHistogramR[i / 2] = _areaHistogramR[i / 2] / 2;
                    _areaHistogramG[i / 2] += histogram.GetDataChannel(1)[i] + histogram.GetDataChannel(1)[i + 1];
                    _areaHistogramG[i / 2] = _areaHistogramG[i / 2] / 2;
                    _areaHistogramB[i / 2] += histogram.GetDataChannel(2)[i] + histogram.GetDataChannel(2)[i + 1];
                    _areaHistogramB[i / 2] = _areaHistogramB[i / 2] / 2;
                    _areaHistogram[i / 2] += histogram.GetDataChannel(3)[i] + histogram.GetDataChannel(3)[i + 1];
                    _areaHistogram[i / 2] = _areaHistogram[i / 2] / 2;

                    // This runs inside the bin loop, so one image adds 256 to the counter.
                    _noOfImagesInAreaHistogram++;
                }

                info = $"Bins: {histogram.BinSize} Channels: {histogram.NumChannel}";
                // This is reached only on success; the return paths above leave the image
                // undisposed.
                img.Dispose();
            }
            catch (Exception ex)
            {
                Logger.LogWarning("GetRawHistogram Exception: " + ex.Message);
            }

            return info;
        }

        public string GetSerialNoFromIIQ(ImageData img)
        {
            // The empty string stands for every failure, whether a missing path, a missing file or
            // an exception.
            var serialNo = "";

            try
            {
                Logger.LogDebug("ImageData: try getting camera serial number from IIQ for " + img.NiceName);
                var path = _projectManager.PathAnalyzer.PathToLeftRawFile(img.UniqueID);

                if (string.IsNullOrEmpty(path))
                {
                    Logger.LogWarning("ImageData: failed getting camera serial number from IIQ for " + img.NiceName + ". path is null or empty");
                    return serialNo;
                }

                if (!File.Exists(path))
                {
                    Logger.LogWarning($"ImageData: failed getting camera serial number from IIQ for {img.NiceName}. {path} does not exist");
                    return serialNo;
                }

                var rawImage = new RawImage(path);
                // The RawImage here is never disposed.
                serialNo = rawImage.GetTag(TagId.SerialNumber).StringValue;
            }
            catch (Exception ex)
            {
                Logger.LogError("ImageData: failed getting camera serial number from IIQ for " + img.NiceName + ". " + ex.Message);
            }

            return serialNo;
        }

        public void ClearPreviewHistogram()
        {
            for (int i = 0; i < _previewHistogramR.Length; i++)
            {
                _previewHistogramR[i] = 0;
                _previewHistogramG[i] = 0;
                _previewHistogramB[i] = 0;
            }

            // Resetting the counter makes HasPreviewHistogram false until the next successful
            // image.
            _noOfImagesInPreviewHistogram = 0;
        }

        public void ClearAreaHistogram()
        {
            for (int i = 0; i < _areaHistogram.Length; i++)
            {
                _areaHistogram[i] = 0;
                _areaHistogramR[i] = 0;
                _areaHistogramG[i] = 0;
                _areaHistogramB[i] = 0;
            }

            _noOfImagesInAreaHistogram = 0;
        }

        /// <summary>
        /// Assumes 4 bytes per pixel (stride width * 4) and keeps the first three bytes of each
        /// pixel, dropping the fourth. Which color order that gives depends on the bitmap's format.
        /// It always returns true.
        /// </summary>
        public static bool Load(BitmapImage bitmap, out byte[] data, out int width, out int height)
        {
            width = bitmap.PixelWidth;
            height = bitmap.PixelHeight;

            var count = width * height;
            var countBgr = count * 3;

            data = new byte[countBgr];

            var rawData = new byte[count * 4];

            // rawData must hold height * stride bytes, which is count * 4 here.
            bitmap.CopyPixels(new System.Windows.Int32Rect(0, 0, width, height), rawData, width*4, 0);

            var j = 0;
            for (var i = 0; i < countBgr;)
            {
                data[i++] = rawData[j];     
                data[i++] = rawData[j + 1];
                data[i++] = rawData[j + 2]; 

                j += 4;
            }

            return true;
        }

        /// <summary>
        /// Maps each channel with clamp((v - low) * 256 / (256 - low - high), 0, 255). With low 12
        /// and high 15, the factor is 256/229, about 1.118. So 12 maps to 0, and 240 maps to
        /// 254.88, which the int cast truncates to 254. The result is a new 24-bit bitmap, so alpha
        /// is dropped.
        /// </summary>
        public static Bitmap Dehaze(Bitmap image, int[,] dehazeParameters)
        {
            var result = new Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            var r1 = dehazeParameters[0, 0];
            var r2 = dehazeParameters[0, 1];
            var g1 = dehazeParameters[1, 0];
            var g2 = dehazeParameters[1, 1];
            var b1 = dehazeParameters[2, 0];
            var b2 = dehazeParameters[2, 1];

            var mulR = (double)256 / (256 - r1 - r2);
            var mulG = (double)256 / (256 - g1 - g2);
            var mulB = (double)256 / (256 - b1 - b2);

            // GetPixel and SetPixel go through one pixel at a time, so this is slow on large
            // images. DehazeImage does the same mapping on Emgu data.
            for (var x = 0; x < image.Width; x++)
            {
                for (var y = 0; y < image.Height; y++)
                {
                    var pixel = image.GetPixel(x, y);

                    var r = (double)pixel.R;
                    var g = (double)pixel.G;
                    var b = (double)pixel.B;

                    r = Math.Max(0, Math.Min(255, (r - r1) * mulR));
                    g = Math.Max(0, Math.Min(255, (g - g1) * mulG));
                    b = Math.Max(0, Math.Min(255, (b - b1) * mulB));

                    pixel = Color.FromArgb((int)r, (int)g, (int)b);

                    result.SetPixel(x, y, pixel);
                }
            }

            return result;
        }

        public static Image<Bgr, byte> DehazeImage(Image<Bgr, byte> image, int[,] dehazeParameters)
        {
            // Working in double keeps fractional values until the final conversion back to bytes.
            var result = image.Convert<Bgr, double>();

            var r1 = dehazeParameters[0, 0];
            var r2 = dehazeParameters[0, 1];
            var g1 = dehazeParameters[1, 0];
            var g2 = dehazeParameters[1, 1];
            var b1 = dehazeParameters[2, 0];
            var b2 = dehazeParameters[2, 1];

            var mulR = (double)256 / (256 - r1 - r2);
            var mulG = (double)256 / (256 - g1 - g2);
            var mulB = (double)256 / (256 - b1 - b2);

            for (var x = 0; x < image.Width; x++)
            {
                for (var y = 0; y < image.Height; y++)
                {
                    // Data is indexed [row, column, channel], so y comes first; channel 2 is red,
                    // 0 is blue.
                    var r = (double)image.Data[y, x, 2];
                    var g = (double)image.Data[y, x, 1];
                    var b = (double)image.Data[y, x, 0];

                    r = Math.Max(0, Math.Min(255, (r - r1) * mulR));
                    g = Math.Max(0, Math.Min(255, (g - g1) * mulG));
                    b = Math.Max(0, Math.Min(255, (b - b1) * mulB));
                    
                    result.Data[y, x, 2] = r;
                    result.Data[y, x, 1] = g;
                    result.Data[y, x, 0] = b;
                }
            }
            
            return result.Convert<Bgr, byte>();
        }

        public bool HasAreaHistogram
        {
            get
            {
                // True after any GetRawHistogram call that got a 512-bin histogram.
                return _noOfImagesInAreaHistogram > 0;
            }
        }

        public bool HasPreviewHistogram
        {
            get
            {
                return _noOfImagesInPreviewHistogram > 0;
            }
        }

        public double[] AreaHistogram
        {
            get
            {
                // Returns a fresh averaged copy, so callers cannot change the sums. With a zero
                // counter, double division gives NaN or infinity instead of throwing, so check
                // HasAreaHistogram first.
                var tmpArea = new double[256];

                for (var i = 0; i < tmpArea.Length; i++)
                {
                    tmpArea[i] = _areaHistogram[i] / _noOfImagesInAreaHistogram;
                }

                return tmpArea;
            }
        }

        public double[] AreaHistogramR
        {
            get
            {
                var tmpArea = new double[256];

                for (var i = 0; i < tmpArea.Length; i++)
                {
                    tmpArea[i] = _areaHistogramR[i] / _noOfImagesInAreaHistogram;
                }

                return tmpArea;
            }
        }
            
        public double[] AreaHistogramG
        {
            get
            {
                var tmpArea = new double[256];

                for (var i = 0; i < tmpArea.Length; i++)
                {
                    tmpArea[i] = _areaHistogramG[i] / _noOfImagesInAreaHistogram;
                }

                return tmpArea;
            }
        }

        public double[] AreaHistogramB
        {
            get
            {
                var tmpArea = new double[256];

                for (var i = 0; i < tmpArea.Length; i++)
                {
                    tmpArea[i] = _areaHistogramB[i] / _noOfImagesInAreaHistogram;
                }

                return tmpArea;
            }
        }

        public double[] PreviewHistogramR
        {
            get
            {
                // Averages per image; check HasPreviewHistogram first, since a zero count yields
                // NaN values.
                var preview = new double[256];

                for (var i = 0; i < preview.Length; i++)
                {
                    preview[i] = _previewHistogramR[i] / _noOfImagesInPreviewHistogram;
                }

                return preview;
            }
        }

        public double[] PreviewHistogramG
        {
            get
            {
                var preview = new double[256];

                for (var i = 0; i < preview.Length; i++)
                {
                    preview[i] = _previewHistogramG[i] / _noOfImagesInPreviewHistogram;
                }

                return preview;
            }
        }

        public double[] PreviewHistogramB
        {
            get
            {
                var preview = new double[256];

                for (var i = 0; i < preview.Length; i++)
                {
                    preview[i] = _previewHistogramB[i] / _noOfImagesInPreviewHistogram;
                }

                return preview;
            }
        }
    }
}
