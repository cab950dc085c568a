using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancing;
/// <summary>
/// Interaction logic for Icons
/// </summary>
public partial class Icons : UserControl
{
    public Icons()
    {
        // Loads the XAML-defined icon layout.
        InitializeComponent();
    }
}
