using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiMapInfo
{
    /// <summary>
    /// Interaction logic for MapLayerView.xaml
    /// </summary>
    public partial class MapLayerView : UserControl
    {
        public MapLayerView()
        {
            // Loads the XAML so the check box and title bind to the layer.
            InitializeComponent();
        }
    }
}
