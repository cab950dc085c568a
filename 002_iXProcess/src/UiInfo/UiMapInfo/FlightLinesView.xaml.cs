/*
 * Code-behind for the flight lines user control; its constructor only loads the XAML-defined
 * component tree.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiMapInfo
{
    /// <summary>
    /// Interaction logic for FlightLinesView.xaml
    /// </summary>
    public partial class FlightLinesView : UserControl
    {
        public FlightLinesView()
        {
            InitializeComponent();
        }
    }
}
