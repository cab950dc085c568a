using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiMap
{
    /// <summary>
    /// Interaction logic for UiMapView.xaml
    /// </summary>
    public partial class UiMapView : UserControl
    {
        /// <summary>
        /// Map view with overlay controls drawn above the map control by z index.
        /// </summary>
        public UiMapView()
        {
            InitializeComponent();
        }
    }
}
