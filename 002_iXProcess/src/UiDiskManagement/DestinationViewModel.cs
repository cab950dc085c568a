/*
 * Builds the destination path strings shown for one source directory when it is copied off a disk.
 * The directory is combined with the current string values of two data events, a root folder and a
 * token-built folder name. Both events are subscribed through one dispatcher created on the
 * constructing thread, so HandleDataEvent runs on that thread. There it raises a change for Path,
 * which the view re-reads; Path is built from DestinationPathExample, so it reflects both the new
 * root and the new tokens.
 */
using System;
using System.Windows.Threading;
using Caliburn.Micro;
using iXProcess.DiskManagement;
using DalveRix.DataEvents;
using DalveRix.Logging;

namespace iXProcess.UiDiskManagement
{
    internal class DestinationViewModel
     : PropertyChangedBase, IEquatable<DestinationViewModel>, IDataEventHandler
    {
        private readonly DataEvent<string> _rootDataEvent;
        private readonly DataEvent<string> _tokensDataEvent;
        private readonly DataEventDispatcher _dataEventDispatcher;

        public DestinationViewModel(DataEvent<string> rootDataEvent, DataEvent<string> tokens, DiskTreeViewItem dir)
        {
            Directory = dir;
            _rootDataEvent = rootDataEvent;
            _tokensDataEvent = tokens;

            // The dispatcher is bound to Dispatcher.CurrentDispatcher, so this view model must be
            // built on the UI thread that owns the bound view.
            _dataEventDispatcher = new (this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            rootDataEvent.Subscribe(_dataEventDispatcher);
            tokens.Subscribe(_dataEventDispatcher);
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Only client id 0 triggers a refresh; events carrying any other id are ignored.
            if (clientId == 0)
            {
                NotifyOfPropertyChange(() => Path);
            }
        }

        /*
         * Equatable interface
         */
        public bool Equals(DestinationViewModel? other)
        {
            // If the parameter is null, return false
            if (other is null)
                return false;

            // If both variables point to the same object, they are equal
            if (ReferenceEquals(this, other))
                return true;

            // Two instances match when they wrap directories with the same source path, even if
            // their root or token events differ.
            return SourcePath == other.SourcePath;
        }

        public string SourcePath => Directory.Path;

        public string DestinationPathExample
        {
            get
            {
                // Only Images and Plan directories give a real path; a Disk item falls to the
                // default marker.
                switch (Directory.Type)
                {
                    case DiskTreeViewItem.DirectoryType.Images:
                        if (Directory is ImageDirectory imageDirectory)
                        {
                            // Images go to root plus token folder, e.g. root "D:\Out" and tokens
                            // "Flight01" give "D:\Out\Flight01"; an Images item that is not an
                            // ImageDirectory yields "UNKNOWN".
                            return _rootDataEvent.Data + "\\" + _tokensDataEvent.Data;
                        }

                        return "UNKNOWN";

                    case DiskTreeViewItem.DirectoryType.Plan:
                        return _rootDataEvent.Data + "\\" + Directory.Title;

                    default:
                        return "UNKNOWN?";
                }
            }
        }

        public string DestinationPath
        {
            get
            {
                switch (Directory.Type)
                {
                    case DiskTreeViewItem.DirectoryType.Images:
                        // Unlike the example, the Images destination is the root alone, without
                        // the token folder.
                        return _rootDataEvent.Data;

                    case DiskTreeViewItem.DirectoryType.Plan:
                        // Plan directories keep their own title as the folder name under the root,
                        // e.g. "D:\Out\Plans".
                        return _rootDataEvent.Data + "\\" + Directory.Title;

                    default:
                        return "UNKNOWN?";
                }
            }
        }

        public string Title => Directory.Title;

        public string Path
        {
            get
            {
                switch (Directory.Type)
                {
                    case DiskTreeViewItem.DirectoryType.Images:
                        // Adds a bracketed summary of the content; 12 scanned files give
                        // "D:\Out\Flight01\[12 images and logs]".
                        return $"{DestinationPathExample}\\[{Directory.Files.Count} images and logs]";
                    case DiskTreeViewItem.DirectoryType.Plan:
                        return $"{DestinationPathExample}\\[plan and missions]";
                    default:
                        return "UNKNOWN?";
                }
            }
        }

        public DiskTreeViewItem Directory { get; }
    }
}
