/*
 * Holds the fixed settings for one exportable source folder: its path, label, default selection,
 * whether subfolders are offered, and filters for file extensions and folder names. Extensions are
 * stored normalized so lookups compare them directly, while folder names are matched ignoring
 * case.
 */
namespace iXProcess.UiSettings.ImportExport;

/// <summary>
/// Defines one logical source folder that can be exported together with any matching files.
/// </summary>
internal class ExportFolderDefinition
{
  public ExportFolderDefinition(
    string folderPath,
    string description,
    bool isSelectedByDefault,
    bool includeSubdirectories,
    IEnumerable<string>? validExtensions = null,
    IEnumerable<string>? validFolderNames = null,
    bool includeSubdirectoriesBySelectedFileNamePrefixes = false)
  {
    FolderPath = folderPath;
    Description = description;
    IsSelectedByDefault = isSelectedByDefault;
    IncludeSubdirectories = includeSubdirectories;
    IncludeSubdirectoriesBySelectedFileNamePrefixes = includeSubdirectoriesBySelectedFileNamePrefixes;
    // No case-insensitive comparer is needed here because NormalizeExtension already lowercases
    // each entry; "XML", ".xml" and " .Xml " all become ".xml".
    ValidExtensions = new HashSet<string>(
      (validExtensions ?? Enumerable.Empty<string>())
        .Select(NormalizeExtension));
    ValidFolderNames = new HashSet<string>(
      validFolderNames ?? Enumerable.Empty<string>(),
      StringComparer.OrdinalIgnoreCase);
  }

  public string FolderPath { get; }

  public string Description { get; }

  public bool IncludeSubdirectories { get; }

  public bool IncludeSubdirectoriesBySelectedFileNamePrefixes { get; }

  public HashSet<string> ValidExtensions { get; }

  public HashSet<string> ValidFolderNames { get; }

  public bool IsSelectedByDefault { get; }

  private static string NormalizeExtension(string extension)
  {
    if (string.IsNullOrWhiteSpace(extension))
      return string.Empty;

    var normalized = extension.Trim();
    if (!normalized.StartsWith("."))
      normalized = "." + normalized;

    return normalized.ToLowerInvariant();
  }
}
