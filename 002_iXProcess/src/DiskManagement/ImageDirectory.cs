/*
 * Represents a folder of images in the disk tree. On construction it gathers the folder's files,
 * shows their count as its info text, and passes itself to the given callback whenever its
 * selection changes.
 */
using System.IO;
using iXProcess.EventGroups;
using iXProcess.UiDiskManagement;

namespace iXProcess.DiskManagement
{
    class ImageDirectory : DiskTreeViewItem
    {
        public DirectoryInfo DirectoryInfo { get; }

        public ImageDirectory(DirectoryInfo directoryInfo, System.Action<ImageDirectory> onImageDirSelectionChanged,
            DiskManagementEventGroup diskManagementEventGroup) :
            base(directoryInfo.Name, directoryInfo.FullName, DirectoryType.Images, diskManagementEventGroup)
        {
            DirectoryInfo = directoryInfo;
            // Files is filled here before its count is read for Info.
            FindFilesRecursive(directoryInfo.FullName);
            Info = $"Images - {Files.Count} files";

            // The callback receives this directory, so the listener knows which image folder
            // changed.
            OnSelectionChanged = () => onImageDirSelectionChanged(this);
        }
    }
}
