/*
 * View models for choosing what to take from an archive during import. ImportArchiveEntry pairs a
 * zip entry name with its target path on disk. A file item holds a group of these entries and
 * notes whether any target file already exists. A folder item groups file items under an
 * ExportFolderDefinition and keeps a three-state folder checkbox in step with its files in both
 * directions. Two guard flags stop that two-way syncing from feeding back into itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Caliburn.Micro;

namespace iXProcess.UiSettings.ImportExport;

internal class ImportArchiveEntry
{
    public ImportArchiveEntry(string zipEntryName, string destinationPath)
    {
        ZipEntryName = zipEntryName;
        DestinationPath = destinationPath;
    }

    public string ZipEntryName { get; }
    public string DestinationPath { get; }
}

internal class ImportFileItemViewModel : PropertyChangedBase
{
    private bool _isSelected;

    public ImportFileItemViewModel(
        string fileName,
        bool isSelected,
        bool isDirectory,
        IReadOnlyList<ImportArchiveEntry> entries)
    {
        FileName = fileName;
        IsDirectory = isDirectory;
        Entries = entries;
        IsSelected = isSelected;
        // Checked once with File.Exists at construction, so a file created or deleted later is not
        // reflected.
        HasExistingTarget = Entries.Any(item => File.Exists(item.DestinationPath));
    }

    public string FileName { get; }
    public bool IsDirectory { get; }
    public IReadOnlyList<ImportArchiveEntry> Entries { get; }
    public bool HasExistingTarget { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => Set(ref _isSelected, value);
    }
}

internal class ImportFolderItemViewModel : PropertyChangedBase
{
    private bool? _isFolderSelected;
    private bool _isUpdatingFromFiles;
    private bool _isUpdatingFromFolder;

    public ImportFolderItemViewModel(ExportFolderDefinition definition)
    {
        Definition = definition;
        Description = definition.Description;
        _isFolderSelected = Definition.IsSelectedByDefault;
    }

    public ExportFolderDefinition Definition { get; }
    public string Description { get; }
    public BindableCollection<ImportFileItemViewModel> Files { get; } = new();

    public bool HasExistingTargets => Files.Any(item => item.HasExistingTarget);

    public bool? IsFolderSelected
    {
        get => _isFolderSelected;
        set
        {
            // A null from the user, such as a three-state checkbox cycling to indeterminate,
            // becomes the inverse of the current state: null or false becomes true, and true
            // becomes false.
            var newValue = value;
            if (!_isUpdatingFromFiles && newValue == null)
            {
                newValue = !(_isFolderSelected ?? false);
            }

            // An unchanged value, or one that came from the files, does not push back down to the
            // files.
            if (!Set(ref _isFolderSelected, newValue) || _isUpdatingFromFiles)
            {
                return;
            }

            if (newValue == null)
            {
                return;
            }

            // The flag keeps each file's change event from recomputing the folder state while the
            // loop is still running.
            _isUpdatingFromFolder = true;
            foreach (var fileItem in Files)
            {
                fileItem.IsSelected = newValue.Value;
            }
            _isUpdatingFromFolder = false;
        }
    }

    public void AddFileItem(ImportFileItemViewModel fileItem)
    {
        Files.Add(fileItem);
        fileItem.PropertyChanged += OnFilePropertyChanged;
        NotifyOfPropertyChange(nameof(HasExistingTargets));
        UpdateFolderSelectionFromFiles();
    }

    private void OnFilePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_isUpdatingFromFolder || e.PropertyName != nameof(ImportFileItemViewModel.IsSelected))
        {
            return;
        }

        UpdateFolderSelectionFromFiles();
    }

    /// <summary>
    /// Example: with three files and two ticked, the folder state is null; ticking the third makes
    /// it true; an empty folder is false.
    /// </summary>
    private void UpdateFolderSelectionFromFiles()
    {
        _isUpdatingFromFiles = true;

        if (Files.Count == 0 || Files.All(item => !item.IsSelected))
        {
            IsFolderSelected = false;
        }
        else if (Files.All(item => item.IsSelected))
        {
            IsFolderSelected = true;
        }
        else
        {
            IsFolderSelected = null;
        }

        _isUpdatingFromFiles = false;
    }
}
