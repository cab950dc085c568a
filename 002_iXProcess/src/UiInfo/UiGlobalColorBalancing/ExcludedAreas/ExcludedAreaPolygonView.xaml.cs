using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ExcludedAreas;
/// <summary>
/// Interaction logic for ExcludedAreaPolygonView
/// </summary>
public partial class ExcludedAreaPolygonView : UserControl
{
    public ExcludedAreaPolygonView()
    {
        // Loads the XAML-defined layout of the polygon view.
        InitializeComponent();
    }
}
