using Caliburn.Micro;
using iXProcess.EventGroups;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace iXProcess.Project
{
    /// <summary>
    /// Moves a project's IIQ files to where their state says they belong: images excluded from the
    /// project into an "Excluded" folder beside the camera folder's files, included images back out
    /// of it, and IIQ files of the camera folders that are no project image (manual captures, black
    /// references, ...) into an "Unused" folder. It keeps the path analyzer's paths in step, writes
    /// the image id logs and keeps a summary for the move window's report.
    /// </summary>
    internal class MoveIIQFiles
    {
        private const string ExcludedFolderName = "Excluded";
        private const string UnusedFolderName = "Unused";
        private const string ImageIdLogFileName = "ImageIdLog.txt";

        /// <summary>
        /// Counts, folders and messages of the last move.
        /// </summary>
        public class MoveSummary
        {
            public int NoOfImagesMoved { get; set; }
            public int NoOfImagesAlreadyMoved { get; set; }
            public int NoOfImagesFailedToMove { get; set; }
            public int NoOfUnregisteredImagesMoved { get; set; }
            public int NoOfUnregisteredImagesFailedToMove { get; set; }
            public Dictionary<string, int> FolderList { get; } = new();
            public Dictionary<string, int> FolderWithErrorsList { get; } = new();
            public List<string> Errors { get; } = new();
            public List<string> IdLogs { get; } = new();
            public List<string> UnusedFiles { get; } = new();
        }

        private readonly ProjectManager _projectManager;
        private readonly ProjectEventGroup _projectEventGroup;
        private readonly IWindowManager _windowManager;
        private readonly IPreviewKeyboardHandler _keyboardHandler;
        private readonly Dispatcher _dispatcher;

        /// <summary>message, progress step (one per image, added to the bar), maximum progress</summary>
        public event Action<string, int, int> UpdateProgress;

        /// <summary>True when every file could be moved.</summary>
        public event Action<bool> MoveCompleted;

        /// <summary>Null until a move has run.</summary>
        public MoveSummary Summary { get; private set; }

        public MoveIIQFiles(ProjectManager projectManager, ProjectEventGroup projectEventGroup, IWindowManager windowManager,
            IPreviewKeyboardHandler keyboardHandler, Dispatcher dispatcher)
        {
            _projectManager = projectManager;
            _projectEventGroup = projectEventGroup;
            _windowManager = windowManager;
            _keyboardHandler = keyboardHandler;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Moves the files on a background task; progress and completion are raised on the
        /// dispatcher's thread.
        /// </summary>
        public void StartSynchronization(Window owner)
        {
            Task.Run(MoveFiles).ContinueWith(t =>
            {
                bool result = t.Status == TaskStatus.RanToCompletion && t.Result;
                if (t.Exception != null)
                {
                    Logger.LogError("MoveIIQFiles: " + t.Exception.GetBaseException().Message);
                }
                _dispatcher.Invoke(() => MoveCompleted?.Invoke(result));
            });
        }

        private bool MoveFiles()
        {
            var summary = new MoveSummary();
            Summary = summary;

            var pathAnalyzer = _projectManager.PathAnalyzer;
            if (pathAnalyzer == null || !pathAnalyzer.IsAnalyzed)
            {
                summary.Errors.Add("Project has not been analyzed for paths to images");
                return false;
            }

            var images = _projectManager.FullSet.Images;
            var knownFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var image in images)
            {
                bool excluded = image.Value.Data.IncludedState == UiImageTree.FlightItem.IncludedType.Excluded;
                Report($"Moving {image.Key}", 1, images.Count);

                string left = pathAnalyzer.PathToLeftRawFile(image.Key);
                string newLeft = MoveImageFile(summary, left, excluded);
                // A file that could not be moved stays where it is, still the image's, not unused.
                knownFiles.Add(newLeft ?? left);
                if (newLeft != null && newLeft != left) pathAnalyzer.SetPathToLeftRawFile(image.Key, newLeft);

                // Compound images have a second raw file, which moves with the first.
                if (pathAnalyzer.IsCompoundImage(image.Key))
                {
                    string right = pathAnalyzer.PathToRightRawFile(image.Key);
                    string newRight = MoveImageFile(summary, right, excluded);
                    knownFiles.Add(newRight ?? right);
                    if (newRight != null && newRight != right) pathAnalyzer.SetPathToRightRawFile(image.Key, newRight);
                }
            }

            foreach (var folder in pathAnalyzer.GetCameraFolders().Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (!Directory.Exists(folder)) continue;

                var unregistered = Directory.GetFiles(folder, "*.iiq")
                    .Where(file => !knownFiles.Contains(file)).ToList();
                foreach (var file in unregistered)
                {
                    Report($"Moving unregistered {Path.GetFileName(file)}", 0, images.Count);
                    var target = Path.Combine(folder, UnusedFolderName, Path.GetFileName(file));
                    if (TryMove(summary, file, target))
                    {
                        summary.NoOfUnregisteredImagesMoved++;
                        summary.UnusedFiles.Add(target);
                    }
                    else
                    {
                        summary.NoOfUnregisteredImagesFailedToMove++;
                    }
                }
            }

            summary.IdLogs.AddRange(CreateNewImageIdLogFile());

            return summary.NoOfImagesFailedToMove == 0 && summary.NoOfUnregisteredImagesFailedToMove == 0;
        }

        /// <summary>
        /// Returns the file's path after the move (unchanged when it already is where it belongs),
        /// or null when there is no file or it could not be moved.
        /// </summary>
        private string MoveImageFile(MoveSummary summary, string path, bool excluded)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                if (!string.IsNullOrEmpty(path)) summary.Errors.Add($"File not found: {path}");
                return null;
            }

            var folder = Path.GetDirectoryName(path)!;
            bool inExcludedFolder = string.Equals(Path.GetFileName(folder), ExcludedFolderName, StringComparison.OrdinalIgnoreCase);
            if (excluded == inExcludedFolder)
            {
                summary.NoOfImagesAlreadyMoved++;
                return path;
            }

            var targetFolder = excluded ? Path.Combine(folder, ExcludedFolderName) : Path.GetDirectoryName(folder)!;
            var target = Path.Combine(targetFolder, Path.GetFileName(path));
            if (!TryMove(summary, path, target))
            {
                summary.NoOfImagesFailedToMove++;
                return null;
            }

            summary.NoOfImagesMoved++;
            return target;
        }

        private static bool TryMove(MoveSummary summary, string source, string target)
        {
            var targetFolder = Path.GetDirectoryName(target)!;
            try
            {
                Directory.CreateDirectory(targetFolder);
                File.Move(source, target);
                summary.FolderList[targetFolder] = summary.FolderList.GetValueOrDefault(targetFolder) + 1;
                return true;
            }
            catch (Exception e)
            {
                summary.FolderWithErrorsList[targetFolder] = summary.FolderWithErrorsList.GetValueOrDefault(targetFolder) + 1;
                summary.Errors.Add($"{Path.GetFileName(source)}: {e.Message}");
                Logger.LogWarning($"MoveIIQFiles: moving {source} to {target} failed: {e.Message}");
                return false;
            }
        }

        private void Report(string message, int progress, int maxProgress)
        {
            _dispatcher.BeginInvoke(() => UpdateProgress?.Invoke(message, progress, maxProgress));
        }

        /// <summary>
        /// Writes an image id log into every folder holding project images: one line per raw file,
        /// its image unique id and file name. Returns the logs written.
        /// </summary>
        public List<string> CreateNewImageIdLogFile()
        {
            var pathAnalyzer = _projectManager.PathAnalyzer;
            var written = new List<string>();
            if (pathAnalyzer == null || !pathAnalyzer.IsAnalyzed) return written;

            var lines = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var id in _projectManager.FullSet.Images.Keys)
            {
                foreach (var path in new[] { pathAnalyzer.PathToLeftRawFile(id), pathAnalyzer.PathToRightRawFile(id) })
                {
                    if (string.IsNullOrEmpty(path)) continue;
                    var folder = Path.GetDirectoryName(path)!;
                    if (!lines.TryGetValue(folder, out var list)) lines[folder] = list = new List<string>();
                    list.Add($"\"{id}\",\"{Path.GetFileName(path)}\"");
                }
            }

            foreach (var folder in lines)
            {
                var logFile = Path.Combine(folder.Key, ImageIdLogFileName);
                try
                {
                    File.WriteAllLines(logFile, folder.Value);
                    written.Add(logFile);
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"MoveIIQFiles: writing {logFile} failed: {e.Message}");
                }
            }

            return written;
        }

        /// <summary>
        /// Writes "&lt;name&gt;.txt" into the job's destination folder, one processed file per line.
        /// </summary>
        public void CreateProcessedImageIdLogFile(ProcessJob job, List<string> paths, string name)
        {
            var logFile = Path.Combine(job.Recipe.DestinationRootDirectory, name + ".txt");
            try
            {
                File.WriteAllLines(logFile, paths.Select(path => $"\"{Path.GetFileNameWithoutExtension(path)}\",\"{path}\""));
            }
            catch (Exception e)
            {
                Logger.LogWarning($"MoveIIQFiles: writing {logFile} failed: {e.Message}");
            }
        }
    }
}
