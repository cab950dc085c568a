using DalveRix.DataEvents;
using System;
using System.Collections.Generic;

namespace iXProcess.EventGroups
{
    /// <summary>
    /// Class containing data events for the diskmangement tool. As not every tool is open all the time,
    /// the events are more global than previously known.
    /// </summary>
    class DiskManagementEventGroup
    {
        #region Public

        /// <summary>
        /// When importing the cameraroll, should the images be removed from the camera after they are copied and checked
        /// for corrupted data
        /// </summary>
        public DataEvent<bool> ClearAfterCopy { get; }

        /// <summary>
        /// Destination root to target with the diskmanagement tool
        /// </summary>
        public DataEvent<string> DestinationRoot { get; }

        /// <summary>
        /// Example to format the name per the specification
        /// </summary>
        public DataEvent<string> DestinationExample { get; }

        /// <summary>
        /// Camera Pilot Modified Blocking Filter. Exclude these drives.
        /// </summary>
        public DataEvent<List<string>> DrivesBlackList { get; }

        /// <summary>
        /// Number of levels to search down from a mounted volume.
        /// If you set this number too high, the program hang too long.
        /// If you set this number too low, it can't find the IIQ files.
        /// </summary>
        public DataEvent<int> DrivesScanDepth { get; }

        /// <summary>
        /// Check the size of the images in the camera roll to see if they are invalid
        /// </summary>
        public DataEvent<bool> CheckImageSize { get; }

        /// <summary>
        /// Check the bytes per megapixel (against our minimim setting)
        /// </summary>
        public DataEvent<bool> CheckFileBytes { get; }

        #endregion

        #region Protected

        /// <summary>
        /// Public class constructor
        /// </summary>
        public DiskManagementEventGroup()
        {
            // Each key comes from its property name via nameof, so renaming a property changes the
            // key that stores its value.
            ClearAfterCopy = new DataEvent<bool>(nameof(ClearAfterCopy), false);
            // The default destination is the user's Pictures folder, resolved when this object is
            // built.
            DestinationRoot = new DataEvent<string>(nameof(DestinationRoot), Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            DestinationExample = new DataEvent<string>(nameof(DestinationExample), "");
            // The block list starts as null, not as an empty list. Readers have to handle null.
            DrivesBlackList = new DataEvent<List<string>>(nameof(DrivesBlackList), null);
            // Scan depth defaults to 3, and the extra arguments pass the range 0 to 10.
            DrivesScanDepth = new DataEvent<int>(nameof(DrivesScanDepth), 3, 0, 10);
            CheckImageSize = new DataEvent<bool>(nameof(CheckImageSize), false);
            CheckFileBytes = new DataEvent<bool>(nameof(CheckFileBytes), false);
        }
        #endregion
    }
}
