/*
 * Builds one combined per-channel area histogram from every preview, turns it into black and white
 * levels for each channel with AreaHistogram.GetDeHazeParameters, then applies those same levels
 * to each preview in parallel and saves them when SaveImage is set. The Options object copies the
 * event values, so the levels depend on the settings at the moment the job was created.
 */
namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using iXProcess.Project;
    using System.Threading.Tasks;
    using iXProcess.ColorBalancing;
    using iXProcess.EventGroups;

    /// <summary>
    /// Job for calculating the color balance dehazing parameters.
    /// </summary>
    internal class DeHazeJob : AnalysisJob
    {
        /// <summary>
        /// Create an instance.
        /// </summary>
        /// <param name="projectManager">The IX Project Manager.</param>
        /// <param name="previewList">The list of preview images.</param>
        /// <param name="imageList">The list of images.</param>
        /// <param name="options">The dehaze options.</param>
        public DeHazeJob (ProjectManager projectManager, Dictionary<string, Preview> previewList, Dictionary<string, ImageData> imageList, Options options) : base (imageList.Values.ToList())
        {
            // Name appears in the progress texts and in the start, cancel and exception log lines
            // of the base Run.
            this.Name = "De-Haze";
            this._projectManager = projectManager;
            this._options = options;
            this._previewList = previewList;
        }

        /// <summary>
        /// Wheter or not to save the images.
        /// </summary>
        public bool SaveImage {get;set;} = true;

        /// <summary>
        /// The currently calculated area histogram.
        /// </summary>
        private AreaHistogram _areaHistogram = new AreaHistogram ();

        /// <inheritdoc/>
        protected override void OnRun()
        {
            int noOfPreviews = _previewList.Count;
            // The maximum is twice the preview count because each preview is counted once while
            // building the histogram and once while its levels are applied.
            Progress?.SetMax(noOfPreviews * 2);
            Progress?.SetTextAndProgress($"{Name}: Calculating area histogram for {noOfPreviews} images", 0);

            foreach (var preview in _previewList.Values)
            {
                // A cancel here returns before any levels are computed, so no preview is changed
                // and Info stays empty.
                if (this.CancellationToken.IsCancellationRequested)
                { 
                    return;
                }

                // AddToHistogram logs and swallows its own exceptions, so a preview that fails to
                // add simply does not contribute, and the image count used for the thresholds is
                // not raised for it.
                _areaHistogram.AddToHistogram(preview.GetImageAsFloats(), _options.BlackPointNoiseThreshold, _options.WhitePointNoiseThreshold);
                
                Progress?.IncrementProgress();
            }

            // A disabled point passes a threshold of 0, which stops the scan at its first bin, so
            // that level is 0 for every channel. For example, with the white point off the reverse
            // scan stops at bin 255 and gives 255 - 255 = 0. The high entry is a distance below
            // 255, not an absolute level.
            double[,] levels = _areaHistogram.GetDeHazeParameters(
                _options.AdjustBlackPoint ? _options.BlackPointThreshold : 0,
                _options.AdjustWhitePoint ? _options.WhitePointThreshold : 0,
                _options.DehazeRedAmount,
                _options.DehazeGreenAmount,
                _options.DehazeBlueAmount,
                _options.BlackPointIndividualColorBalance,
                _options.WhitePointIndividualColorBalance,
                _options.BackOff);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Dehaze parameters:");
            sb.AppendLine($"R: {levels[0, 0]} {levels[0, 1]}");
            sb.AppendLine($"G: {levels[1, 0]} {levels[1, 1]}");
            sb.AppendLine($"B: {levels[2, 0]} {levels[2, 1]}");
            Info = sb.ToString();
            // Info holds the low value and then the high distance for each channel, after back-off
            // and the per-color and per-channel scaling.
            Progress?.UpdateProgress(0, $"{Name}: De Hazing {noOfPreviews} images");

            // Now apply to all images
            Parallel.ForEach(_previewList.Values, (preview) =>
            {
                // A cancel during this pass skips the previews not yet started, so some previews
                // can hold the new levels while others do not.
                if (!this.CancellationToken.IsCancellationRequested)
                {
                    preview.SetLevels(levels);

                    if (this.SaveImage)
                    {
                        preview.SaveImage(_projectManager.PreviewAnalysisPreviewSetId);
                    }

                    Progress?.IncrementProgress();
                }
            });
        }

        private ProjectManager _projectManager;
        private Dictionary<string, Preview> _previewList;
        private Options _options;

        /// <summary>
        /// Class holding all the available options for this job.
        /// </summary>
        public class Options
        {
            public double DehazeRedAmount;
            public double DehazeGreenAmount;
            public double DehazeBlueAmount;
            public bool AdjustBlackPoint;
            public bool AdjustWhitePoint;
            public double BlackPointThreshold;
            public double WhitePointThreshold;
            public double BlackPointNoiseThreshold;
            public double WhitePointNoiseThreshold;
            public double BlackPointIndividualColorBalance;
            public double WhitePointIndividualColorBalance;
            /// <summary>
            /// Subtracted from every low and high value before the per-color scaling, and clamped
            /// at 0.
            /// </summary>
            public int BackOff;

            /// <summary>
            /// Create an instance of Options.
            /// </summary>
            /// <param name="colorBalancingEvents">The color balancing event group.</param>
            public Options (ColorBalancingEventGroup colorBalancingEvents)
            {
                // The values are copied once, so later changes to the events do not affect a job
                // already built. The amounts and thresholds are passed on raw, and
                // GetDeHazeParameters clamps them to 0..1.
                this.DehazeRedAmount = colorBalancingEvents.DeHazeRedAmountDataEvent.Data;
                this.DehazeGreenAmount = colorBalancingEvents.DeHazeGreenAmountDataEvent.Data;
                this.DehazeBlueAmount = colorBalancingEvents.DeHazeBlueAmountDataEvent.Data;
                this.AdjustBlackPoint = colorBalancingEvents.EnableBlackPointDataEvent.Data;
                this.AdjustWhitePoint = colorBalancingEvents.EnableWhitePointDataEvent.Data;
                this.BlackPointThreshold = colorBalancingEvents.BlackPointThresholdDataEvent.Data;
                this.WhitePointThreshold = colorBalancingEvents.WhitePointThresholdDataEvent.Data;
                this.BlackPointNoiseThreshold = colorBalancingEvents.BlackPointNoiseThresholdDataEvent.Data;
                this.WhitePointNoiseThreshold = colorBalancingEvents.WhitePointNoiseThresholdDataEvent.Data;
                // The individual balance is stored as a percentage, so 25 becomes 0.25. That is
                // the fraction of each channel's distance above the lowest channel value that is
                // kept.
                this.BlackPointIndividualColorBalance = colorBalancingEvents.BlackPointIndividualBalanceDataEvent.Data / 100d;
                this.WhitePointIndividualColorBalance = colorBalancingEvents.WhitePointIndividualBalanceDataEvent.Data / 100d;
                this.BackOff = colorBalancingEvents.BackOffDataEvent.Data;
            }
        }
    }
}
