using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector;

/// <summary>
/// Interaction logic for TabAreaView.xaml
/// </summary>
public partial class TabAreaView : UserControl
{
  public TabAreaView()
  {
    InitializeComponent();
  }
}
