/*
 * Code-behind for a WPF window that only loads its XAML-defined content when it is constructed.
 */
using System.Windows;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
/// <summary>
/// Interaction logic for ColorBalancingInspectionWindowView.xaml
/// </summary>
public partial class ColorBalancingInspectionWindowView : Window
{
    public ColorBalancingInspectionWindowView()
    {
        InitializeComponent();
    }
}
