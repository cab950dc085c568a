using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace iXProcess.UiImageInspector.Tools;

/// <summary>
/// Interaction logic for SettingsLevelsView.xaml
/// </summary>
public partial class SettingsLevelsView : UserControl
{
    /// <summary>
    /// Builds the view defined in SettingsLevelsView.xaml; the OnAuto button is bound by name.
    /// </summary>
    public SettingsLevelsView()
    {
        InitializeComponent();
    }
}
