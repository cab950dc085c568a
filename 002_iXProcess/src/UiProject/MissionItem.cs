/*
 * Wraps one mission folder for a list view: the constructor takes the folder path, shows its last
 * path segment as the title, and keeps a status line. Selection, image availability and status
 * raise change notifications through Caliburn's Set. Assigning Mission rewrites the status text
 * from the mission's logged line and image counts.
 */
using VelvaTo.FlightManagement.PostFlight;
using System.IO;

namespace iXProcess.UiProject
{
    class MissionItem : Caliburn.Micro.PropertyChangedBase
    {
        bool _isSelected = false;
        MissionExecution? _missionExecution = null;
        bool _hasImages = true;
        string _statusText = "";
        public MissionItem(string directory, string statusText = "")
        {
            // If any step throws, Title gets a marker text instead. Directory is already set by
            // then, and StatusText keeps its empty default.
            try
            {
                Directory = directory;
                // The last segment of the path becomes the title, so "C:\data\M1" gives "M1".
                Title = Path.GetFileName(directory);
                StatusText = statusText;
            }
            catch (Exception)
            { 
                Title = "** Cannot find folder name of " + directory + " **"; 
            }
        }

        public string Directory { get; }
        public string Title { get; }
        public string StatusText { 
            get { return _statusText; }
            set { Set(ref _statusText, value); } 
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(ref _isSelected, value); }
        }
        public bool HasImages
        {
            get { return _hasImages; }
            set { Set(ref _hasImages, value); }
        }

        public MissionExecution? Mission
        {
            get { return _missionExecution; }
            set
            {
                _missionExecution = value;
                if (value == null)
                {
                    StatusText = "No mission execution";
                    return;
                }

                // StatusText raises its own notification, so with 3 lines and 120 images the view
                // shows "Lines: 3 Images: 120".
                StatusText = $"Lines: {_missionExecution.LoggedLines.Count} Images: {_missionExecution.LoggedImages.Count}";
            }
        }

    }

 }
