/*
 * Wraps one recent-project path for a selectable list, exposing the path, a display name without
 * directory or extension, and a checked state that raises change notifications.
 */
using System;
using Caliburn.Micro;
using DalveRix;
using DalveRix.Logging;

namespace iXProcess.Project
{
    class RecentProjectItem : PropertyChangedBase
    {
        private bool _isSelected;
        public RecentProjectItem(string recentItem)
        {
            RecentItem = recentItem;
            // If the path cannot be parsed, a warning is logged and the full path is shown as the
            // name instead.
            try
            {
                FileName = System.IO.Path.GetFileNameWithoutExtension(recentItem);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not set filename " + e.Message);
                FileName = recentItem;
            }
        }

        public string RecentItem { get; }
        public string FileName { get; }

        public bool IsChecked
        {
            get { return _isSelected; }
            set 
            {
                Set(ref _isSelected, value);
                
            }
        }

        public bool IsEnabled { get; set; } = true;

    }
}
