/*
 * Represents one map file row: a file name fixed at construction and an `IsChecked` flag that
 * notifies through `Set`. `EditMapsWindowViewModel.OnClearSelected` removes the checked rows.
 * `IsEnabled` is a plain property that raises no notification.
 */
using Caliburn.Micro;
using ObvoNo.Model;
using P1WindowsFoundation.ProjectLog;
using System.Runtime.CompilerServices;
using static ObvoNo.Model.IProjectFileValidator;

namespace iXProcess.UiProject;
internal class MapSourceItem : PropertyChangedBase
{
    public bool IsEnabled { get; set; } = true;

    private bool _isSelected;
    public MapSourceItem(string mapItem)
    {
        FileName = mapItem;
    }
    public string FileName { get; }
    public bool IsChecked
    {
        get { return _isSelected; }
        set
        {
            Set(ref _isSelected, value, nameof(IsChecked));
        }
    }

}
