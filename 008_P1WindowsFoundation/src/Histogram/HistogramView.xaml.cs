/*
 * WPF user control code-behind that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace P1WindowsFoundation.Histogram;
public partial class HistogramView : UserControl
{
    public HistogramView()
    {
        InitializeComponent();
    }
}
