/*
 * Derives a per-image exposure gain from camera settings, optional image exposure deviation and a
 * sun-angle trend, and builds a text summary of the ISO, shutter and aperture values found. A
 * first pass fills the exposure dictionary from each image's metadata and its preview's deviation.
 * A second pass sets a base gain relative to the lowest ISO, longest shutter and lowest aperture
 * value. Gains are then optionally leveled by the average deviation, and finally a quadratic
 * fitted against SunAngleData is divided out. Results stay in ExposureDatalist, which is refilled
 * on each run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using iXProcess.ColorBalancing;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using DalveRix.Logging;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    class ExposureValueAnalysisJob : AnalysisJob
    {
        private readonly Dictionary<string, Preview> _previewList;
        private readonly Options _options;
        /// <summary>
        /// Keyed by ImageData.UniqueID and cleared at the start of each run; Add throws if two
        /// images share an id.
        /// </summary>
        private readonly Dictionary<string, ExposureData> _exposureDatalist = new();
        private string _info = "";

        public ExposureValueAnalysisJob(List<ImageData> imageList, Dictionary<string, Preview> previewList, Options options)
            : base(imageList)
        {
            _previewList = previewList;
            _options = options;
            Name = "Exposure Analysis";
        }

        protected override void OnRun()
        {
            try
            {
                CancellationToken.ThrowIfCancellationRequested();
                int imageCount = _imageList.Count;
                Progress?.SetMax(imageCount);
                Progress?.SetTextAndProgress($"{Name}: Checking {imageCount} images", 0);

                var info = new StringBuilder();
                _exposureDatalist.Clear();
                var isoList = new List<int>();
                var shutterSpeedList = new List<double>();
                var apertureList = new List<double>();
                var exposureDeviationList = new List<float>();
                foreach (var imageData in _imageList)
                {
                    Progress?.IncrementProgress();
                    int iso = imageData.ISO;
                    double shutterSpeed = imageData.ShutterSpeed;
                    double aperture = imageData.Aperture;
                    float exposureDeviation = 0;
                    // Images without a preview keep a deviation of 0, and that 0 still enters the
                    // average below.
                    if (_previewList.TryGetValue(imageData.UniqueID, out Preview preview))
                    {
                        exposureDeviation = preview.ExposureDeviation;
                    }

                    isoList.Add(imageData.ISO);
                    shutterSpeedList.Add(shutterSpeed);
                    apertureList.Add(aperture);
                    exposureDeviationList.Add(exposureDeviation);
                    _exposureDatalist.Add(imageData.UniqueID, new ExposureData(iso, aperture, shutterSpeed, exposureDeviation));
                }

                // Min and Max throw on an empty image list; the handler below logs that as a
                // warning and rethrows it.
                info.AppendLine($"ISO is in range {isoList.Min()}-{isoList.Max()}");
                foreach (var iso in isoList.Distinct().OrderBy(v => v))
                {
                    int count = isoList.Count(v => v == iso);
                    info.AppendLine($"  ISO={iso} ({count})");
                }

                foreach (var shutterSpeed in shutterSpeedList.Distinct().OrderBy(v => v))
                {
                    // Distinct groups exact values, but each count includes every value within
                    // 0.0001 (0.001 for aperture), so near-equal values can be counted under more
                    // than one line.
                    int count = shutterSpeedList.Count(v => Math.Abs(v - shutterSpeed) < 0.0001);
                    info.AppendLine($"  Shutter={shutterSpeed:F4} ({count})");
                }

                foreach (var aperture in apertureList.Distinct().OrderBy(v => v))
                {
                    int count = apertureList.Count(v => Math.Abs(v - aperture) < 0.001);
                    info.AppendLine($"  Aperture={aperture:F1} ({count})");
                }

                double minISO = isoList.Min();
                var minAperture = apertureList.Min();
                var maxShutter = shutterSpeedList.Max();
                var evList = new List<double>();

                foreach (var imageData in _imageList)
                {

                    ExposureData ed = _exposureDatalist[imageData.UniqueID];
                    // Trace: ISO 200 against a minimum of 100, with the same shutter and aperture,
                    // gives 0.5·1·1 = 0.5. Halving its log2 gives 2^(−0.5) ≈ 0.707, which is the
                    // square root of the product.
                    var iso_gain = minISO / ed.Iso;
                    var shutter_gain = maxShutter / ed.Tv;
                    // The factor is 1 at the minimum aperture value. Each unit above it adds
                    // 5.2/minAperture; for example, 8 with a minimum of 4 gives (4·5.2+4)/4 = 6.2.
                    var aperture_factor = ((ed.Av - minAperture) * 5.2 + minAperture) / minAperture;
                    var gain = iso_gain * aperture_factor * shutter_gain;

                    var l2 = Math.Log2(gain);
                    gain = Math.Pow(2, l2 / 2);

                    evList.Add(gain);
                    _exposureDatalist[imageData.UniqueID].Gain = gain;
                }

                if (_options.AnalyzeExposureDeviation)
                {
                    var avgExposureDeviation = exposureDeviationList.Average();
                    var avgEV = evList.Average();

                    // Exposure deviation takes flat areas into consideration
                    // Value may depends on image mountain to mountain, when flying over a field, mountain, lac, etc.
                    // avgExposureDeviation 0 = no deviation
                    // avgExposureDeviation 2 => Adjacent images are 2^2 (4times) darker

                    // Method works, when most images are correctly exposured (80-90%)
                    var levelingDeviationValue = avgExposureDeviation / 2;

                    // Scales every gain so their mean becomes 2^(−avgDeviation/2); for example, an
                    // average deviation of 2 and an average gain of 0.8 give uu = 0.5/0.8 = 0.625.
                    var uu = Math.Pow(2, -levelingDeviationValue) / avgEV;

                    foreach (var ev in _exposureDatalist.Values)
                    {
                        ev.Gain *= uu;
                    }
                }

                {
                    // Fit the curve to the ev, so the gain is normalized
                    var data = new double[_imageList.Count];
                    var values = new double[_imageList.Count];
                    int i = 0;
                    // Both loops walk images in the same EventId order. Each value combines the
                    // image's Ev with twice the log2 of its current gain, and data holds the
                    // matching sun angles.
                    foreach (var imageData in _imageList.OrderBy(img => img.LoggedImage.EventId))
                    {
                        ExposureData ed = _exposureDatalist[imageData.UniqueID];
                        double nit = ed.Ev + Math.Log2(ed.Gain) * 2;
                        data[i] = imageData.SunAngleData;
                        values[i] = nit;
                        i++;
                    }

                    // MathNet returns the quadratic's least-squares coefficients lowest order
                    // first, which the summary line and the evaluation below rely on.
                    var coefficients = Fit.Polynomial(data, values, 2, DirectRegressionMethod.QR);
                    info.AppendLine("----------------------");
                    info.AppendLine("Sun Angle equation:");
                    info.AppendLine($"{coefficients[0]:F4} + {coefficients[1]:F4} x A + {coefficients[2]:F4} x A*A");
                    info.AppendLine("----------------------");
                    foreach (var imageData in _imageList.OrderBy(img => img.LoggedImage.EventId))
                    {
                        ExposureData ed = _exposureDatalist[imageData.UniqueID];
                        var newNit = coefficients[0] + coefficients[1] * imageData.SunAngleData + coefficients[2] * (imageData.SunAngleData * imageData.SunAngleData);
                        // Each gain is multiplied by 2^(−fitted/2), so the level predicted from
                        // the sun angle is divided out; an image whose fitted value is 2 has its
                        // gain halved.
                        var g = Math.Pow(2, -(newNit / 2));
                        ed.Gain *= g;
                    }
                }

                _info = info.ToString();

                Progress?.SetTextAndProgress($"{Name}: Checking {imageCount} images done", imageCount);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged at information level and other exceptions as warnings;
                // both are rethrown so the job runner still sees them.
                Logger.LogInformation($"{Name} job was cancelled");
                throw;
            }
            catch (Exception e)
            {
                Logger.LogWarning($"{Name} job exception: {e.Message}");
                throw;
            }
        }

        public class Options
        {
            public bool AnalyzeExposureDeviation { get; }

            public Options(ColorBalancingEventGroup colorBalancingEvents)
            {
                // The flag is read once at construction, so later changes to the event do not
                // affect a job already built.
                AnalyzeExposureDeviation = colorBalancingEvents.AnalyzeExposureDeviationDataEvent.Data;
            }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy; a later run clears and refills it.
        /// </summary>
        public Dictionary<string, ExposureData> ExposureDatalist => _exposureDatalist;
    }
}
