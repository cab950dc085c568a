/*
 * A user control's code-behind plus its view model, which wraps one ISegment and places it in a
 * five-column grid by its Index. OnToggle raises Toggled with the wrapped segment so a listener
 * can act on that segment.
 */
using System.Windows.Controls;
using P1WindowsFoundation.FileNameBuilder.Segments;

namespace iXProcess.UiInfo.UiProcessImagesInfo.ImageFilename;

public partial class FileNameBuildingBlockView : UserControl
{
    public FileNameBuildingBlockView()
    {
        InitializeComponent();
    }
}

internal class FileNameBuildingBlockViewModel : Caliburn.Micro.Screen
{
    private int _index;

    public FileNameBuildingBlockViewModel(ISegment model)
    {
        Model = model;
    }

    public void OnToggle()
    {
        Toggled?.Invoke(Model);
    }

    public event Action<ISegment> Toggled;

    public ISegment Model { get; }
    public string ToolTip => Model.ToolTip;

    public int Index
    {
        get => _index;
        set
        {
            // Equal values return early, so no change notifications fire for them.
            if (value == _index)
            {
                return;
            }

            _index = value;
            NotifyOfPropertyChange(nameof(Index));
            NotifyOfPropertyChange(nameof(GridRow));
            NotifyOfPropertyChange(nameof(GridColumn));
        }
    }

    /// <summary>
    /// Row and column come from the index at five cells per row: index 7 gives row 1, column 2.
    /// </summary>
    public int GridRow => Index / 5;
    public int GridColumn => Index % 5;
}
