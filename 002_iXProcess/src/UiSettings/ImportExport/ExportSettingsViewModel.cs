/*
 * Shows an export dialog that lists the DataEventStorage setting groups and a fixed set of
 * application folders as selectable trees, then packs the chosen items into a zip archive the user
 * picks. The constructor fills the settings tree and the folder definitions, and Init, which runs
 * when the view loads, turns those definitions into FolderItems. OnExport checks that something is
 * selected, asks for the target path and calls CreateZip. CreateZip writes the selected groups to
 * a temporary .set file stored as Settings.set, then adds folder content by whole-folder, per-item
 * or name-prefix rules. Files that cannot be added are collected and reported instead of aborting
 * the export.
 */
using Caliburn.Micro;
using DalveRix.DataEventStorage;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiMessageBox;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace iXProcess.UiSettings.ImportExport
{
    internal class ExportSettingsViewModel : ExportImportWindow
    {
        // Bindable collection of settings items to export (e.g. "Settings", "Recipe Templates", ...)
        public BindableCollection<SettingsViewModel> SettingsItems { get; } = new BindableCollection<SettingsViewModel>();
        /// <summary>
        /// Stays empty until Init runs on view load, because BuildFolderItems is called from there
        /// and not from the constructor.
        /// </summary>
        public BindableCollection<ExportFolderItemViewModel> FolderItems { get; } = new BindableCollection<ExportFolderItemViewModel>();
        /// <summary>
        /// Fixed folder definitions; their order sets both the order of FolderItems and the order
        /// in which CreateZip adds each folder's content.
        /// </summary>
        private readonly List<ExportFolderDefinition> _folderList;
        /// <summary>
        /// One unique name per dialog instance, reused by every export; CreateZip deletes this file
        /// before and after building each archive.
        /// </summary>
        private string _tempSettingsFileName;

        private readonly string _messageTitle = "Export Settings";
        private bool _openExplorer = true;
        /// <summary>
        /// Written with the application name and the major, minor and build parts of
        /// SemanticVersion.Version; CreateTempSettingsFile uses it to export the selected groups.
        /// </summary>
        DataEventStorageFile _storageFile = new DataEventStorageFile("iXProcess", DalveRix.Utils.SemanticVersion.Version.Major, DalveRix.Utils.SemanticVersion.Version.Minor, DalveRix.Utils.SemanticVersion.Version.Build);

        public ExportSettingsViewModel(DataEventStorage storage, IPreviewKeyboardHandler keyboardHandler) : base(keyboardHandler, "Export Settings And Files", "ExportSettingsWindow", storage)
        {
            // The random GUID keeps two open dialogs from writing the same temporary file.
            _tempSettingsFileName = Path.Combine(Path.GetTempPath(), $"iXProcessSettings_{Guid.NewGuid()}.set");

            // --- Create Settings item ---
            var settingsItem = new SettingsViewModel("Settings");

            // Fill in the setting-groups from the storage structure
            foreach (var itr in storage.GroupList)
            {
                // Each storage group becomes one child node of the single "Settings" item, set up
                // with its IncludeInExportDefault flag.
                var groupViewModel = new SettingsGroupViewModel(itr.Key, itr.Value.IncludeInExportDefault);
                settingsItem.Add(groupViewModel);
            }

            // Add the Settings element to the export setting window
            SettingsItems.Add(settingsItem);

            // --- Create Folder items ---
            _folderList = new List<ExportFolderDefinition>
            {
                new ExportFolderDefinition(
                    ((App)Application.Current).ImportFormatFolder,
                    "EO Import Formats",
                    true,
                    false,
                    new[] { ".json" }),

                new ExportFolderDefinition(
                    ((App)Application.Current).RecipeFolder,
                    "Processing Recipe Templates",
                    true,
                    false,
                    new[] { ".txt" }),

                new ExportFolderDefinition(
                    ((App)Application.Current).GainMapFolder,
                    "Gain Maps",
                    true,
                    true,
                    new[] { ".map", ".png" },
                    new[] { "Backup" },
                    true),

                new ExportFolderDefinition(
                    ((App)Application.Current).FilmCurveFolder,
                    "Film Curves",
                    false,
                    false,
                    new[] { ".fcrv" }),

                new ExportFolderDefinition(
                    ((App)Application.Current).ColorProfileFolder,
                    "Color Profiles",
                    false,
                    false,
                    new[] { ".icm" })
            };
        }

        /// <summary>
        /// Called from the base OnViewLoaded, so the folder tree is rebuilt every time the view is
        /// loaded.
        /// </summary>
        protected override void Init()
        {
            BuildFolderItems();
        }

        /// <summary>
        /// Exports all items selected in the export window (settings groups, folders and files)
        /// to a zip archive chosen by the user.
        /// </summary>
        public void OnExport()
        {
            // HasAnySelection also counts single groups and files, so a partly checked tree still
            // passes this check.
            if (!HasAnySelection())
            {
                ShowMessage("Please select at least one file or folder to export.");
                return;
            }

            // The using declaration disposes the WinForms dialog when OnExport returns, on every
            // path.
            using var dlg = new SaveFileDialog();
            dlg.FileName = "iXProcessSettings.zip";
            dlg.Title = "Export Settings";
            dlg.Filter = "Zip archive (*.zip)|*.zip";
            dlg.FilterIndex = 0;
            dlg.DefaultExt = "zip";

            // Any result other than OK leaves the window open with nothing written.
            if (dlg.ShowDialog() != DialogResult.OK)
                return; // cancelled by user

            // Single files that fail are only collected by CreateZip. Exceptions reach this catch
            // only from deleting the old zip, creating the archive or listing directories.
            try
            {
                // Create zip after user already chose file
                var failedFiles = CreateZip(dlg.FileName);

                // Open Explorer only after creation and after selected file exists
                if (_openExplorer)
                {
                    // ShowZipInExplorer does nothing if the archive file is missing.
                    ShowZipInExplorer(dlg.FileName);
                }

                // A partial result still counts as success: the zip is kept and the window closes
                // after the message.
                if (failedFiles.Count > 0)
                {
                    // Inform the user about files which could not be added to the archive, but do not fail the whole export.
                    ShowMessage(BuildFailedFilesMessage(failedFiles));
                }

                // The window is closed only on this path; after an exception it stays open so the
                // user can change the selection and retry.
                _ = TryCloseAsync();
            }
            catch (Exception ex)
            {
                // Only the exception text is shown; the zip file may already exist in a partly
                // written state.
                ShowMessage("Failed to export settings.\n\n" + ex.Message);
            }
        }

        private static void ShowZipInExplorer(string zipFilePath)
        {
            if (!File.Exists(zipFilePath))
                return;

            // "/select," makes Explorer open the containing folder with the archive highlighted;
            // the quotes keep paths with spaces intact.
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = $"/select,\"{zipFilePath}\"",
                UseShellExecute = true
            });
        }

        /// <summary>
        /// IsSelected and IsFolderSelected are compared with true, so null and false both count as
        /// unselected. The child checks catch groups or files picked under an unchecked parent.
        /// </summary>
        private bool HasAnySelection()
        {
            foreach (var settingsItem in SettingsItems)
            {
                if (settingsItem.IsSelected == true)
                    return true;

                if (settingsItem.Groups.Any(group => group.IsSelected))
                    return true;
            }

            foreach (var folderItem in FolderItems)
            {
                if (folderItem.IsFolderSelected == true)
                    return true;

                if (folderItem.Files.Any(file => file.IsSelected))
                    return true;
            }

            return false;
        }

        /// Handles the switch from the settings tree to the .set file. 
        private Dictionary<string, bool> GetGroupList()
        {
            // Every group is entered, selected or not, so the export receives an explicit true or
            // false per group. A repeated Description overwrites the earlier entry instead of
            // throwing.
            var groupList = new Dictionary<string, bool>();

            foreach (var item in SettingsItems)
            {
                // Gruppen aus dem Settings-Knoten holen
                foreach (var group in item.Groups)
                {
                    groupList[group.Description] = group.IsSelected;
                }
            }

            return groupList;
        }


        /// <summary>
        /// Returns false when no group is selected, when the export reports failure, or when it
        /// throws. In each case CreateZip leaves Settings.set out of the archive and carries on.
        /// </summary>
        private bool CreateTempSettingsFile(string fileName)
        {
            try
            {
                var groupList = GetGroupList();

                // If the temp settings file would be empty, do not add it to the archive.
                if (!groupList.Any(group => group.Value == true))
                    return false;

                // The named local only documents the meaning of the last Export argument.
                bool doNotAppendToFile = true;

                // Export only the groups selected from the settings tree to the data event storage .set file
                bool state = _storageFile.Export(_storage.DataEventList, fileName, DataEventStorageFile.VersionEnforcement.Version,
                    groupList, null, doNotAppendToFile);

                // A failed export shows a popup but does not add to failedFiles, so the final
                // failed-files summary will not mention Settings.set.
                if (!state)
                {
                    ShowMessage("Failed to export settings to temporary file: " + fileName);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Unlike the failure branch above, an exception is only logged and the user sees
                // no message.
                Logger.LogWarning($"Failed to create temporary settings file '{fileName}'. {ex.Message}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the zip entry names that failed. An existing target is deleted first, because
        /// ZipFile.Open in Create mode throws if the file already exists.
        /// </summary>
        private List<string> CreateZip(string zipFilePath)
        {
            var failedFiles = new List<string>();

            if (File.Exists(zipFilePath))
                File.Delete(zipFilePath);

            // Removes any leftover temporary file from an earlier failed run before the settings
            // are exported again.
            TryDeleteFile(_tempSettingsFileName);

            try
            {
                // The using declaration closes the archive at the end of the try block, before the
                // finally block removes the temporary file.
                using var archive = ZipFile.Open(zipFilePath, ZipArchiveMode.Create);

                // The settings file always goes to the archive root under the fixed name
                // Settings.set.
                if (CreateTempSettingsFile(_tempSettingsFileName))
                    TryAddFileToArchive(archive, _tempSettingsFileName, "Settings.set", failedFiles);

                foreach (var folder in FolderItems)
                {
                    // A missing folder is skipped silently and is not listed as a failure.
                    if (!Directory.Exists(folder.FolderPath))
                        continue;

                    // Uses the folder's last path segment as its top-level zip folder, for example
                    // "D:\Data\Recipes\" gives "Recipes". A drive root yields an empty name and is
                    // skipped below.
                    string rootFolderName = Path.GetFileName(folder.FolderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                    if (string.IsNullOrWhiteSpace(rootFolderName))
                        continue;

                    // When the whole folder is checked, its full allowed content is added,
                    // including the root-level folder-name filter. The continue skips the per-item
                    // rules so no file is added twice.
                    if (folder.IsFolderSelected == true)
                    {
                        AddFolderToArchive(
                            archive,
                            folder.FolderPath,
                            rootFolderName,
                            folder.IncludeSubdirectories,
                            folder.ValidExtensions,
                            folder.ValidFolderNames,
                            true,
                            failedFiles);

                        continue;
                    }

                    // In prefix mode, the names of the selected files (not directories) become
                    // case-insensitive prefixes. Later they pull matching content out of the
                    // allowed subfolders, for example a selected "CamA" also picks up
                    // "Backup/CamA_old.map".
                    var selectedPrefixes = folder.IncludeSubdirectoriesBySelectedFileNamePrefixes
                        ? folder.Files
                            .Where(item => item.IsSelected && !item.IsDirectory)
                            .Select(item => item.FileName)
                            .Where(name => !string.IsNullOrWhiteSpace(name))
                            .Distinct(StringComparer.OrdinalIgnoreCase)
                            .ToList()
                        : null;

                    // Only items checked one by one are handled here, because the whole-folder
                    // case has already continued above.
                    foreach (var fileItem in folder.Files.Where(f => f.IsSelected))
                    {
                        if (fileItem.IsDirectory)
                        {
                            // In prefix mode, selected directory items are ignored here, since
                            // subfolder content comes only from AddSubdirectoryContentByPrefix.
                            // Otherwise the directory is added recursively with no folder-name
                            // filter.
                            if (!folder.IncludeSubdirectoriesBySelectedFileNamePrefixes && Directory.Exists(fileItem.ItemPath))
                            {
                                string directoryName = Path.GetFileName(fileItem.ItemPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                                if (!string.IsNullOrWhiteSpace(directoryName))
                                {
                                    AddFolderToArchive(
                                        archive,
                                        fileItem.ItemPath,
                                        CombineZipPath(rootFolderName, directoryName),
                                        true,
                                        folder.ValidExtensions,
                                        null,
                                        false,
                                        failedFiles);
                                }
                            }
                        }
                        else
                        {
                            // One file item can stand for several paths. Each existing path with
                            // an allowed extension goes flat under the root zip folder, for
                            // example "Recipes/a.txt", whatever its subfolder on disk.
                            foreach (var itemPath in fileItem.ItemPaths)
                            {
                                if (!File.Exists(itemPath) || !IsAllowedFile(itemPath, folder.ValidExtensions))
                                    continue;

                                string entryName = CombineZipPath(rootFolderName, Path.GetFileName(itemPath));
                                TryAddFileToArchive(archive, itemPath, entryName, failedFiles);
                            }
                        }
                    }

                    // Runs after the selected files, so prefix-matched subfolder content follows
                    // the root-level files in the archive.
                    if (folder.IncludeSubdirectoriesBySelectedFileNamePrefixes && selectedPrefixes != null && selectedPrefixes.Count > 0)
                    {
                        AddSubdirectoryContentByPrefix(
                            archive,
                            folder.FolderPath,
                            rootFolderName,
                            selectedPrefixes,
                            folder.ValidExtensions,
                            folder.ValidFolderNames,
                            failedFiles);
                    }
                }
            }
            finally
            {
                // Runs even when building the archive throws, so the temporary settings file is
                // never left behind by CreateZip.
                TryDeleteFile(_tempSettingsFileName);
            }

            return failedFiles;
        }

        /// <summary>
        /// Keeps each file's path relative to the source folder under zipFolderName, for example
        /// "C:\Maps\Backup\x.map" from source "C:\Maps" with zipFolderName "Maps" becomes
        /// "Maps/Backup/x.map".
        /// </summary>
        private static void AddFolderToArchive(
            ZipArchive archive,
            string sourceFolderPath,
            string zipFolderName,
            bool includeSubdirectories,
            HashSet<string>? validExtensions,
            HashSet<string>? validFolderNames,
            bool applyRootFolderFilter,
            List<string> failedFiles)
        {
            foreach (string filePath in EnumerateAllowedFiles(sourceFolderPath, includeSubdirectories, validExtensions, validFolderNames, applyRootFolderFilter))
            {
                string relativePath = Path.GetRelativePath(sourceFolderPath, filePath);
                string entryName = CombineZipPath(zipFolderName, relativePath);
                TryAddFileToArchive(archive, filePath, entryName, failedFiles);
            }
        }

        /// <summary>
        /// Only the top-level subfolders that pass the folder-name filter are searched. Files
        /// directly in the root are not touched here, because the per-item loop has already handled
        /// them.
        /// </summary>
        private static void AddSubdirectoryContentByPrefix(
            ZipArchive archive,
            string rootFolderPath,
            string zipFolderName,
            IReadOnlyCollection<string> selectedPrefixes,
            HashSet<string>? validExtensions,
            HashSet<string>? validFolderNames,
            List<string> failedFiles)
        {
            foreach (string directory in Directory.GetDirectories(rootFolderPath, "*", SearchOption.TopDirectoryOnly))
            {
                if (!IsAllowedFolder(directory, validFolderNames))
                    continue;

                AddPrefixMatchedContentRecursive(archive, rootFolderPath, zipFolderName, directory, selectedPrefixes, validExtensions, failedFiles);
            }
        }

        /// <summary>
        /// The starting subfolder is entered whatever its name, but below it only subfolders whose
        /// names start with a prefix are followed. Files must match a prefix on their name without
        /// extension and have an allowed extension. Entry names are relative to the root folder, so
        /// the subfolder name stays in the zip path.
        /// </summary>
        private static void AddPrefixMatchedContentRecursive(
            ZipArchive archive,
            string rootFolderPath,
            string zipFolderName,
            string currentDirectoryPath,
            IReadOnlyCollection<string> prefixes,
            HashSet<string>? validExtensions,
            List<string> failedFiles)
        {
            // The order in which subfolders and files are handled affects only the order of
            // entries in the archive.
            foreach (string directory in Directory.GetDirectories(currentDirectoryPath, "*", SearchOption.TopDirectoryOnly))
            {
                string directoryName = Path.GetFileName(directory);
                if (!StartsWithAnyPrefix(directoryName, prefixes))
                    continue;

                AddPrefixMatchedContentRecursive(archive, rootFolderPath, zipFolderName, directory, prefixes, validExtensions, failedFiles);
            }

            foreach (string filePath in Directory.GetFiles(currentDirectoryPath, "*", SearchOption.TopDirectoryOnly))
            {
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                if (!StartsWithAnyPrefix(fileName, prefixes) || !IsAllowedFile(filePath, validExtensions))
                    continue;

                string relativePath = Path.GetRelativePath(rootFolderPath, filePath);
                string entryName = CombineZipPath(zipFolderName, relativePath);
                TryAddFileToArchive(archive, filePath, entryName, failedFiles);
            }
        }

        /// <summary>
        /// Never throws: a failed entry is recorded by its zip entry name and logged, and the
        /// archive keeps the entries already written.
        /// </summary>
        private static bool TryAddFileToArchive(ZipArchive archive, string sourceFilePath, string entryName, List<string> failedFiles)
        {
            try
            {
                _ = archive.CreateEntryFromFile(sourceFilePath, entryName, CompressionLevel.Optimal);
                return true;
            }
            catch (Exception ex)
            {
                // The null-conditional lets a caller pass no list and still get the logging and
                // the false result.
                failedFiles?.Add(entryName);
                Logger.LogWarning($"Failed to add '{sourceFilePath}' to archive entry '{entryName}'. {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Deletion errors are swallowed, so cleanup from CreateZip's finally block cannot replace
        /// an exception raised during the export.
        /// </summary>
        private static void TryDeleteFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return;

            try
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// For 9 distinct failures it gives the header "Failed files: 9", lists the first 6 names
        /// and ends with "...and 3 more files". Names that differ only in case are counted once.
        /// </summary>
        private static string BuildFailedFilesMessage(List<string> failedFiles)
        {
            if (failedFiles == null || failedFiles.Count == 0)
                return string.Empty;

            var uniqueFailedFiles = failedFiles.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            string message = $"Export completed with errors.\nFailed files: {uniqueFailedFiles.Count}";

            var examples = uniqueFailedFiles.Take(6);
            foreach (string example in examples)
                message += "\n - " + example;

            if (uniqueFailedFiles.Count > 6)
                message += $"\n ...and {uniqueFailedFiles.Count - 6} more files";

            return message;
        }

        private static bool StartsWithAnyPrefix(string value, IReadOnlyCollection<string> prefixes)
        {
            // The match ignores case. An empty prefix list matches nothing, while an empty prefix
            // would match everything; CreateZip drops blank names before calling this.
            return prefixes.Any(prefix => value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// This is a lazy iterator, so directories are read only while AddFolderToArchive
        /// enumerates it, and IO errors surface there inside CreateZip. The folder-name filter
        /// applies only to top-level subfolder names; folders chosen there are then read through
        /// all their levels.
        /// </summary>
        private static IEnumerable<string> EnumerateAllowedFiles(
            string sourceFolderPath,
            bool includeSubdirectories,
            HashSet<string>? validExtensions,
            HashSet<string>? validFolderNames,
            bool applyRootFolderFilter)
        {
            var rootFiles = Directory.GetFiles(sourceFolderPath, "*", SearchOption.TopDirectoryOnly);
            foreach (string filePath in rootFiles)
            {
                if (IsAllowedFile(filePath, validExtensions))
                    yield return filePath;
            }

            if (!includeSubdirectories)
                yield break;

            var directories = Directory.GetDirectories(sourceFolderPath, "*", SearchOption.TopDirectoryOnly)
                .Where(path => !applyRootFolderFilter || IsAllowedFolder(path, validFolderNames));

            foreach (string directory in directories)
            {
                var subFiles = Directory.GetFiles(directory, "*", SearchOption.AllDirectories);
                foreach (string filePath in subFiles)
                {
                    if (IsAllowedFile(filePath, validExtensions))
                        yield return filePath;
                }
            }
        }

        /// <summary>
        /// A null or empty set allows every file. Extensions are lowercased with their leading dot,
        /// so "Map.PNG" is checked as ".png" and a file without an extension is checked as "".
        /// </summary>
        private static bool IsAllowedFile(string filePath, HashSet<string>? validExtensions)
        {
            if (validExtensions == null || validExtensions.Count == 0)
                return true;

            string extension = Path.GetExtension(filePath)?.ToLowerInvariant() ?? string.Empty;
            return validExtensions.Contains(extension);
        }

        /// <summary>
        /// A null or empty set allows every folder; otherwise the folder's last name must be in the
        /// set, using the set's own comparer.
        /// </summary>
        private static bool IsAllowedFolder(string folderPath, HashSet<string>? validFolderNames)
        {
            if (validFolderNames == null || validFolderNames.Count == 0)
                return true;

            string folderName = Path.GetFileName(folderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            return !string.IsNullOrWhiteSpace(folderName) && validFolderNames.Contains(folderName);
        }

        /// <summary>
        /// Joins the parts with '/', the separator used inside zip entries. Blank parts are
        /// dropped, backslashes are converted and edge slashes are trimmed, so ("Recipes",
        /// "sub\\a.txt") gives "Recipes/sub/a.txt".
        /// </summary>
        private static string CombineZipPath(params string[] parts)
        {
            return string.Join("/", parts
                .Where(part => !string.IsNullOrWhiteSpace(part))
                .Select(part => part.Replace('\\', '/').Trim('/')));
        }

        private void BuildFolderItems()
        {
            // Clearing first keeps a repeated Init from listing each folder twice.
            FolderItems.Clear();

            foreach (var folderDef in _folderList)
            {
                try
                {
                    FolderItems.Add(new ExportFolderItemViewModel(
                        folderDef.FolderPath,
                        folderDef.Description,
                        folderDef.IsSelectedByDefault,
                        folderDef.IncludeSubdirectories,
                        folderDef.ValidExtensions,
                        folderDef.ValidFolderNames,
                        folderDef.IncludeSubdirectoriesBySelectedFileNamePrefixes));
                }
                catch (Exception ex)
                {
                    // A failing definition is only logged and left out of the tree, and the other
                    // folders are still built.
                    Logger.LogWarning($"Failed to build export folder item '{folderDef.Description}' from path '{folderDef.FolderPath}'. {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Every message, informational ones included, is both shown as a popup and logged as a
        /// warning.
        /// </summary>
        private void ShowMessage(string message)
        {
            PopupMessage.Show(-1, _messageTitle, message, null);
            Logger.LogWarning("Message: " + message);
        }


        /// <summary>
        /// Read by OnExport only after the zip has been written; Set raises the property change
        /// notification for bindings.
        /// </summary>
        public bool OpenExplorer
        {
            get => _openExplorer;
            set
            {
                Set(ref _openExplorer, value);
            }
        }

    }
}
