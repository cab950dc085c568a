using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector;

/// <summary>
/// Interaction logic for TabAIView.xaml
/// </summary>
public partial class TabAIView : UserControl
{
  public TabAIView()
  {
    InitializeComponent();
  }
}
