/*
 * Code-behind for a WPF user control whose layout is defined in XAML.
 */
using System.Windows.Controls;

namespace iXProcess.UiProject.Info
{
  public partial class InfoView : UserControl
  {
    public InfoView()
    {
      InitializeComponent();
    }
  }
}
