using DalveRix.DataEvents;

namespace iXProcess.EventGroups
{
    /// <summary>
    /// Data event collection all the color balancing tool uses to functions as desired.
    /// </summary>
    class ColorBalancingEventGroup
    {
        #region Public

        /// <summary>
        /// Event which gets raised every time color balancing jobs have been finished.
        /// </summary>
        public TriggerEvent ColorBalancingDone { get; }
        /// <summary>
        /// Current filter to use for line selection.
        /// </summary>
        public DataEvent<string> LineFilter { get; }
        /// <summary>
        /// Current tag filter, which should be applied.
        /// </summary>
        public DataEvent<string> TagFilter { get; internal set; }
        /// <summary>
        /// Current back off value for color balancing jobs.
        /// </summary>
        public DataEvent<int> BackOffDataEvent { get; }
        /// <summary>
        /// Use AI to help with color balancing
        /// </summary>
        public DataEvent<bool> EnableAiDataEvent { get; }
        /// <summary>
        /// Any polygons in which line/capture points in should be interpreted.
        /// </summary>
        public DataEvent<string> SwitchPolygons { get; set; }
        /// <summary>
        /// Whether the advanced controls of the color balancing tool are visible.
        /// </summary>
        public DataEvent<bool> IsAdvancedExpandedDataEvent { get; }
        /// <summary>
        /// Whether the development controls of the color balancing tool are visible.
        /// </summary>
        public DataEvent<bool> IsDevelopmentExpandedDataEvent { get; }
        /// <summary>
        /// Whether the excluded areas controls of the color balancing tool are visible.
        /// </summary>
        public DataEvent<bool> IsExcludedAreasExpandedDataEvent { get; }
        /// <summary>
        /// Whether the map should be updated continuously regardless of the preview.
        /// </summary>
        public DataEvent<bool> EnableUpdateOnMapDataEvent { get; }
        /// <summary>
        /// Preview scale of color balanced images (ColorBalancing.PreviewScale).
        /// </summary>
        public DataEvent<int> PreviewScaleEvent { get; }
        /// <summary>
        /// Algorithm defining whether first or second exposure should prevail in conjunction with overlap distortion.
        /// </summary>
        public DataEvent<int> OverlapAlgorithmDataEvent { get; set; }
        /// <summary>
        /// Clip prevention amount to set for AE.
        /// </summary>
        public DataEvent<double> ClipPreventionAmountDataEvent { get; }
        /// <summary>
        /// Whether clipped pixels should be calculated and hightlighted for AE.
        /// </summary>
        public DataEvent<bool> HiLightClippedPixelsDataEvent { get; }
        /// <summary>
        /// Whether exposure deviation should be minimized using AE.
        /// </summary>
        public DataEvent<bool> MinimizeExposureDeviationDataEvent { get; }
        /// <summary>
        /// Whether exposure deviation should be analyzed using AE.
        /// </summary>
        public DataEvent<bool> AnalyzeExposureDeviationDataEvent { get; }
        /// <summary>
        /// Whether mid tones correction should be applied.
        /// </summary>
        public DataEvent<bool> EnableMidTonesDataEvent { get; }
        /// <summary>
        /// The lower limit for mid tones correction.
        /// </summary>
        public DataEvent<int> MidToneLowerLimitDataEvent { get; }
        /// <summary>
        /// The upper limit for mid tones correction.
        /// </summary>
        public DataEvent<int> MidToneUpperLimitDataEvent { get; }
        /// <summary>
        /// Whether haze correction should be applied.
        /// </summary>
        public DataEvent<bool> EnableDeHazeDataEvent { get; }
        /// <summary>
        /// Whether sun angle correction should be applied.
        /// </summary>
        public DataEvent<bool> EnableSunAngleDataEvent { get; }
        /// <summary>
        /// Dehaze amount for red channel.
        /// </summary>
        public DataEvent<double> DeHazeRedAmountDataEvent { get; }
        /// <summary>
        /// Dehaze amount for green channel.
        /// </summary>
        public DataEvent<double> DeHazeGreenAmountDataEvent { get; }
        /// <summary>
        /// Dehaze amount for blue channel.
        /// </summary>
        public DataEvent<double> DeHazeBlueAmountDataEvent { get; }
        /// <summary>
        /// Whether black point correction should be applied.
        /// </summary>
        public DataEvent<bool> EnableBlackPointDataEvent { get; }
        /// <summary>
        /// Whether white point correction should be applied.
        /// </summary>
        public DataEvent<bool> EnableWhitePointDataEvent { get; }
        /// <summary>
        /// Threshold for black point correction.
        /// </summary>
        public DataEvent<double> BlackPointThresholdDataEvent { get; }
        /// <summary>
        /// Threshold for white point correction.
        /// </summary>
        public DataEvent<double> WhitePointThresholdDataEvent { get; }
        /// <summary>
        /// Noise threshold for black point correction.
        /// </summary>
        public DataEvent<double> BlackPointNoiseThresholdDataEvent { get; }
        /// <summary>
        /// Noise threshold for white point correction.
        /// </summary>
        public DataEvent<double> WhitePointNoiseThresholdDataEvent { get; }
        /// <summary>
        /// Balance between tags for black point correction.
        /// </summary>
        public DataEvent<double> BlackPointIndividualBalanceDataEvent { get; }
        /// <summary>
        /// Balance between tags for white point correction.
        /// </summary>
        public DataEvent<double> WhitePointIndividualBalanceDataEvent { get; }
        /// <summary>
        /// Maximum amount of raytracing with city model per color balancing run.
        /// </summary>
        public DataEvent<int> MaxMinutesPerSunAngleCalculationDataEvent { get; }
        /// <summary>
        /// Trigger event to reset color balancing tool setting to default values.
        /// </summary>
        public TriggerEvent RestoreToDefaultEvent { get; }

        #endregion

        #region Protected

        /// <summary>
        /// Public class constructor.
        /// </summary>
        public ColorBalancingEventGroup()
        {
            // Every name here is the key of its data event. Changing a name string detaches the
            // event from any value already stored under the old name.
            ColorBalancingDone = new TriggerEvent(nameof(ColorBalancingDone));
            LineFilter = new DataEvent<string>(nameof(LineFilter), "All Lines");
            // The suffix keeps this tag filter's key separate from other tool groups that also
            // have a property called TagFilter.
            TagFilter = new DataEvent<string>(nameof(TagFilter) + "ColorBalancing", "All");
            IsAdvancedExpandedDataEvent = new DataEvent<bool>(nameof(IsAdvancedExpandedDataEvent), false);
            IsDevelopmentExpandedDataEvent = new DataEvent<bool>(nameof(IsDevelopmentExpandedDataEvent), false);
            IsExcludedAreasExpandedDataEvent = new DataEvent<bool>(nameof(IsExcludedAreasExpandedDataEvent), false);
            SwitchPolygons = new DataEvent<string>(nameof(SwitchPolygons), "Both");
            EnableUpdateOnMapDataEvent = new DataEvent<bool>(nameof(EnableUpdateOnMapDataEvent), false);
            EnableMidTonesDataEvent = new DataEvent<bool>(nameof(EnableMidTonesDataEvent), false);
            MidToneLowerLimitDataEvent = new DataEvent<int>(nameof(MidToneLowerLimitDataEvent), 50);
            // The key string differs from the property name. Keep it as it is so existing values
            // still match.
            MidToneUpperLimitDataEvent = new DataEvent<int>("MidToneHigherLimitDataEvent", 150);
            EnableDeHazeDataEvent = new DataEvent<bool>(nameof(EnableDeHazeDataEvent), true);
            EnableSunAngleDataEvent = new DataEvent<bool>(nameof(EnableSunAngleDataEvent), true);
            // The key string deliberately differs from the property name. Renaming the property
            // must not change this key.
            PreviewScaleEvent = new DataEvent<int>("PreviewScaleDataEvent", 8);
            OverlapAlgorithmDataEvent = new DataEvent<int>(nameof(OverlapAlgorithmDataEvent), 0);
            // The default is 0.65, and the two extra arguments pass the range 0.0 to 1.0 given as
            // floats.
            ClipPreventionAmountDataEvent = new DataEvent<double>("ClipPreventionAmount", 0.65, 0.0f, 1.0f);
            HiLightClippedPixelsDataEvent = new DataEvent<bool>(nameof(HiLightClippedPixelsDataEvent), false);
            MinimizeExposureDeviationDataEvent = new DataEvent<bool>(nameof(MinimizeExposureDeviationDataEvent), true);
            // This key also differs from the property name, so it stays fixed when the property is
            // renamed.
            AnalyzeExposureDeviationDataEvent = new DataEvent<bool>("AnalyzeExposureDeviation", false);
            // Float literals are widened to double. A value of 1.0 converts exactly, so each
            // channel starts at 1.0.
            DeHazeRedAmountDataEvent = new DataEvent<double>(nameof(DeHazeRedAmountDataEvent), 1.0f);
            DeHazeGreenAmountDataEvent = new DataEvent<double>(nameof(DeHazeGreenAmountDataEvent), 1.0f);
            DeHazeBlueAmountDataEvent = new DataEvent<double>(nameof(DeHazeBlueAmountDataEvent), 1.0f);
            EnableBlackPointDataEvent = new DataEvent<bool>(nameof(EnableBlackPointDataEvent), true);
            EnableWhitePointDataEvent = new DataEvent<bool>(nameof(EnableWhitePointDataEvent), true);
            BlackPointThresholdDataEvent = new DataEvent<double>(nameof(BlackPointThresholdDataEvent), 0.25);
            WhitePointThresholdDataEvent = new DataEvent<double>(nameof(WhitePointThresholdDataEvent), 0.5);
            // The noise thresholds default to 25 and 50, on a different scale from the point
            // thresholds of 0.25 and 0.5 set above.
            BlackPointNoiseThresholdDataEvent = new DataEvent<double>(nameof(BlackPointNoiseThresholdDataEvent), 25);
            WhitePointNoiseThresholdDataEvent = new DataEvent<double>(nameof(WhitePointNoiseThresholdDataEvent), 50);
            BlackPointIndividualBalanceDataEvent = new DataEvent<double>(nameof(BlackPointIndividualBalanceDataEvent), 41);
            WhitePointIndividualBalanceDataEvent = new DataEvent<double>(nameof(WhitePointIndividualBalanceDataEvent), 0);
            // The key says seconds while the property says minutes. Only the value 20 is stored,
            // so nothing converts between the two.
            MaxMinutesPerSunAngleCalculationDataEvent = new DataEvent<int>("MaxSecondsPerSunAngleCalculationDataEvent", 20);
            BackOffDataEvent = new DataEvent<int>(nameof(BackOffDataEvent), 4);
            EnableAiDataEvent = new DataEvent<bool>(nameof(EnableAiDataEvent),true);
            RestoreToDefaultEvent = new TriggerEvent(nameof(RestoreToDefaultEvent));
        }

        #endregion
    }
}
