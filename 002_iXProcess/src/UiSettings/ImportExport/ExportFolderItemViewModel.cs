/*
 * Builds one folder node of the export tree. It lists the folder's top-level files, merged by base
 * name, and optionally its immediate subfolders, after filtering them by extension or folder name.
 * A tri-state folder check and the item checks stay in sync: setting the folder pushes its value
 * to every item, and any item change recomputes the folder as true, false or null for mixed. Two
 * guard flags keep these updates from feeding back into each other.
 */
using Caliburn.Micro;
using System.ComponentModel;
using System.IO;

namespace iXProcess.UiSettings.ImportExport;

/// <summary>
/// ViewModel describing a folder in the export folder tree view. A folder can contain zero or more
/// files which can be individually selected for export.
/// </summary>
internal class ExportFolderItemViewModel : PropertyChangedBase
{
  /// <summary>
  /// Files or directories directly inside this folder that can be selected individually for export.
  /// </summary>
  public BindableCollection<ExportFileItemViewModel> Files { get; } = new();

  public ExportFolderItemViewModel(
    string folderPath,
    string? description,
    bool isSelected,
    bool includeSubdirectories,
    IEnumerable<string>? validExtensions,
    IEnumerable<string>? validFolderNames,
    bool includeSubdirectoriesBySelectedFileNamePrefixes)
  {
    FolderPath = folderPath;
    Description = description!;
    _isFolderSelected = isSelected;
    IncludeSubdirectories = includeSubdirectories;
    IncludeSubdirectoriesBySelectedFileNamePrefixes = includeSubdirectoriesBySelectedFileNamePrefixes;
    ValidExtensions = new HashSet<string>(
      (validExtensions ?? Enumerable.Empty<string>())
        .Select(NormalizeExtension));
    ValidFolderNames = new HashSet<string>(
      validFolderNames ?? Enumerable.Empty<string>(),
      StringComparer.OrdinalIgnoreCase);

    // A missing folder leaves Files empty, so the folder starts unchecked even if isSelected is
    // true.
    if (Directory.Exists(folderPath))
    {
      // Files are grouped ignoring case, so "Job1.xml" and "job1.dat" become one item whose paths
      // are sorted by extension.
      var validGroups = Directory.GetFiles(folderPath, "*", SearchOption.TopDirectoryOnly)
        .Where(IsAllowedFile)
        .GroupBy(path => Path.GetFileNameWithoutExtension(path), StringComparer.OrdinalIgnoreCase)
        .OrderBy(group => group.Key);

      foreach (var group in validGroups)
      {
        var addFilesWithSameName = new ExportFileItemViewModel(group.OrderBy(Path.GetExtension), false, isSelected);
        addFilesWithSameName.PropertyChanged += OnFilePropertyChanged;
        Files.Add(addFilesWithSameName);
      }

      if (IncludeSubdirectories)
      {
        foreach (var directory in Directory.GetDirectories(folderPath, "*", SearchOption.TopDirectoryOnly)
          .Where(IsAllowedFolder)
          .OrderBy(Path.GetFileName))
        {
          var addFolder = new ExportFileItemViewModel(new[] { directory }, true, isSelected);
          addFolder.PropertyChanged += OnFilePropertyChanged;
          Files.Add(addFolder);
        }
      }
    }

    UpdateFolderSelectionFromFiles();
  }

  /// <summary>
  /// File-system path of this folder (same semantics as <see cref="ExportFolderDefinition.FolderPath"/>).
  /// </summary>
  public string FolderPath { get; }

  public string Description { get; }

  public bool IncludeSubdirectories { get; }

  public bool IncludeSubdirectoriesBySelectedFileNamePrefixes { get; }

  public HashSet<string> ValidExtensions { get; }

  public HashSet<string> ValidFolderNames { get; }


  private bool? _isFolderSelected;
  /// <summary>
  /// Set while the folder is derived from its items, so null is stored as is and nothing is pushed
  /// down.
  /// </summary>
  private bool _isUpdatingFromFiles;
  /// <summary>
  /// Set while pushing a value to the items, so their change events do not recompute the folder
  /// once per item.
  /// </summary>
  private bool _isUpdatingFromFolder;

  public bool? IsFolderSelected
  {
    get => _isFolderSelected;

    set
    {
      var newValue = value;

      // A null from outside becomes the negation of the current value: true turns false, and a
      // mixed (null) folder turns true.
      if (!_isUpdatingFromFiles && !value.HasValue)
      {
        newValue= !_isFolderSelected.GetValueOrDefault();
      }

      // No push when the value is unchanged or came from the items, which already hold that state.
      if (!Set(ref _isFolderSelected, newValue) || _isUpdatingFromFiles)
      {
        return;
      }

      if (!newValue.HasValue)
        return;

      var isChecked = newValue.Value;
      _isUpdatingFromFolder = true;
      foreach (var item in Files)
      {
        item.IsSelected = isChecked;
      }
      _isUpdatingFromFolder = false;
    }
  }

  /// <summary>
  /// Selects all file and sub-folder items (same as setting "check all" for this tree).
  /// </summary>
  public void CheckAllFiles() => IsFolderSelected = true;

  /// <summary>
  /// Clears all file and sub-folder selections.
  /// </summary>
  public void UncheckAllFiles() => IsFolderSelected = false;

  private void OnFilePropertyChanged(object? sender, PropertyChangedEventArgs e)
  {
    if (_isUpdatingFromFolder || e.PropertyName != nameof(ExportFileItemViewModel.IsSelected))
      return;

    UpdateFolderSelectionFromFiles();
  }

  private void UpdateFolderSelectionFromFiles()
  {
    _isUpdatingFromFiles = true;

    // An empty folder counts as unchecked; 2 of 3 items selected reaches the last branch and gives
    // null.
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
      IsFolderSelected = default;
    }

    _isUpdatingFromFiles = false;
  }

  private static string NormalizeExtension(string extension)
  {
    if (string.IsNullOrWhiteSpace(extension))
      return string.Empty;

    var normalized = extension.Trim();
    if (!normalized.StartsWith("."))
      normalized = "." + normalized;

    return normalized.ToLowerInvariant();
  }

  private bool IsAllowedFile(string filePath)
  {
    if (ValidExtensions.Count == 0)
      return true;

    // Lowercased to match the normalized set; a file without an extension yields "" and passes
    // only if a blank extension was listed.
    var extension = Path.GetExtension(filePath)?.ToLowerInvariant() ?? string.Empty;
    return ValidExtensions.Contains(extension);
  }

  private bool IsAllowedFolder(string folderPath)
  {
    if (ValidFolderNames.Count == 0)
      return true;

    // Trailing separators are trimmed so GetFileName returns the last folder name instead of an
    // empty string.
    var folderName = Path.GetFileName(folderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
    return !string.IsNullOrWhiteSpace(folderName) && ValidFolderNames.Contains(folderName);
  }


}
