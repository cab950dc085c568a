using DalveRix.DataEvents;
using System.Collections.Generic;
using System.Linq;

namespace iXProcess.EventGroups
{
    /// <summary>
    /// Class containing data events for the ImageAdjustmentsList tool
    /// </summary>
    class ImageAdjustmentsListEventGroup
    {
        #region Public 

        /// <summary>
        /// Data event indicating whether the list window should follow selected camera or all cameras.
        /// </summary>
        public DataEvent<bool> FollowCameraSelector { get; set; }

        /// <summary>
        /// Data event for filter for minimum sun angle range.
        /// </summary>
        public DataEvent<double> MinSunAngleFilter { get; set; }

        /// <summary>
        /// Data event indicating whether the list window should use the minimmum sun angle.
        /// </summary>
        public DataEvent<bool> UseMinSunAngle { get; set; }

        /// <summary>
        /// Data event for filter of maximum sun angle range.
        /// </summary>
        public DataEvent<double> MaxSunAngleFilter { get; set; }

        /// <summary>
        /// Data event indicating whether the list window should use the maximum sun angle.
        /// </summary>
        public DataEvent<bool> UseMaxSunAngle { get; set; }

        /// <summary>
        /// Data event for filter for minimum time range in minutes.
        /// </summary>
        public DataEvent<string> MinTimeFilter { get; set; }
        /// <summary>
        /// Data event for filter of maximum time range in minutes.
        /// </summary>
        public DataEvent<string> MaxTimeFilter { get; set; }

        /// <summary>
        /// Data event indicating whether the start date for the list window should be equal to the other images in the list.
        /// </summary>
        public DataEvent<bool> UseDays { get; set; }
        /// <summary>
        /// Data event indicating whether the start time for the list window should be equal to the other images in the list.
        /// </summary>
        public DataEvent<bool> UseTime { get; set; }

        /// <summary>
        /// Data event indicating whether to filter for processed images.
        /// </summary>
        public DataEvent<string> HasAdjustmentFilter { get; set; }

        /// <summary>
        /// Data event indicating whether to filter for color balanced images.
        /// </summary>
        public DataEvent<string> IsColorBalancedFilter { get; set; }

        /// <summary>
        /// Data event for filter by number(s) for certain lines and images (RC08 1938, RC08 1937, RC10 2129).
        /// </summary>
        public DataEvent<string> LinePassFilter { get; set; }
        /// <summary>
        /// Data event for filter for selected ESRI layer.
        /// </summary>
        public DataEvent<string> TagFilter { get; set; }

        /// <summary>
        /// Data event for listing order by "Line and Capture" or "Time".
        /// </summary>
        public DataEvent<List<string>> SortedList { get; set; }
        /// <summary>
        /// Data event for reversing listing order.
        /// </summary>
        public DataEvent<bool> ReverseList { get; set; }

        /// <summary>
        /// Trigger event to apply current expression filters.
        /// </summary>
        public TriggerEvent ApplyAdjustments { get; set; }
        /// <summary>
        /// Trigger event to copy image adjustments from actual image to the others.
        /// </summary>
        public TriggerEvent CopyAdjustments { get; set; }
        /// <summary>
        /// Trigger event to apply all image adjustments to all images in list.
        /// </summary>
        public TriggerEvent ApplyToAllAdjustments { get; set; }
        /// <summary>
        /// Trigger event to remove all image adjustments of all images in list.
        /// </summary>
        public TriggerEvent RemoveFromAllAdjustments { get; set; }
        /// <summary>
        /// Trigger event to display image adjustments of the selected image on the map.
        /// </summary>
        public TriggerEvent ShowAdjustments { get; set; }
        /// <summary>
        /// Trigger event to open the image with the image viewer.
        /// </summary>
        public TriggerEvent OpenImageViewer { get; set; }
        /// <summary>
        /// Trigger event to open the image with the image adjustments program.
        /// </summary>
        public TriggerEvent OpenImageAdjustments { get; set; }
        /// <summary>
        /// Trigger event to clear all filters.
        /// </summary>
        public TriggerEvent ClearFilters { get; set; }
        /// <summary>
        /// Trigger event to use selected filters to filter the list.
        /// </summary>
        public TriggerEvent ApplySelectionFilter { get; set; }

        /// <summary>
        /// Data event indicating whether the selected image is addressable.
        /// </summary>
        public DataEvent<bool> IsPathAvailable { get; set; }

        /// <summary>
        /// Data event indicating whether the selected image has adjustments to be displayed.
        /// </summary>
        public DataEvent<bool> IsAdjustmentsAvailable { get; set; }

        #endregion

        #region Protected

        /// <summary>
        /// Public class constructor
        /// </summary>
        public ImageAdjustmentsListEventGroup()
        {
            // Event keys come from property names, so renaming a property changes the key its
            // value is stored under.
            FollowCameraSelector = new DataEvent<bool>(nameof(FollowCameraSelector), true);
            MinSunAngleFilter = new DataEvent<double>(nameof(MinSunAngleFilter), 30);
            UseMinSunAngle = new DataEvent<bool>(nameof(UseMinSunAngle), false);
            MaxSunAngleFilter = new DataEvent<double>(nameof(MaxSunAngleFilter), 90);
            UseMaxSunAngle = new DataEvent<bool>(nameof(UseMaxSunAngle), false);
            // The default time filters are stored as text and parsed elsewhere. Any text placed
            // here must follow the same pattern.
            MinTimeFilter = new DataEvent<string>(nameof(MinTimeFilter), "06/10 08:30");
            MaxTimeFilter = new DataEvent<string>(nameof(MaxTimeFilter), "06/10 10:30");
            UseDays = new DataEvent<bool>(nameof(UseDays), true);
            UseTime = new DataEvent<bool>(nameof(UseTime), false);
            // The first entry, "Both", is the default for both filters. Reordering this list
            // changes that default.
            List<string> isFilterList = new List<string>() { "Both", "Yes", "No" };
            // The list passed last appears to supply the permitted values, and the same instance
            // is shared by both filter events.
            HasAdjustmentFilter = new DataEvent<string>(nameof(HasAdjustmentFilter), isFilterList.ElementAt(0), isFilterList);
            IsColorBalancedFilter = new DataEvent<string>(nameof(IsColorBalancedFilter), isFilterList.ElementAt(0), isFilterList);
            // An empty string is the default for the line and pass filter.
            LinePassFilter = new DataEvent<string>(nameof(LinePassFilter), "");
            List<string> sortingList = new List<string>() { "Line and Capture", "Time" };
            // The data is the whole list of sort options, not the selected option.
            SortedList = new DataEvent<List<string>>(nameof(SortedList), sortingList);
            ReverseList = new DataEvent<bool>(nameof(ReverseList), false);
            ApplyAdjustments = new TriggerEvent(nameof(ApplyAdjustments));
            CopyAdjustments = new TriggerEvent(nameof(CopyAdjustments));
            ApplyToAllAdjustments = new TriggerEvent(nameof(ApplyToAllAdjustments));
            RemoveFromAllAdjustments = new TriggerEvent(nameof(RemoveFromAllAdjustments));
            ShowAdjustments = new TriggerEvent(nameof(ShowAdjustments));
            OpenImageViewer = new TriggerEvent(nameof(OpenImageViewer));
            OpenImageAdjustments = new TriggerEvent(nameof(OpenImageAdjustments));
            ClearFilters = new TriggerEvent(nameof(ClearFilters));
            ApplySelectionFilter = new TriggerEvent(nameof(ApplySelectionFilter));
            IsPathAvailable = new DataEvent<bool>(nameof(IsPathAvailable), false);
            IsAdjustmentsAvailable = new DataEvent<bool>(nameof(IsAdjustmentsAvailable), false);
        }
        #endregion
    }
}
