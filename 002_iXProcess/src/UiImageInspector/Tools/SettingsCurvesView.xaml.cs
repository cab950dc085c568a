using System.Windows.Controls;

namespace iXProcess.UiImageInspector.Tools;

/// <summary>
/// Interaction logic for SettingsCurvesView.xaml
/// </summary>
public partial class SettingsCurvesView : UserControl
{
    /// <summary>
    /// Builds the view defined in SettingsCurvesView.xaml; holds no logic of its own.
    /// </summary>
    public SettingsCurvesView()
    {
        InitializeComponent();
    }
}
