/*
 * Builds a gain map from a set of raw image files. CreateAverage renders each file through
 * CreatePreview into a small grayscale float image, sums those images and divides by the number
 * that succeeded, sending running averages to the UI thread through OnUpdatedGainMap.
 * GetAverageAsFloat can then reshape that average with Gaussian smoothing, a radially symmetric
 * falloff model or a separable row-and-column model, all tuned by the shared static KernelSize and
 * Method settings. SaveGainMap writes the average as a PNG, replaces each pixel with a correction
 * gain in place, and passes the result to GainMapWriter. Cancel and IsRunning coordinate stopping
 * a run in progress.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using iXProcess.ImageAdjustment;
using P1.ImageSdk;
using P1WindowsFoundation.UiProgressBar;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using DalveRix.Logging;
using Rotation = System.Windows.Media.Imaging.Rotation;
using ImageConverter = iXProcess.ImageAdjustment.ImageConverter;

namespace iXProcess.GainMap
{
    internal class GainMapManager
    {
        /// <summary>
        /// Set by Cancel and read by the CreateAverage loop after each image; CreateAverage resets
        /// it to false when a run starts.
        /// </summary>
        private bool _cancel;

        public GainMapManager() { }

        /// <summary>
        /// Only has an effect while CreateAverage is running, so a call made before a run starts is
        /// not carried into that run.
        /// </summary>
        public void Cancel()
        {
            if (IsRunning)
            {
                _cancel = true;
            }
        }

        /// <summary>
        /// Returns the per-pixel mean of all previews that could be created, or null if none
        /// succeeded. An exception is logged, and the average of the images summed so far is still
        /// returned.
        /// </summary>
        public async Task<Emgu.CV.Image<Gray, float>?> CreateAverage(IProgressBarJobGroup progressGroup, ConvertConfig config, List<string> imageFileList, string cameraName)
        {
            int imageCount = 0;
            Emgu.CV.Image<Gray, float>? imageSum = null;

            IProgressBar progress = progressGroup.AddJob("Generating Previews");
            try
            {
                _cancel = false;
                IsRunning = true;

                // The progress maximum is one more than the file count, so with 3 files the labels
                // read 1/4, 2/4 and 3/4.
                int noOfImages = imageFileList.Count + 1;
                int i = 1;
                await progress.SetMax(noOfImages);

                foreach (var imageFile in imageFileList)
                {
                    await progress.UpdateProgress(1, $"{cameraName} {i++}/{noOfImages}");
                    var tempGrayImage = CreatePreview(config, imageFile);
                    // A failed preview is skipped and not counted, so it does not lower the
                    // average.
                    if (tempGrayImage == null)
                    {
                        // A cancel that arrives while a preview fails also stops the loop here.
                        if (_cancel)
                        {
                            break;
                        }
                        continue;
                    }
                    imageCount++;

                    // The first successful preview sets the reference size that every later
                    // preview is resized to.
                    if (imageSum == null)
                    {
                        imageSum = tempGrayImage.Clone();
                    }
                    else
                    {
                        if (imageSum.Size != tempGrayImage.Size)
                        {
                            Logger.LogWarning("Images have different sizes :-(");
                            tempGrayImage = tempGrayImage.Resize(imageSum.Width, imageSum.Height, Inter.Linear);
                        }

                        // The sum is kept as float, so adding many 0–255 previews does not
                        // saturate.
                        imageSum = (imageSum + tempGrayImage).Clone();
                        // Only sums of two or more images are shown. UpdateUI divides by the count
                        // so far, e.g. a sum of 300 after 3 images is shown as 100.
                        UpdateUI(NormalizeImage(imageSum, imageCount));
                    }

                    // This check comes after the current image has been added, so the returned
                    // average includes every image processed before the cancel.
                    if (_cancel)
                    {
                        IsRunning = false;
                        break;
                    }
                }
                progress.Close();
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Unable to create averages. Exception:" + ex.Message);
            }

            progress.Close();
            IsRunning = false;
            return NormalizeImage(imageSum, imageCount);
        }

        /// <summary>
        /// Returns null if the image cannot be opened or converted, or if any step throws. The
        /// shared config is changed by this call, so its scale, format, crop and orientation stay
        /// set for later users of the same object.
        /// </summary>
        public Emgu.CV.Image<Gray, float>? CreatePreview(ConvertConfig config, string imageFile)
        {
            try
            {

                var image = ImageConverter.Create(imageFile, Rotation.Rotate0);
                if (image == null)
                {
                    Logger.LogWarning("GainMapManager: Unable to create preview " + imageFile);
                    return null;
                }

                double maxDim = 640;

                var rawImage = new RawImage(imageFile);
                var imgHeight = rawImage.Height;
                var imgWidth = rawImage.Width;
                // The longer side is scaled to 640 pixels, e.g. a 6000×4000 frame gives a scale of
                // about 0.107 and a preview of roughly 640×427.
                var scale = maxDim / Math.Max(imgHeight, imgWidth);

                config.SetOutputScale(scale);
                config.SetOutputFormat(BitmapFormat.Gray_8);
                // The crop covers the full sensor frame, so every preview shows the same region
                // whatever crop the config held before.
                config.SetCrop(0, 0, imgWidth, imgHeight);
                config.SetOrientation(OrientationMode.None);

                var convertTask = image.ConvertAsync(config, ImageEngine.ConversionPriority.UserInteraction);
                // The conversion is waited on here, so CreatePreview blocks its caller until the
                // preview is ready.
                convertTask.Wait();

                var convertedImage = convertTask.Result;
                if (convertedImage != null)
                {
                    var grayImage = ConvertBitmapSourceToGrayFloat(convertedImage.Image);

                    image.Dispose();
                    return grayImage;
                }

                Logger.LogWarning("Unable to create thumbnail for " + imageFile);
            }
            catch (Exception exception)
            {
                Logger.LogWarning("Exception: " + exception.Message);
            }

            return null;
        }

        /// <summary>
        /// Raised on the UI thread with each intermediate average built by CreateAverage.
        /// </summary>
        public event Action<Emgu.CV.Image<Gray, float>>? OnUpdatedGainMap;

        /// <summary>
        /// Gaussian kernel size used for SmoothOption.Smooth. It is static, so it is shared by all
        /// instances.
        /// </summary>
        public static int KernelSize { get; set; } = 131;

        /// <summary>
        /// Kernel used to pre-smooth the input of the adaptive model. A value of 0 skips that step.
        /// </summary>
        public static int KernelSize1 { get; set; } = 131;

        /// <summary>
        /// Kernel used to smooth the output of the adaptive model. A value of 0 skips that step.
        /// </summary>
        public static int KernelSize2 { get; set; } = 131;

        /// <summary>
        /// Selects the adaptive model. A value of 2 multiplies normalized row and column profiles,
        /// and any other value averages the raw profiles.
        /// </summary>
        public static int Method { get; set; } = 2;

        public enum SmoothOption
        {
            None,
            Smooth,
            Radial,
            Adaptive
        }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Returns null for a missing sum or a zero count, so a run with no usable image yields
        /// null rather than dividing by zero.
        /// </summary>
        private static Emgu.CV.Image<Gray, float>? NormalizeImage(Emgu.CV.Image<Gray, float>? grayImageSum, int imageCount)
        {
            if (grayImageSum == null)
            {
                return null;
            }

            if (imageCount == 0)
            {
                return null;
            }

            double multiplier = 1.0f;
            multiplier /= imageCount;
            return grayImageSum.Clone()?.Mul(multiplier);
        }

        private void UpdateUI(Emgu.CV.Image<Gray, float>? grayImage)
        {
            // The invocation is queued, not run at once, so the handler receives the image after
            // this method has returned.
            Execute.BeginOnUIThread(() =>
            {
                OnUpdatedGainMap?.Invoke(grayImage);
            });
        }

        public static Emgu.CV.Image<Gray, float>? GetAverageAsFloat(Emgu.CV.Image<Gray, float>? average, SmoothOption smoothOption)
        {
            if (average == null)
            {
                return null;
            }

            switch (smoothOption)
            {
                case SmoothOption.None:
                    // No copy is made: the caller gets the same instance it passed in.
                    return average;
                case SmoothOption.Smooth:
                    return GenerateSmoothAverage(average);
                case SmoothOption.Radial:
                    return EnforceRadialSymmetry(average);
                case SmoothOption.Adaptive:
                    return GenerateAdaptiveAverage(average);
            }

            return average;
        }

        public static Emgu.CV.Image<Gray, float>? GenerateSmoothAverage(Emgu.CV.Image<Gray, float> grayImage)
        {
            return grayImage.SmoothGaussian(KernelSize);
        }

        /// <summary>
        /// Models the falloff as a function of distance only. The center is the brightest pixel of
        /// the unblurred input. Each pixel of a 9×9 blurred copy goes into the bin of its rounded
        /// distance, bins are averaged, and each output pixel takes the mean of its bin.
        /// </summary>
        public static Emgu.CV.Image<Gray, float> EnforceRadialSymmetry(Emgu.CV.Image<Gray, float> inputImage)
        {
            int width = inputImage.Width;
            int height = inputImage.Height;

            // Get max pixel value and location
            double minVal = 0, maxVal = 0;
            System.Drawing.Point minLoc = System.Drawing.Point.Empty, maxLoc = System.Drawing.Point.Empty;
            CvInvoke.MinMaxLoc(inputImage, ref minVal, ref maxVal, ref minLoc, ref maxLoc);

            int cx = maxLoc.X;
            int cy = maxLoc.Y;

            // Create blurred version
            var blurred = inputImage.CopyBlank();
            CvInvoke.GaussianBlur(inputImage, blurred, new System.Drawing.Size(9, 9), 3, 0, BorderType.Reflect101);

            var blurredData = blurred.Data;

            // Precompute maximum radius for binning
            int maxRadius = (int)Math.Ceiling(Math.Sqrt(width * width + height * height));
            // maxRadius is the full image diagonal, which no distance from an in-image center can
            // exceed, so every pixel lands inside these arrays.
            double[] radialSum = new double[maxRadius + 1];
            int[] radialCount = new int[maxRadius + 1];

            // Bin pixel values by radius
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int r = (int)Math.Round(Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy)));
                    if (r <= maxRadius)
                    {
                        radialSum[r] += blurredData[y, x, 0];
                        radialCount[r]++;
                    }
                }
            }

            // Compute mean per radius
            double[] radialMean = new double[maxRadius + 1];
            for (int r = 0; r <= maxRadius; r++)
            {
                radialMean[r] = radialCount[r] > 0 ? radialSum[r] / radialCount[r] : 0;
            }

            // Enforce non-increasing profile
            for (int r = 1; r <= maxRadius; r++)
            {
                // This forces the profile to fall outward, e.g. bin means 10, 9, 9.5, 8 become 10,
                // 9, 9, 8.
                if (radialMean[r] > radialMean[r - 1])
                {
                    radialMean[r] = radialMean[r - 1]; // clamp to no larger than previous
                }
            }

            // Generate output image
            var outputImage = blurred.CopyBlank();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int r = (int)Math.Round(Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy)));
                    if (r <= maxRadius)
                    {
                        outputImage.Data[y, x, 0] = (float)radialMean[r];
                    }
                }
            }

            return outputImage;
        }


        /// <summary>
        /// Models the image as a product or average of a horizontal and a vertical profile, so the
        /// result varies separately along x and y.
        /// </summary>
        public static Emgu.CV.Image<Gray, float>? GenerateAdaptiveAverage(Emgu.CV.Image<Gray, float> grayImage)
        {
            Emgu.CV.Image<Gray, float>? image;

            if (KernelSize1 == 0)
            {
                image = grayImage;
            }
            else
            {
                image = grayImage.SmoothGaussian(KernelSize1);
            }

            Mat rowSums = new Mat();
            Mat colSums = new Mat();

            // SingleRow gives one average per column, so floatRowSums is indexed by x, with length
            // equal to the width.
            CvInvoke.Reduce(image, rowSums, ReduceDimension.SingleRow, ReduceType.ReduceAvg, DepthType.Default);
            // SingleCol gives one average per row, so floatColSums is indexed by y, with length
            // equal to the height.
            CvInvoke.Reduce(image, colSums, ReduceDimension.SingleCol, ReduceType.ReduceAvg, DepthType.Default);

            double minRowSum = 0.0, maxRowSum = 0.0, minColSum = 0.0, maxColSum = 0.0;
            System.Drawing.Point minRowPoint = System.Drawing.Point.Empty, maxRowPoint = System.Drawing.Point.Empty;
            System.Drawing.Point minColPoint = System.Drawing.Point.Empty, maxColPoint = System.Drawing.Point.Empty;

            CvInvoke.MinMaxLoc(rowSums, ref minRowSum, ref maxRowSum, ref minRowPoint, ref maxRowPoint);
            CvInvoke.MinMaxLoc(colSums, ref minColSum, ref maxColSum, ref minColPoint, ref maxColPoint);

            // Convert to float arrays for further processing
            var matRowSums = new Matrix<float>(rowSums.Rows, rowSums.Cols);
            rowSums.CopyTo(matRowSums);
            // Cast flattens the single-row or single-column matrix into a plain array in storage
            // order.
            var floatRowSums = matRowSums.Data.Cast<float>().ToArray();

            var matColSums = new Matrix<float>(colSums.Rows, colSums.Cols);
            colSums.CopyTo(matColSums);
            var floatColSums = matColSums.Data.Cast<float>().ToArray();

            // Optionally normalize row and column sums
            if (Method == 2)
            {
                // After this division each profile peaks at 1.0.
                for (int i = 0; i < floatRowSums.Length; i++)
                {
                    floatRowSums[i] /= (float)maxRowSum;
                }

                for (int j = 0; j < floatColSums.Length; j++)
                {
                    floatColSums[j] /= (float)maxColSum;
                }
            }

            // Get max pixel value
            double minVal = 0.0, maxVal = 0.0;
            System.Drawing.Point minValPoint = System.Drawing.Point.Empty, maxValPoint = System.Drawing.Point.Empty;
            // The peak is taken from the unsmoothed input, so in Method 2 the model's brightest
            // point matches the original maximum.
            CvInvoke.MinMaxLoc(grayImage, ref minVal, ref maxVal, ref minValPoint, ref maxValPoint);
            var maxValue = (float)maxVal;

            // Create a weighted average of row and column sum grids
            var averageImage = grayImage.CopyBlank();
            for (int y = 0; y < floatColSums.Length; y++)
            {
                for (int x = 0; x < floatRowSums.Length; x++)
                {
                    if (Method == 2)
                    {
                        // For example, a row profile of 0.9, a column profile of 0.8 and a peak of
                        // 200 give 144.
                        averageImage.Data[y, x, 0] = floatRowSums[x] * floatColSums[y] * maxValue;
                    }
                    else
                    {
                        // The raw averages are used here, e.g. 120 and 100 give 110.
                        averageImage.Data[y, x, 0] = (floatRowSums[x] + floatColSums[y]) / 2;
                    }
                }
            }

            Emgu.CV.Image<Gray, float>? retVal;
            if (KernelSize2 == 0)
            {
                retVal = averageImage;
            }
            else
            {
                retVal = averageImage.SmoothGaussian(KernelSize2);
            }
            return retVal;
        }

        private Emgu.CV.Image<Gray, float> ConvertBitmapSourceToGrayFloat(System.Windows.Media.Imaging.BitmapSource bitmapSource)
        {
            // Any pixel format is first converted to one byte per pixel, so each value ends up
            // between 0 and 255.
            var bitmap = new System.Windows.Media.Imaging.FormatConvertedBitmap(bitmapSource, System.Windows.Media.PixelFormats.Gray8, null, 0);
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;
            // This stride is valid because Gray8 rows are tightly packed in the buffer. The copy
            // below goes row by row, since Emgu rows may be padded.
            int stride = width * 1; // Gray8 = 1 byte per pixel

            byte[] pixels = new byte[height * stride];
            bitmap.CopyPixels(pixels, stride, 0);

            // Create an Emgu Image<Gray, byte>
            var byteImage = new Emgu.CV.Image<Gray, byte>(width, height);
            // Step is the byte length of a row in the Emgu buffer, which may be larger than the
            // width.
            int dstStep = byteImage.Mat.Step;
            for (int y = 0; y < height; y++)
            {
                System.Runtime.InteropServices.Marshal.Copy(pixels, y * stride, byteImage.Mat.DataPointer + y * dstStep, stride);
            }

            // Convert to Image<Gray, float>
            return byteImage.Convert<Gray, float>();
        }

        /// <summary>
        /// The gainMap passed in is overwritten with gains, so afterwards the caller's image no
        /// longer holds the average. Failures are logged and not rethrown.
        /// </summary>
        public void SaveGainMap(Emgu.CV.Image<Gray, float> gainMap, string pngPath, string mapPath)
        {
            try
            {
                // The PNG is written before the pixels are turned into gains, so it shows the
                // averaged brightness.
                var gainMapPng = gainMap.Convert<Gray,byte>();

                gainMapPng.Save(pngPath);

                double minVal = 0, maxVal = 0;
                Point minLoc = Point.Empty, maxLoc = Point.Empty;
                CvInvoke.MinMaxLoc(gainMap, ref minVal, ref maxVal, ref minLoc, ref maxLoc);

                double mean = CvInvoke.Mean(gainMap).V0; // 1st channel
                // The target level sits a quarter of the way from the mean toward the maximum,
                // e.g. a mean of 100 and a maximum of 200 give 125.
                double newMax = (3 * mean + maxVal) / 4;

                for (int row = 0; row < gainMap.Rows; row++)
                {
                    for (int col = 0; col < gainMap.Cols; col++)
                    {
                        var value = gainMap.Data[row, col, 0];
                        // Each gain is the target divided by the pixel, so darker pixels get
                        // larger gains, e.g. with a target of 125, pixel 100 gives 1.25 and pixel
                        // 200 gives 0.625.
                        float newValue = (float)(newMax / value) * 1;
                        gainMap.Data[row, col, 0] = newValue;
                    }
                }


                int noOfChannels = 1;
                int layout = 0;  // 0 => interleave
                int grid = 0;    // 0 => center-aligned

                // This writes one channel, with values in row-major order read straight from the
                // gain-converted image.
                GainMapWriter.WriteGainMap(
                    path: mapPath,
                    width: gainMap.Width, height: gainMap.Height,
                    noOfChannels: noOfChannels,
                    layout: layout, grid: grid,
                    getValue: (row, col, ch) =>
                    {
                        return gainMap.Data[row, col, ch];
                    }
                );
            }
            catch (Exception e)
            {
                Logger.LogWarning("Unable to save GainMap. Exception: " + e.Message);
            }
        }

    }
}
