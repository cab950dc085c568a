/*
 * Code-behind for the chart control; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing;

public partial class ChartView : UserControl
{
    public ChartView()
    {
        InitializeComponent();
    }
}
