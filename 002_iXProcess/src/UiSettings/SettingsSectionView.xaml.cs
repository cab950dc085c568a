using System.Windows.Controls;

namespace iXProcess.UiSettings;

/// <summary>
/// Interaction logic for SettingsSectionView.xaml
/// </summary>
public partial class SettingsSectionView : UserControl
{
  public SettingsSectionView()
  {
    // Loads the XAML; the Expander forwards SizeChanged to OnSizeChangedEvent.
    InitializeComponent();
  }
}
