using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector;

/// <summary>
/// Interaction logic for TabImageView.xaml
/// </summary>
public partial class TabImageView : UserControl
{
  /// <summary>
  /// Builds the histogram and the X and Y intensity canvases that the view model draws into by
  /// name.
  /// </summary>
  public TabImageView() {
    InitializeComponent();
  }
}
