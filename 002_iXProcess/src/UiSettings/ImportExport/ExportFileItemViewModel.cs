/*
 * Wraps one export choice, either a single directory path or a group of file paths that share a
 * base name, with a display name and a selection flag that raises change notifications.
 */
using Caliburn.Micro;
using System.IO;

namespace iXProcess.UiSettings.ImportExport;

/// <summary>
/// ViewModel describing a file or folder which the user can choose to export
/// </summary>
internal class ExportFileItemViewModel : PropertyChangedBase
{
  public ExportFileItemViewModel(IEnumerable<string> itemPaths, bool isDirectory, bool isSelected)
  {
    // Duplicate paths are dropped and a null input becomes an empty list, so ItemPaths is never
    // null.
    var paths = itemPaths?.Distinct().ToList() ?? new List<string>();
    ItemPaths = paths;
    IsDirectory = isDirectory;

    var representativePath = paths.FirstOrDefault() ?? string.Empty;
    FileName = isDirectory ?  Path.GetFileName(representativePath) : Path.GetFileNameWithoutExtension(representativePath);
    _isSelected = isSelected;
  }

  public IReadOnlyList<string> ItemPaths { get; }

  public string ItemPath => ItemPaths.FirstOrDefault()!;

  public bool IsDirectory { get; }

  public string FileName { get; }

  private bool _isSelected;
  public bool IsSelected
  {
    get => _isSelected;
    set => Set(ref _isSelected, value);
  }
}
