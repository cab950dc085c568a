/*
 * Lets the user pick a zip archive, shows which settings groups and data files in it can be
 * imported, and then writes the chosen parts to disk. Init opens the file dialog and scans the
 * archive once against the fixed folder definitions built in the constructor, which fills
 * FolderItems and sets HasSettingsInArchive. OnImport reopens the same archive, passes the
 * settings entry to the event storage through a temporary file, and extracts each selected file
 * entry to a destination path that was worked out during the scan. The selection state in
 * _settingsItem and in the folder items is read by both import steps, and the results are reported
 * in one summary message.
 */
using iXProcess;
using GongSolutions.Wpf.DragDrop;
using MathNet.Numerics;
using DalveRix.DataEventStorage;
using DalveRix.Logging;
using DalveRix.Utils;
using P1WindowsFoundation;
using P1WindowsFoundation.UiMessageBox;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;
using Logger = DalveRix.Logging.Logger;

namespace iXProcess.UiSettings.ImportExport
{
    class ImportSettingsViewModel : ExportImportWindow
    {
        /// <summary>
        /// Holds only _settingsItem, so the view binds a single root node whose children are the
        /// storage's settings groups.
        /// </summary>
        public Caliburn.Micro.BindableCollection<SettingsViewModel> SettingsItems { get; }
            = new Caliburn.Micro.BindableCollection<SettingsViewModel>();

        /// <summary>
        /// Contains only folders for which the scan found at least one matching archive entry; it
        /// is rebuilt by BuildFolderItemsFromArchive and read by ImportFiles and HasAnySelection.
        /// </summary>
        public Caliburn.Micro.BindableCollection<ImportFolderItemViewModel> FolderItems { get; }
            = new Caliburn.Micro.BindableCollection<ImportFolderItemViewModel>();

        /// <summary>
        /// Each definition gives a local target folder, a display name, a default selection, a
        /// subfolder rule and allowed extensions; the matching folder inside the zip is the last
        /// segment of the local folder path.
        /// </summary>
        private readonly List<ExportFolderDefinition> _folderList;

        /// <summary>
        /// When false, ImportFiles leaves existing destination files alone and counts them as
        /// skipped instead of overwriting them.
        /// </summary>
        private bool _overwrite;

        private bool _hasSettingsInArchive;

        /// <summary>
        /// Set only when the dialog returns OK; OnImport checks again that the file still exists
        /// before reading it.
        /// </summary>
        private string _archiveFileName;

        private readonly string _messageTitle = "Import Settings";

        private readonly SettingsViewModel _settingsItem = new SettingsViewModel("Settings");

        /// <summary>
        /// The Guid makes the name unique per view model; the settings entry is extracted here only
        /// for the length of one ImportSettings call.
        /// </summary>
        private readonly string _tempSettingsFileName = Path.Combine(Path.GetTempPath(), $"iXProcessSettings_{Guid.NewGuid()}.set");

        /// <summary>
        /// Used only by ImportSettings to load the extracted settings file into the storage's data
        /// event list.
        /// </summary>
        private readonly DataEventStorageFile _storageFile =
            new DataEventStorageFile(
                "iXProcess",
                SemanticVersion.Version.Major,
                SemanticVersion.Version.Minor,
                SemanticVersion.Version.Build);

        /// <summary>
        /// Compared after backslashes become slashes and without case, so only an entry at the
        /// archive root matches: "settings.SET" counts, "sub/Settings.set" does not.
        /// </summary>
        private const string SettingsEntryName = "Settings.set";

        public ImportSettingsViewModel(DataEventStorage storage, P1WindowsFoundation.KeyboardManager.IPreviewKeyboardHandler keyboardHandler)
            : base(keyboardHandler, "Import Settings and Files", "ImportSettingsWindow", storage)
        {
            // Builds one group view model per storage group, preselected from
            // IncludeInImportDefault; Add also subscribes the root so that its tri-state check
            // follows the groups.
            foreach (var group in storage.GroupList)
            {
                var item = new SettingsGroupViewModel(group.Key, group.Value.IncludeInImportDefault);
                _settingsItem.Add(item);
            }

            SettingsItems.Add(_settingsItem);

            // The order here sets the order of FolderItems. Gain maps are the only definition that
            // takes subdirectories, limited to a "Backup" subfolder, and the final true is passed
            // by position.
            _folderList = new List<ExportFolderDefinition>
            {
                new ExportFolderDefinition(
                    ((App)Application.Current).ImportFormatFolder,
                    "EO Import Formats",
                    isSelectedByDefault: true,
                    includeSubdirectories: false,
                    validExtensions: new[] { ".json" }),

                new ExportFolderDefinition(
                    ((App)Application.Current).RecipeFolder,
                    "Processing Recipe Templates",
                    isSelectedByDefault: true,
                    includeSubdirectories: false,
                    validExtensions: new[] { ".txt" }),

                new ExportFolderDefinition(
                    ((App)Application.Current).GainMapFolder,
                    "Gain Maps",
                    isSelectedByDefault: true,
                    includeSubdirectories: true,
                    validExtensions: new[] { ".map", ".png" },
                    validFolderNames: new[] { "Backup" },
                    true),

                new ExportFolderDefinition(
                    ((App)Application.Current).FilmCurveFolder,
                    "Film Curves",
                    isSelectedByDefault: false,
                    includeSubdirectories: false,
                    validExtensions: new[] { ".fcrv" }),

                new ExportFolderDefinition(
                    ((App)Application.Current).ColorProfileFolder,
                    "Color Profiles",
                    isSelectedByDefault: false,
                    includeSubdirectories: false,
                    validExtensions: new[] { ".icm" }),
            };
        }

        /// <summary>
        /// Runs the base setup first, then asks for the archive; a cancelled dialog or a parse
        /// failure closes the window.
        /// </summary>
        protected override void Init()
        {
            base.Init();

            OpenArchiveAndBuildImportItems();
        }

        public bool Overwrite
        {
            get
            {
                return _overwrite;
            }

            set
            {
                Set(ref _overwrite, value, nameof(Overwrite));
            }
        }

        public bool HasSettingsInArchive
        {
            get
            {
                return _hasSettingsInArchive;
            }

            set
            {
                Set(ref _hasSettingsInArchive, value, nameof(HasSettingsInArchive));
            }
        }

        /// <summary>
        /// Rechecks the archive path because the file may have been removed after it was chosen.
        /// Settings are imported before files, from one open archive. An exception that escapes
        /// either step ends the import with an error message and leaves the window open, while
        /// single file failures are caught inside ImportFiles and listed in the summary instead.
        /// </summary>
        public void OnImport()
        {
            if (string.IsNullOrWhiteSpace(_archiveFileName) || !File.Exists(_archiveFileName))
            {
                ShowMessage(
                    "No import archive selected.");

                return;
            }

            if (!HasAnySelection())
            {
                ShowMessage(
                    "Please select at least one setting group, file or folder to import.");

                return;
            }

            var importedFiles = 0;
            var skippedFiles = 0;
            var failedFiles = new List<string>();

            try
            {
                // The archive is opened again rather than kept open from the scan; entries are
                // found by normalized name, so the archive is expected to be unchanged since then.
                using (var archive = ZipFile.OpenRead(_archiveFileName))
                {
                    ImportSettings(archive);
                    ImportFiles(
                        archive,
                        ref importedFiles,
                        ref skippedFiles,
                        failedFiles);
                }
            }
            catch (Exception ex)
            {
                // Any files already extracted before the exception stay on disk, and no summary is
                // shown.
                ShowMessage(
                    "Failed to import settings.\n\n" +
                    ex.Message);

                return;
            }

            ShowMessage(
                BuildImportResultMessage(
                    importedFiles,
                    skippedFiles,
                    failedFiles));

            // The window closes only after a completed import and its summary message.
            TryCloseAsync();
        }

        /// <summary>
        /// A cancelled dialog closes the window silently. A parse failure from
        /// BuildFolderItemsFromArchive comes back as InvalidOperationException; it is caught here,
        /// its message is shown and the window closes.
        /// </summary>
        private void OpenArchiveAndBuildImportItems()
        {
            try
            {
                using (var dlg = new OpenFileDialog())
                {
                    dlg.Title = "Import Settings";
                    dlg.Filter = "Zip archive (*.zip)|*.zip";
                    dlg.FilterIndex = 0;
                    dlg.DefaultExt = "zip";

                    // Returns right after requesting the close, so no scan runs and
                    // _archiveFileName stays unset.
                    if (dlg.ShowDialog() != DialogResult.OK)
                    {
                        TryCloseAsync();
                        return;
                    }

                    _archiveFileName = dlg.FileName;
                }

                BuildFolderItemsFromArchive();
            }
            catch (Exception ex)
            {
                ShowMessage(
                    "Failed to open import archive.\n\n" +
                    ex.Message);

                TryCloseAsync();
            }
        }

        /// <summary>
        /// Resets the state first so that a failed parse leaves no items from an earlier archive; a
        /// folder is listed only if at least one file item was added to it.
        /// </summary>
        private void BuildFolderItemsFromArchive()
        {
            FolderItems.Clear();
            HasSettingsInArchive = false;

            try
            {
                using (var archive = ZipFile.OpenRead(_archiveFileName))
                {
                    // True only when an entry at the archive root matches SettingsEntryName;
                    // ImportSettings returns at once otherwise.
                    HasSettingsInArchive = archive.Entries.Any(entry =>
                        string.Equals(
                            NormalizeZipPath(entry.FullName),
                            SettingsEntryName,
                            StringComparison.OrdinalIgnoreCase));
                    foreach (var folder in _folderList)
                    {
                        var folderItem = new ImportFolderItemViewModel(folder);
                        AddArchiveEntriesToFolderItem(archive, folderItem);

                        if (folderItem.Files.Count > 0)
                        {
                            FolderItems.Add(folderItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Cleared again because the loop may already have added some folders before the
                // failure.
                FolderItems.Clear();
                HasSettingsInArchive = false;

                throw new InvalidOperationException("The selected archive could not be parsed.", ex);
            }
        }

        /// <summary>
        /// Maps the archive entries under "&lt;last folder segment&gt;/" to paths in the local
        /// folder. Example: local folder C:\Data\GainMaps gives the prefix "GainMaps/"; entry
        /// "GainMaps\Backup\a.map" normalizes to "GainMaps/Backup/a.map", its segments are
        /// ["Backup","a.map"], its destination is C:\Data\GainMaps\Backup\a.map, and it is grouped
        /// under the subfolder item "Backup".
        /// </summary>
        private static void AddArchiveEntriesToFolderItem(
            ZipArchive archive,
            ImportFolderItemViewModel folderItem)
        {
            var archiveFolderName = folderItem.Definition.FolderPath;
            var zipFolderPrefix = GetZipFolderName(archiveFolderName) + "/";

            var rootFiles = new List<ImportArchiveEntry>();
            var subFolders = new Dictionary<string, List<ImportArchiveEntry>>(StringComparer.OrdinalIgnoreCase);
            var isFileSelectedByDefault = folderItem.Definition.IsSelectedByDefault;

            foreach (var entry in archive.Entries)
            {
                var normalizedName = NormalizeZipPath(entry.FullName);
                // Entries ending in a slash are directory markers and carry no file data.
                if (normalizedName.EndsWith("/", StringComparison.Ordinal))
                {
                    continue;
                }

                if (!normalizedName.StartsWith(zipFolderPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var relativePath = normalizedName.Substring(zipFolderPrefix.Length);
                // RemoveEmptyEntries drops empty pieces from doubled slashes, so "Recipes//x.txt"
                // still gives the single segment "x.txt".
                var relativeSegments = relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (relativeSegments.Length == 0)
                {
                    continue;
                }

                // Only the last segment is checked for its extension; folder segments are checked
                // separately below.
                var fileName = relativeSegments[relativeSegments.Length - 1];
                if (!IsAllowedFileName(fileName, folderItem.Definition.ValidExtensions))
                {
                    continue;
                }

                var destinationPath = BuildPath(archiveFolderName, relativeSegments);
                // Keeps only destinations whose full path lies inside the local folder. Example:
                // "Recipes/../x.txt" gives segments ["..","x.txt"], which resolve to the parent
                // folder and fail this prefix test.
                var fullRootPath = Path.GetFullPath(archiveFolderName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!Path.GetFullPath(destinationPath).StartsWith(fullRootPath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var archiveEntry = new ImportArchiveEntry(entry.FullName, destinationPath);

                // An entry with one segment is a root file; deeper entries are kept only if the
                // definition takes subdirectories and their first segment is an allowed folder
                // name.
                if (relativeSegments.Length == 1)
                {
                    rootFiles.Add(archiveEntry);
                    continue;
                }

                if (!folderItem.Definition.IncludeSubdirectories)
                {
                    continue;
                }

                // Only the first segment is checked, and everything nested below it is grouped
                // under that one subfolder item.
                var subFolderName = relativeSegments[0];
                if (!IsAllowedFolderName(subFolderName, folderItem.Definition.ValidFolderNames))
                {
                    continue;
                }

                // The dictionary ignores case, so "Backup/a.map" and "backup/b.map" end up in one
                // subfolder item.
                if (!subFolders.TryGetValue(subFolderName, out var entries))
                {
                    entries = new List<ImportArchiveEntry>();
                    subFolders[subFolderName] = entries;
                }

                entries.Add(archiveEntry);
            }

            // Groups root files by name without extension, ignoring case, so "a.map" and "a.png"
            // become one item "a" with two entries; the items are added sorted by that name.
            foreach (var group in rootFiles.GroupBy(item =>
                         Path.GetFileNameWithoutExtension(Path.GetFileName(NormalizeZipPath(item.ZipEntryName))),
                         StringComparer.OrdinalIgnoreCase)
                     .OrderBy(group => group.Key))
            {
                folderItem.AddFileItem(new ImportFileItemViewModel(
                    group.Key,
                    isFileSelectedByDefault,
                    isDirectory: false,
                    entries: group.ToList()));
            }

            // Each subfolder becomes one directory item holding all of its entries, added after
            // the root file items.
            foreach (var subFolder in subFolders.OrderBy(item => item.Key))
            {
                folderItem.AddFileItem(new ImportFileItemViewModel(
                    subFolder.Key,
                    isFileSelectedByDefault,
                    isDirectory: true,
                    entries: subFolder.Value));
            }
        }

        /// <summary>
        /// Returns quietly if the scan found no settings entry, if no group is selected, or if the
        /// entry cannot be found again. The entry is extracted to the temporary file, any leftover
        /// copy is deleted first, and the copy is removed in finally; a failed delete there is
        /// swallowed so it cannot replace the import's own outcome.
        /// </summary>
        private void ImportSettings(ZipArchive archive)
        {
            if (!HasSettingsInArchive)
            {
                return;
            }

            var selectedGroups = GetSelectedGroupList();
            // Only the group flags decide; the root checkbox value is not consulted here.
            if (!selectedGroups.Any(item => item.Value))
            {
                return;
            }

            var settingsEntry = archive.Entries.FirstOrDefault(item =>
                string.Equals(
                    NormalizeZipPath(item.FullName),
                    SettingsEntryName,
                    StringComparison.OrdinalIgnoreCase));

            if (settingsEntry == null)
            {
                return;
            }

            try
            {
                if (File.Exists(_tempSettingsFileName))
                {
                    File.Delete(_tempSettingsFileName);
                }

                Directory.CreateDirectory(Path.GetDirectoryName(_tempSettingsFileName));
                settingsEntry.ExtractToFile(_tempSettingsFileName, true);

                // The whole dictionary is passed, with true for groups to import and false for
                // groups to leave out.
                _storageFile.Import(
                    _storage.DataEventList,
                    _tempSettingsFileName,
                    selectedGroups,
                    false);
            }
            finally
            {
                if (File.Exists(_tempSettingsFileName))
                {
                    try
                    {
                        File.Delete(_tempSettingsFileName);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Builds a map from normalized entry name to archive entry; when names differ only by
        /// slash or case, the first entry wins. Each entry of every selected file item is looked
        /// up, and an entry missing from the map is counted nowhere. The counters are passed by ref
        /// so that OnImport can report them, and one file's failure is logged and recorded without
        /// stopping the loop.
        /// </summary>
        private void ImportFiles(
            ZipArchive archive,
            ref int importedFiles,
            ref int skippedFiles,
            List<string> failedFiles)
        {
            var archiveEntryMap = archive.Entries
                .Where(item => !NormalizeZipPath(item.FullName).EndsWith("/", StringComparison.Ordinal))
                .GroupBy(item => NormalizeZipPath(item.FullName), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    group => group.Key,
                    group => group.First(),
                    StringComparer.OrdinalIgnoreCase);

            foreach (var folderItem in FolderItems)
            {
                foreach (var fileItem in folderItem.Files.Where(item => item.IsSelected))
                {
                    foreach (var entry in fileItem.Entries)
                    {
                        var normalizedZipEntryName = NormalizeZipPath(entry.ZipEntryName);
                        if (!archiveEntryMap.TryGetValue(normalizedZipEntryName, out var archiveEntry))
                        {
                            continue;
                        }

                        // With Overwrite on, an existing file is replaced by the extract call
                        // below.
                        if (!Overwrite && File.Exists(entry.DestinationPath))
                        {
                            skippedFiles++;
                            continue;
                        }

                        try
                        {
                            // Creates any missing subfolders, such as Backup, before extracting.
                            var destinationFolder = Path.GetDirectoryName(entry.DestinationPath);
                            if (!string.IsNullOrWhiteSpace(destinationFolder))
                            {
                                Directory.CreateDirectory(destinationFolder);
                            }

                            archiveEntry.ExtractToFile(entry.DestinationPath, true);
                            importedFiles++;
                        }
                        catch (Exception ex)
                        {
                            failedFiles.Add(normalizedZipEntryName);
                            Logger.LogWarning($"Failed import of '{entry.ZipEntryName}' to '{entry.DestinationPath}'. {ex.Message}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: with 10 distinct failures the message ends "Failed files: 10:", lists the first
        /// six names, and adds "...and 4 more files".
        /// </summary>
        private static string BuildImportResultMessage(
            int importedFiles,
            int skippedFiles,
            List<string> failedFiles)
        {
            var message =
                $"Import completed.\n\n" +
                $"Imported files: {importedFiles}\n\n" +
                $"Skipped existing files: {skippedFiles}";

            if (failedFiles == null || failedFiles.Count == 0)
            {
                return message;
            }

            // Duplicate names are counted once, ignoring case.
            var distinctFailures = failedFiles.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            const int maxDisplayed = 6;

            message +=
                $"\n\nFailed files: {distinctFailures.Count}:";

            foreach (var failure in distinctFailures.Take(maxDisplayed))
            {
                message += "\n - " + failure;
            }

            if (distinctFailures.Count > maxDisplayed)
            {
                message +=
                    $"\n ...and {distinctFailures.Count - maxDisplayed} more files";
            }

            return message;
        }

        /// <summary>
        /// A null or empty set allows every file. The extension is lowercased before the lookup, so
        /// "x.JSON" matches ".json" as listed in the constructor, and a name with no extension
        /// gives "" and is rejected by a non-empty set.
        /// </summary>
        private static bool IsAllowedFileName(string fileName, HashSet<string> validExtensions)
        {
            if (validExtensions == null || validExtensions.Count == 0)
            {
                return true;
            }

            var extension = Path.GetExtension(fileName)?.ToLowerInvariant() ?? string.Empty;
            return validExtensions.Contains(extension);
        }

        private static bool IsAllowedFolderName(string folderName, HashSet<string> validFolderNames)
        {
            if (validFolderNames == null || validFolderNames.Count == 0)
            {
                return true;
            }

            return validFolderNames.Contains(folderName);
        }

        /// <summary>
        /// Joins the segments one at a time with Path.Combine, starting from the local folder path.
        /// </summary>
        private static string BuildPath(string rootPath, string[] pathSegments)
        {
            var path = rootPath;

            foreach (var segment in pathSegments)
            {
                path = Path.Combine(path, segment);
            }

            return path;
        }

        /// <summary>
        /// Trailing separators are trimmed first, so "C:\Data\Recipes\" gives "Recipes" and not an
        /// empty name.
        /// </summary>
        private static string GetZipFolderName(string folderPath)
        {
            return Path.GetFileName(folderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        /// <summary>
        /// Keyed by group description, which the constructor took from the storage group key; a
        /// later duplicate key overwrites an earlier one.
        /// </summary>
        private Dictionary<string, bool> GetSelectedGroupList()
        {
            var selectedGroups = new Dictionary<string, bool>();

            foreach (var group in _settingsItem.Groups)
            {
                selectedGroups[group.Description] = group.IsSelected;
            }

            return selectedGroups;
        }

        /// <summary>
        /// Null or whitespace becomes empty; only backslashes are changed and letter case is kept.
        /// </summary>
        private static string NormalizeZipPath(string path)
        {
            return string.IsNullOrWhiteSpace(path) ? string.Empty : path.Replace('\\', '/');
        }

        /// <summary>
        /// True if the root is fully checked, any group is selected, any folder is fully checked,
        /// or any single file is selected; a root in the mixed (null) state counts only through its
        /// groups.
        /// </summary>
        private bool HasAnySelection()
        {
            if (_settingsItem.IsSelected == true)
            {
                return true;
            }

            if (_settingsItem.Groups.Any(group => group.IsSelected))
            {
                return true;
            }

            return FolderItems.Any(folder => folder.IsFolderSelected == true || folder.Files.Any(file => file.IsSelected));
        }

        /// <summary>
        /// Every message is also logged as a warning, including the success summary.
        /// </summary>
        private void ShowMessage(string message)
        {
            PopupMessage.Show(-1, _messageTitle, message);

            Logger.LogWarning($"Message: {message}");
        }
    }
}
