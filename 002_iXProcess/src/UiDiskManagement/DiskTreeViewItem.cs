/*
 * Base class for the nodes of a disk tree: a drive, an images directory or a flight-plan
 * directory. The constructor fixes the kind and sets exactly one of three matching flags that the
 * view can bind to. Subclasses fill Files with FindFilesRecursive and Children with nested nodes.
 * Selecting or clearing a node pushes the same value down through every descendant before the
 * node's own OnSelectionChanged callback runs.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using DalveRix.Logging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace iXProcess.UiDiskManagement
{
    internal abstract class DiskTreeViewItem : PropertyChangedBase
    {
        protected readonly DiskManagementEventGroup _diskManagementEventGroup;
        private bool _isSelected;

        protected DiskTreeViewItem(string title, string path, DirectoryType type, DiskManagementEventGroup diskManagementEventGroup)
        {
            Title = title;
            Type = type;
            Info = "";
            Path = path;
            _diskManagementEventGroup = diskManagementEventGroup;

            // Each DirectoryType value sets exactly one of the three flags to true, so bindings
            // can test a single boolean.
            switch (Type)
            {
                case DirectoryType.Disk:
                    IsDiskDrive = true;
                    IsImagesDir = false;
                    IsPlanDir = false;
                    break;

                case DirectoryType.Images:
                    IsDiskDrive = false;
                    IsImagesDir = true;
                    IsPlanDir = false;
                    break;

                case DirectoryType.Plan:
                    IsDiskDrive = false;
                    IsImagesDir = false;
                    IsPlanDir = true;
                    break;
            }
        }

        /// <summary>
        /// Walks the tree depth-first and appends every file it finds to Files; the list is not
        /// cleared, so each call adds to what is already there.
        /// </summary>
        protected void FindFilesRecursive(string path)
        {
            try
            {
                var files = Directory.GetFiles(path);

                Files.AddRange(files.Select(f => new FileInfo(f)));

                foreach (var dir in Directory.GetDirectories(path))
                {
                    var name = System.IO.Path.GetFileName(dir);

                    if (name is null)
                    {
                        continue;
                    }

                    // The child path is rebuilt from its parent path and its last name segment
                    // before recursing.
                    FindFilesRecursive(System.IO.Path.Combine(path, name));
                }
            }
            catch (System.Exception e)
            {
                // A failure stops the scan of this directory only: files already added stay, and
                // the caller's loop carries on with its next subdirectory.
                Logger.LogError($"DiskTreeViewItem: {Title} failed getting file info from {path}. {e.Message}");
            }
        }

        public enum DirectoryType
        {
            Disk,
            Images,
            Plan
        }

        public List<FileInfo> Files { get; } = new();

        public DirectoryType Type { get; }

        public string Title { get; }

        public string Path { get; }

        public string Info { get; protected set; }

        public ObservableCollection<DiskTreeViewItem> Children { get; } = new();

        public bool IsDiskDrive { get; }

        public bool IsImagesDir { get; }
        public bool IsPlanDir { get; }

        /// <summary>
        /// Setting a value first stores it and raises the change, then sets every child, whose own
        /// setters recurse and fire their callbacks, so descendants are updated before this node's
        /// callback runs.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                Set(ref _isSelected, value);
                foreach (var child in Children)
                {
                    child.IsSelected = _isSelected;
                }

                OnSelectionChanged?.Invoke();
            }
        }

        protected System.Action? OnSelectionChanged { get; set; }
    }
}
