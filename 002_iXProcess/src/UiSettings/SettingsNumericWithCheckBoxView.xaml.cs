using System.Windows.Controls;

namespace iXProcess.UiSettings;

/// <summary>
/// Interaction logic for SettingsNumericWithCheckBoxView.xaml
/// </summary>
public partial class SettingsNumericWithCheckBoxView : UserControl
{
  public SettingsNumericWithCheckBoxView()
  {
    // Loads the XAML; controls are bound by name convention.
    InitializeComponent();
  }
}
