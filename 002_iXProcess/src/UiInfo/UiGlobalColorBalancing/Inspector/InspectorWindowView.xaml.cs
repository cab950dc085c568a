using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector;

/// <summary>
/// Interaction logic for InspectorWindowView.xaml
/// </summary>
public partial class InspectorWindowView : Window
{
  public InspectorWindowView()
  {
    InitializeComponent();
  }
}
