// Stands in for WindowsAPICodePack's CommonOpenFileDialog: hands on to WPF's own OpenFileDialog and
// OpenFolderDialog (Microsoft.Win32).
using Microsoft.Win32;

namespace WindowsAPICodePack.Dialogs;

public enum CommonFileDialogResult
{
    None,
    Ok,
    Cancel
}

public class CommonOpenFileDialog
{
    public string Title { get; set; }
    public bool IsFolderPicker { get; set; }
    public bool Multiselect { get; set; }
    public string InitialDirectory { get; set; }
    public string DefaultDirectory { get; set; }
    public string FileName => FileNames.FirstOrDefault();
    public IEnumerable<string> FileNames { get; private set; } = Array.Empty<string>();

    public CommonFileDialogResult ShowDialog()
    {
        CommonItemDialog dialog = IsFolderPicker
            ? new OpenFolderDialog { Multiselect = Multiselect }
            : new OpenFileDialog { Multiselect = Multiselect };
        dialog.Title = Title;
        dialog.InitialDirectory = InitialDirectory;
        dialog.DefaultDirectory = DefaultDirectory;
        if (dialog.ShowDialog() != true) return CommonFileDialogResult.Cancel;
        FileNames = dialog is OpenFolderDialog folder ? folder.FolderNames : ((OpenFileDialog)dialog).FileNames;
        return CommonFileDialogResult.Ok;
    }
}
