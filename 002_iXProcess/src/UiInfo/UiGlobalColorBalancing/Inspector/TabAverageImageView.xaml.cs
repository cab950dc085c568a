/*
 * Code-behind for the average image tab's WPF control; it only loads the XAML layout.
 */
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
  public partial class TabAverageImageView : UserControl
  {
    public TabAverageImageView()
    {
      InitializeComponent();
    }
  }
}
