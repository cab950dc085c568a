namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    using System.Collections.Generic;
    using iXProcess.Project;
    using iXProcess.EventGroups;
    using iXProcess.ColorBalancing;
    using DalveRix.Logging;
    using System.Threading.Tasks;
    using System.Linq;

    /// <summary>
    /// Job for determining the clipping in a <see cref="Preview"/>
    /// </summary>
    internal class ClippingJob : AnalysisJob
    {
        /// <summary>
        /// Create an instance of a Clipping Job.
        /// </summary>
        /// <param name="projectManager">The IX Project Manager.</param>
        /// <param name="previewList">The list of preview images.</param>
        /// <param name="imageList">The list of images.</param>
        /// <param name="options">The Clipping job options.</param>
        public ClippingJob (ProjectManager projectManager, Dictionary<string, Preview> previewList, Dictionary<string, ImageData> imageList, Options options) : base (imageList.Values.ToList())
        {
            this.Name = "Clipping";
            this._projectManager = projectManager;
            this._previewList = previewList;
            this._options = options;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the image should be saved.
        /// </summary>
        public bool SaveImage {get;set;} = true;

        /// <inheritdoc/>
        protected override void OnRun()
        {
            int noOfPreviews = _previewList.Count;
            Progress?.SetMax(noOfPreviews);
            Progress?.SetTextAndProgress($"{Name}: Analyze {noOfPreviews} images", 0);

            double maxClip = 0;
            double expDeviation = 0;

            // Find the global maximum brightness level that can be achieved without clipping
            foreach (var preview in _previewList.Values)
            {
                // Clipping is calculated once per preview and the maximum kept across all of them.
                preview.CalculateClipping();
                maxClip = System.Math.Max(maxClip, preview.ClippedMaxValue);
                expDeviation = expDeviation + preview.ExposureDeviation;
            }

            // An empty preview list divides by zero; as a double this gives NaN, not an exception.
            expDeviation = expDeviation / _previewList.Count;

            // A maximum of 0 would make the gain infinite, so the job stops with a warning and
            // applies no gain.
            if (maxClip == 0)
            {
                Progress?.SetTextAndProgress($"{Name}: Apply gain reduction {noOfPreviews} images", 0);
                this.WarningMessage = @"All pixels are 0";
                return;
            }

            this.Info = $"Clip value is {maxClip:F0}\nExp deviation={expDeviation:F2}";

            // Calculate the gain factor we need to apply to avoid clipping on every image
            double targetMaxValue = (float)255;
            // With maxClip 300 the gain is 255/300 = 0.85, which makes the brightest preview end
            // at 255.
            double gainClipping = targetMaxValue / maxClip;

            //If the clip occurs in extremely small or bright areas a little clipping wouldn't be noticeable.  
            //The clip prevention helps minimize the expense of darkening or increasing the contrast of an image to very small areas.

            // the decrease in gain required to match the exposure deviation
            double gainDeviation = 1;
            if (_options.MinimizeExposureDeviation)
            {
                // Each stop of deviation halves the gain: a deviation of 1 gives 0.5 and -1 gives
                // 2.
                gainDeviation = System.Math.Pow(2, -expDeviation);
            }

            // This blends the two gains: an amount of 1 uses the clipping gain only, 0 uses the
            // deviation gain only, and 0.5 gives the midpoint.
            double gain = gainDeviation + (gainClipping - gainDeviation) * this.ClipPreventionAmount;

            Logger.LogDebug($"ExpDeviationGain={gainDeviation:F2} ClipGain={gain:F2}");

            Progress?.SetTextAndProgress($"{Name}: Apply gain reduction {noOfPreviews} images", 0);

            // Now apply gain to all images            
            Parallel.ForEach(_previewList.Values, (preview) =>
            {
                // Once cancelled, the remaining previews are skipped without changes or saves, but
                // the job does not throw.
                if (! CancellationToken.IsCancellationRequested)
                {
                    preview.Gain(gain);

                    if (this.SaveImage)
                    { 
                        preview.SaveImage(_projectManager.PreviewAnalysisPreviewSetId); 
                    }

                    Progress?.IncrementProgress();
                }
            });
        }

        /// <summary>
        /// Get or set the amount of clipping prevention.
        /// </summary>
        public double ClipPreventionAmount {get;set;} = 1d;

        private ProjectManager _projectManager;
        private Dictionary<string, Preview> _previewList;
        private Options _options;
        
        //=======================================================================================
        // Options for ClippingUiInfo.
        //=======================================================================================

        /// <summary>
        /// Options for the Clipping job.
        /// </summary>
        public class Options
        {
            /// <summary>
            /// Create an instance.
            /// </summary>
            /// <param name="colorBalancingEvents">The color balancing event group.</param>
            public Options(ColorBalancingEventGroup colorBalancingEvents)
            {
                // The value is read once here; later changes to the setting do not reach an
                // existing Options.
                this.MinimizeExposureDeviation = colorBalancingEvents.MinimizeExposureDeviationDataEvent.Data;
            }

            /// <summary>
            /// Whether or not to minimize exposure deviation.
            /// </summary>
            public bool MinimizeExposureDeviation {get;set;}
        }
    }
}
