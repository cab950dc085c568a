/*
 * Represents one folder chosen as an image source. The constructor starts an asynchronous search
 * for IIQ files and, when it finishes, runs ValidateMetaData on a worker task. ValidateMetaData
 * checks one file per distinct subfolder through the validator and collects serial numbers,
 * per-folder results and a combined Info text. StatusText moves from "Searching..." to a final
 * message, then IsSearchCompleted is set and SearchCompleted is raised. Dispose stops a search
 * that is still running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Caliburn.Micro;
using iXProcess.Utils;
using ObvoNo.Model;
using P1WindowsFoundation.Window;

namespace iXProcess.UiProject.ImageProject
{
    internal class ImageFolderItem : PropertyChangedBase
    {
        public List<string> CameraSerialNumberList { get; } = [];
        public Dictionary<string, string> DirectoryList { get; } = new();
        /// <summary>
        /// Keyed by folder with the validator's full result; DirectoryList holds only each result's
        /// Info text for the same folders.
        /// </summary>
        public Dictionary<string, ValidationResult> DirectoryResultList = new();
        private string _statusText = "";
        private readonly string _directoryPath;
        private bool _hasImages;
        private string _info = string.Empty;
        private string _stateInfo = string.Empty;
        private FindFiles _findFiles;
        private readonly IProjectFileValidator _validator;
        private bool _hasMetaData;
        private int _state;

        public ImageFolderItem(string directoryPath, IProjectFileValidator validator)
        {
            // The busy cursor is shown only while the constructor runs, not during the background
            // search.
            using var x = new UiBusyCursor();
            _directoryPath = directoryPath;
            _validator = validator;
            Title = directoryPath;
            NotifyOfPropertyChange(() => Title); 
            _findFiles = new FindFiles(directoryPath, "*.IIQ");
            if (Directory.Exists(directoryPath))
            {
                _findFiles.StartSearch().ContinueWith(task =>
                {
                    var noOfFiles = _findFiles.Files.Count;
                    HasImages = noOfFiles > 0;
                    StatusText = $"{noOfFiles} found - validating meta data...";
                    // A fault in either the search task or the validation task is reported as
                    // "meta data check failed" rather than as a GPS result.
                    Task.Run(() => ValidateMetaData()).ContinueWith(task1 =>
                    {
                        if (task.Exception != null || task1.Exception != null)
                        {
                            StatusText = $"{noOfFiles} found - meta data check failed";
                        }
                        else if (HasMetaData)
                        {
                            StatusText = $"{noOfFiles} found - GPS data found";
                        }
                        else
                        {
                            StatusText = $"{noOfFiles} found - missing GPS data";
                        }
                        // The completed flag is set before the event is raised, so a handler that
                        // checks IsSearchCompleted sees true.
                        IsSearchCompleted = true;
                        SearchCompleted?.Invoke(this);
                    });
                });
                StatusText = "Searching...";
            }
            else
            {
                StatusText = "Does not exist";
            }
        }

        public event Action<ImageFolderItem>? SearchCompleted;

        /// <summary>
        /// Work is synchronous and the returned task is already complete; the constructor gives it
        /// its own thread through Task.Run. Without a validator nothing is checked, HasMetaData
        /// stays false and Info stays empty.
        /// </summary>
        private Task ValidateMetaData()
        {
            if (_validator == null)
            {
                return Task.CompletedTask;
            }

            //Remove duplicate searches
            var uniqueFolders = new Dictionary<string, string>(StringComparer.Ordinal);

            foreach (var file in _findFiles.Files)
            {
                if (string.IsNullOrWhiteSpace(file))
                {
                    continue;
                }

                // Files "D:\a\1.IIQ" and "D:\a\2.IIQ" both give "D:\a", and TryAdd keeps only the
                // first, so each folder is validated once. Keys are compared ordinally, which
                // makes them case-sensitive.
                var dir = Path.GetDirectoryName(file);
                if (string.IsNullOrEmpty(dir))
                {
                    dir = ".";
                }
                dir = Path.TrimEndingDirectorySeparator(dir);
                uniqueFolders.TryAdd(dir, file);
            }

            //Now search the unique folders, only one file per folder
            var allValid = true;
            foreach (var (dir, file) in uniqueFolders)
            {
                // If the folders are valid, invalid, valid in that order, allValid becomes true,
                // false, false. If no file produced a folder, the loop never runs and HasMetaData
                // stays false.
                var result = _validator.HasMetaData(file);

                // The flag stays set only while every folder checked so far has meta data.
                allValid &= result.IsValid;
                HasMetaData = allValid;

                DirectoryResultList.TryAdd(dir, result);
                DirectoryList.TryAdd(dir, result.Info);

                if (result.SerialNoList.Count > 0)
                {
                    // Serial numbers are appended in the order found, and a number reported by
                    // several folders appears several times.
                    foreach (var cameraSerialNumber in result.SerialNoList)
                    {
                        CameraSerialNumberList.Add(cameraSerialNumber);
                    }
                }
            }

            //Compose 
            var sb = new StringBuilder();
            // Info lists every serial number, then a blank line, then each folder path followed by
            // that folder's meta data text.
            sb.AppendLine("Serial Numbers found:");
            foreach (var cameraid in this.CameraSerialNumberList)
            {
                sb.AppendLine($"{cameraid}");
            }

            sb.AppendLine();
            sb.AppendLine("Meta Data:");

            foreach (var item in this.DirectoryList)
            {
                sb.AppendLine(item.Key);
                sb.AppendLine(item.Value);
            }

            this.Info = sb.ToString();

            return Task.CompletedTask;
        }

        public string Title { get; set; }

        public string StatusText
        {
            get => _statusText;
            set => Set(ref _statusText, value);
        }

        public bool HasImages
        {
            get => _hasImages;
            set => Set(ref _hasImages, value);
        }

        public bool HasMetaData
        {
            get => _hasMetaData;
            set => Set(ref _hasMetaData, value);
        }

        public string Info
        {
            get => _info;
            set => Set(ref _info, value);
        }

        public int State
        {
            get => _state;
            set => Set(ref _state, value);
        }

        public string StateInfo
        {
            get => _stateInfo;
            set => Set(ref _stateInfo, value);
        }

        public string DirectoryPath => _directoryPath;

        /// <summary>
        /// Returns the live list from the search, so it may still be filling until the search has
        /// finished.
        /// </summary>
        public List<string> ImageFiles => _findFiles.Files;

        public bool IsSearchCompleted { get; private set; }

        public void Dispose()
        {
            _findFiles?.Stop();
        }
    }
}
