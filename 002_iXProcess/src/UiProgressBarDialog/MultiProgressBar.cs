/*
 * Holds the one ProgressViewModel for the process so any code can create job groups through static
 * calls, and forwards the view model's ShowProgress event to the ShowProgressBar callback.
 * Initialize must run before Create; until then Create logs a warning and returns null.
 */
using iXProcess.UiProgressBarDialog.Apartment;
using DalveRix.Logging;
using System;
using System.Windows;

namespace iXProcess.UiProgressBarDialog
{

    internal static class MultiProgressBar
    {
        private static ProgressViewModel _progressWindow;

        public static IProgressBarJobGroup Create(string title, bool requireUserToClose=false, Action cancelAction=null)
        {
            if (_progressWindow == null)
            {
                Logger.LogWarning($"Progress window is not created yet!");
                return null;
            }
            return _progressWindow.AddJobGroup(title, cancelAction, requireUserToClose); 
        }

        public static void Initialize(ProgressViewModel progressWindow)
        {
            _progressWindow = progressWindow;
            _progressWindow.ShowProgress += UpdateShowProgress;
        }

        public static void SetFallbackFocusedWindow(Window window)
        {
            if (_progressWindow != null) _progressWindow.FallbackFocusedWindow = window;
        }
        
        public static void UpdateShowProgress(bool value)
        {
            ShowProgressBar?.Invoke(value);
        }
        /// <summary>
        /// Invoked with the view model's show flag; nothing happens while it is unset.
        /// </summary>
        public static Action<bool> ShowProgressBar { get; set; }





    }
}
