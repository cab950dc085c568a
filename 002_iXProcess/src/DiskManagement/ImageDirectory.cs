using System.IO;
using iXProcess.EventGroups;
using iXProcess.UiDiskManagement;

namespace iXProcess.DiskManagement
{
    /// <summary>
    /// A disk tree item for an image folder, exposing its DirectoryInfo.
    /// </summary>
    class ImageDirectory : DiskTreeViewItem
    {
        public DirectoryInfo DirectoryInfo { get; }
    }
}
