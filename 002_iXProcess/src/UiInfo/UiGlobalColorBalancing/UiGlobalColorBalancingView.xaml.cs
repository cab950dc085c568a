/*
 * Code-behind for the global colour balancing view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing;

public partial class UiGlobalColorBalancingView : UserControl
{
    public UiGlobalColorBalancingView()
    {
        InitializeComponent();
    }
}
