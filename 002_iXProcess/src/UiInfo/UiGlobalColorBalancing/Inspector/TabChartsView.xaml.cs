/*
 * Code-behind for the charts tab's WPF control; it only loads its layout.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
  public partial class TabChartsView : UserControl
  {
    public TabChartsView()
    {
      InitializeComponent();
    }
  }
}
