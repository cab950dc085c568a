using System.Windows.Controls;

namespace iXProcess.UiImageInspector.Tools;

/// <summary>
/// Interaction logic for LevelsToolView.xaml
/// </summary>
public partial class LevelsToolView : UserControl
{
    /// <summary>
    /// Layout is in XAML; names bind by Caliburn convention.
    /// </summary>
    public LevelsToolView()
    {
        InitializeComponent();
    }
}
