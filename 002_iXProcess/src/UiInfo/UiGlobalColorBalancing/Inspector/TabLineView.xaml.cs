using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector;

/// <summary>
/// Interaction logic for TabLineView.xaml
/// </summary>
public partial class TabLineView : UserControl
{
  /// <summary>
  /// The view has a single canvas named Canvas.
  /// </summary>
  public TabLineView() {
    InitializeComponent();
  }
}
