/*
 * Keeps a list of project log entries and rebuilds FilteredLogEntries from it whenever entries are
 * added or a filter changes. Only entries whose severity is switched on and whose source matches
 * SelectedSrc or "All" are kept. Each shown entry gets a content view model, a textbox for generic
 * entries and a camera view for the others, and OnChangedEvent exposes the first selected entry's
 * content as SelectedView. FilterCameraEntries collapses camera-property entries into one majority
 * entry plus outliers, and OnSaveLog writes the log to CSV and opens it in Explorer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using P1WindowsFoundation.ProjectLog;
using iXProcess.EventGroups;
using iXProcess.Project;
using Caliburn.Micro;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using DalveRix.Logging;
using iXProcess.UiProject.IxFlightProject;
using System.Diagnostics;

namespace iXProcess.UiProject.ProjectLog
{
    class UiProjectLogViewModel : PropertyChangedBase
    {

        /// <summary>
        /// Source names seen so far, sorted, with "All" always first; ClearEntries does not empty
        /// it.
        /// </summary>
        public List<string> SrcList { get; set; } = new List<string>();
        
        /// <summary>
        /// The value "All" turns off source filtering in UpdateList.
        /// </summary>
        private string _selectedSrc = "All";

        public List<LogEntry> OutliersList { get; set; } = new List<LogEntry>();


        public BindableCollection<LogEntryItem> FilteredLogEntries { get; set; } = new BindableCollection<LogEntryItem>();


        private bool _showInformation;
        private ProjectManager _projectManager;
        private ProjectEventGroup _projectEventGroup;
        private P1WindowsFoundation.ProjectLog.ProjectLog _projectLog;
        List<LogEntry> _logEntries = new List<LogEntry>();
        /// <summary>
        /// Warnings and errors are shown by default, while information entries start hidden because
        /// _showInformation is false.
        /// </summary>
        private bool _showWarning = true;
        private bool _showError = true;

        public UiProjectLogViewModel(ProjectManager projectManager, ProjectEventGroup projectEventGroup)
        {
            _projectManager = projectManager;
            _projectEventGroup = projectEventGroup;
        }

        /// <summary>
        /// With a project manager its log is used, and if the project folder exists the file is
        /// written there under a timestamped name without asking. Otherwise a save dialog proposes
        /// a timestamped name, and cancel ends the method. Explorer opens only when SaveToFile
        /// returns true, and exceptions are logged and shown in a popup.
        /// </summary>
        public void OnSaveLog()
        {
            var logpath = "";
            try
            {
                P1WindowsFoundation.ProjectLog.ProjectLog projectLog;
                if (_projectManager != null)
                {
                    projectLog = _projectManager.ProjectLog;
                    if (Directory.Exists(_projectManager.ProjectFolder))
                    {
                        logpath = Path.Combine(_projectManager.ProjectFolder, "ProjectLog_" + DateTime.Now.ToString("dd-MM_HH-mm-ss") + ".csv");
                    }
                }
                else
                {
                    projectLog = ProjectLog;
                }
                if (string.IsNullOrEmpty(logpath))
                {
                    string fileName = "Log_" + DateTime.Now.ToString("dd-MM_HH-mm-ss") + ".csv";
                    using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog())
                    {
                        saveFileDialog.FileName = fileName;
                        saveFileDialog.Title = "Save Log File";
                        saveFileDialog.Filter = "CSV File (*.csv)|*.csv";
                        saveFileDialog.FilterIndex = 0;
                        saveFileDialog.DefaultExt = "csv";

                        if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            logpath = saveFileDialog.FileName;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                if (projectLog != null && !string.IsNullOrEmpty(logpath))
                {
                    if (projectLog.SaveToFile(logpath))
                    {
                        // The /select switch makes Explorer open the folder with the file
                        // highlighted; the path is quoted so spaces stay part of it.
                        string argument = @"/select, " + "\"" + logpath + "\"";
                        System.Diagnostics.Process.Start("explorer.exe", argument);
                    }
                }
                else
                {
                    Logger.LogWarning("Save ProjectLog has no log");
                }
            }
            catch (Exception ex)
            {
                var message = "Failed to save project log to " + logpath + ". Exception: " + ex.Message;
                Logger.LogWarning(message);
                P1WindowsFoundation.UiMessageBox.PopupMessage.Show(-1, "Log File", message, null, true);
            }
        }

        /// <summary>
        /// Adds all entries first and rebuilds the filtered list once, not once per entry.
        /// </summary>
        public void AddLogEntryList(List<LogEntry> logEntryList)
        {
            _logEntries.AddRange(logEntryList);
            foreach (var logEntry in logEntryList)
            {
                UpdateSrcList(logEntry);
            }

            UpdateList();
        }

        public void AddLogEntry(LogEntry logEntry)
        {
            _logEntries.Add(logEntry);
            UpdateSrcList(logEntry);
            UpdateList();
        }

        /// <summary>
        /// Empties the entries and the filtered list and resets SelectedView; SrcList and
        /// MajorityItem keep their values.
        /// </summary>
        public void ClearEntries()
        {
            _logEntries.Clear();
            FilteredLogEntries.Clear();
            SelectedView = null;
            NotifyOfPropertyChange(() => SelectedView);
        }

        /// <summary>
        /// Replaces camera-property entries with the first entry of the largest group by Notes,
        /// retitled, followed by the entries of every other group, placed where the first camera
        /// entry was. Example: [G, C(A), G, C(A), C(B)] gives copyIndex 1 and becomes [G, C(A)
        /// majority, C(B), G]. On a tie the group whose note appears first wins, since GroupBy
        /// keeps first-appearance order and OrderByDescending is stable.
        /// </summary>
        public void FilterCameraEntries()
        {
            try
            {
                List<LogEntry> cameraEntries = _logEntries.Where(l => l.Entry == LogEntry.EntryType.CameraProperty).ToList();
                LogEntry first = _logEntries.FirstOrDefault(l => l.Entry == LogEntry.EntryType.CameraProperty);
                // Entries before this index are not camera entries, so the index still points to
                // the same place after RemoveAll below.
                int copyIndex = _logEntries.IndexOf(first);

                var groups = cameraEntries.GroupBy(c => c.Notes, (key, g) => new { Notes = key, Group = g.ToList() });
                // With no camera entries the list is left unchanged.
                if (groups.Count() > 0)
                {
                    var majority = groups.OrderByDescending(c => c.Group.Count()).FirstOrDefault();
                    MajorityItem = majority.Group.FirstOrDefault();
                    MajorityItem.Title = "Majority of images shares these properties";
                    OutliersList = groups.Where(g => g.Notes != majority.Notes).SelectMany(g => g.Group).ToList();
                  
                    _logEntries.RemoveAll(l => l.Entry == LogEntry.EntryType.CameraProperty);

                    _logEntries.Insert(copyIndex, MajorityItem);
                    _logEntries.InsertRange(copyIndex + 1, OutliersList);
                    
                    UpdateList();
                }
            }
            catch (Exception ex)
            {
                Logger.LogInformation("Could not get camera properties in ProjectLog. " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the first selected item's content; with nothing selected the previous view stays.
        /// </summary>
        public void OnChangedEvent()
        {
            List<LogEntryItem> selectedEntries = FilteredLogEntries.Where(x => x.IsSelected == true).ToList();
            if (selectedEntries != null && selectedEntries.Any())
            {
                SelectedView = selectedEntries.FirstOrDefault().Content;
                NotifyOfPropertyChange(() => SelectedView);
            }
        }

        /// <summary>
        /// Rebuilds the whole filtered list from _logEntries. Each entry has one severity, so it is
        /// added at most once, and entries of any other severity never appear.
        /// </summary>
        private void UpdateList()
        {
            FilteredLogEntries.Clear();

            foreach (var entry in _logEntries)
            {
                LogEntryItem logEntryItem = new LogEntryItem(entry);
                if(logEntryItem.Entry == LogEntry.EntryType.Generic)
                {
                    LogEntryTextboxViewModel textboxViewModel = new LogEntryTextboxViewModel()
                    {
                        Text = logEntryItem.Notes
                    };
                    logEntryItem.Content = textboxViewModel;
                }
                else
                {
                    LogEntryCameraViewModel cameraViewModel = new LogEntryCameraViewModel()
                    {
                        Name = "Camera:",
                        Text = logEntryItem.Notes
                    };
                    logEntryItem.Content = cameraViewModel;
                }
                
                if (ShowInformation)
                {
                    if (entry.Severity == LogEntry.SeverityType.Information)
                    {
                        if (SelectedSrc == entry.Src || SelectedSrc == "All")
                        {
                            FilteredLogEntries.Add(logEntryItem);
                        }
                    }
                }

                if (ShowWarning)
                {
                    if (entry.Severity == LogEntry.SeverityType.Warning)
                    {
                        if (SelectedSrc == entry.Src || SelectedSrc == "All")
                        {
                            FilteredLogEntries.Add(logEntryItem);
                        }
                    }
                }

                if (ShowError)
                {
                    if (entry.Severity == LogEntry.SeverityType.Error)
                    {
                        if (SelectedSrc == entry.Src || SelectedSrc == "All")
                        {
                            FilteredLogEntries.Add(logEntryItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: sources "Ui" then "Camera" yield ["All", "Camera", "Ui"]; removing "All" before
        /// sorting and inserting it afterwards keeps it at the front.
        /// </summary>
        private void UpdateSrcList(LogEntry logEntry)
        {
            if (!SrcList.Contains(logEntry.Src))
            {
                SrcList.Add(logEntry.Src);
            }
            if (SrcList.Contains("All"))
            {
                SrcList.Remove("All");
            }
            SrcList.Sort();
            SrcList.Insert(0, "All");
        }

        /// <summary>
        /// Each severity toggle rebuilds the filtered list right away.
        /// </summary>
        public bool ShowInformation
        {
            get
            {
                return _showInformation;
            }

            set
            {
                Set(ref _showInformation, value);
                UpdateList();
            }
        }

        public bool ShowWarning
        {
            get
            {
                return _showWarning;
            }

            set
            {
                Set(ref _showWarning, value);
                UpdateList();
            }
        }

        public bool ShowError
        {
            get
            {
                return _showError;
            }

            set
            {
                Set(ref _showError, value);
                UpdateList();
            }
        }

        /// <summary>
        /// Changing the source rebuilds the filtered list.
        /// </summary>
        public string SelectedSrc
        {
            get
            {
                return _selectedSrc;
            }

            set
            {
                _selectedSrc = value;
                UpdateList();
            }
        }

        public LogEntry MajorityItem { get; set; }

        public PropertyChangedBase SelectedView { get; set; }

        /// <summary>
        /// Assigning a log replaces all current entries with its entries and resets SelectedView.
        /// </summary>
        public P1WindowsFoundation.ProjectLog.ProjectLog ProjectLog
        {
            get
            {
                return _projectLog;
            }

            set
            {
                _projectLog = value;
                ClearEntries();
                AddLogEntryList(_projectLog.LogEntries);
            }
        }
    }
}
