/*
 * Code-behind whose only work is loading the chart's XAML layout in the constructor.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiLineInfo.Charts;

public partial class LineChartView
{
    public LineChartView()
    {
        InitializeComponent();
    }

}
