using DalveRix.DataEvents;

namespace iXProcess.EventGroups
{
    /// <summary>
    /// Class containing data events for the check images tool
    /// </summary>
    class CheckImagesEventGroup
    {
        #region Public 

        /// <summary>
        /// Trigger event to start the checks
        /// </summary>
        public TriggerEvent RunChecks { get; set; }

        /// <summary>
        /// Trigger event to cancel the image check in progress
        /// </summary>
        public TriggerEvent CancelChecks { get; set; }

        /// <summary>
        /// Trigger event that's indicating the checks are finished
        /// </summary>
        public TriggerEvent ChecksDone { get; set; } 

        /// <summary>
        /// Check if IIQ files are in the directories
        /// </summary>
        public DataEvent<bool> FindIIQFile { get; set; }

        /// <summary>
        /// Check if the camera roll has more than a certain number of images
        /// </summary>
        public DataEvent<bool> CheckSize { get; set; }

        /// <summary>
        /// Compares the count of the camera in the folders and checks if they are the same
        /// </summary>
        public DataEvent<bool> VerifyCompound { get; set; }
        
        /// <summary>
        /// Excludes images that were already checked
        /// </summary>
        public DataEvent<bool> ExcludeCheckedImages { get; set; }

        /// <summary>
        /// Trigger event that's indicating the filter for previously checked images has been applied
        /// </summary>
        public TriggerEvent ExcludeCheckedImagesChanged { get; set; }

        /// <summary>
        /// Trigger event to export the current list to a csv file.
        /// </summary>
        public TriggerEvent ExportList { get; set; }

        #endregion

        #region Protected

        /// <summary>
        /// Public class constructor
        /// </summary>
        public CheckImagesEventGroup()
        {
            // Each event name is taken from its property via nameof, so renaming a property also
            // renames the event key.
            RunChecks = new TriggerEvent(nameof(RunChecks));
            CancelChecks = new TriggerEvent(nameof(CancelChecks));
            ChecksDone = new TriggerEvent(nameof(ChecksDone));
            // By default the IIQ search and the compound verification are on, while the size check
            // and exclusion of already checked images are off.
            FindIIQFile = new DataEvent<bool>(nameof(FindIIQFile), true);
            CheckSize = new DataEvent<bool>(nameof(CheckSize), false);
            VerifyCompound = new DataEvent<bool>(nameof(VerifyCompound), true);
            ExcludeCheckedImages = new DataEvent<bool>(nameof(ExcludeCheckedImages), false);
            ExcludeCheckedImagesChanged = new TriggerEvent(nameof(ExcludeCheckedImagesChanged));
            ExportList = new TriggerEvent(nameof(ExportList));
        }

        #endregion
    }
}
