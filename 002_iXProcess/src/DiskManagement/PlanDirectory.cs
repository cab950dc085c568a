/*
 * Represents a flight-plan folder in the disk tree. On construction it gathers the folder's files,
 * shows their count as its info text, and passes itself to the given callback whenever its
 * selection changes.
 */
using System;
using System.IO;
using iXProcess.UiDiskManagement;

namespace iXProcess.DiskManagement
{
    class PlanDirectory : DiskTreeViewItem
    {
        private readonly DirectoryInfo _directoryInfo;

        public PlanDirectory(DirectoryInfo directoryInfo, Action<PlanDirectory> onPlanDirSelectionChanged,
            EventGroups.DiskManagementEventGroup diskManagementEventGroup) : 
            base(directoryInfo.Name, directoryInfo.FullName, DirectoryType.Plan, diskManagementEventGroup)
        {
            _directoryInfo = directoryInfo;
            // Files is filled here before its count is read for Info.
            FindFilesRecursive(directoryInfo.FullName);
            Info = $"Flight Plan - {Files.Count} files";

            // The callback receives this directory, so the listener knows which plan folder
            // changed.
            OnSelectionChanged = () => onPlanDirSelectionChanged(this);
        }
    }
}
