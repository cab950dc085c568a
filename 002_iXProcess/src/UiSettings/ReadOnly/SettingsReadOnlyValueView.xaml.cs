using System.Windows.Controls;

namespace iXProcess.UiSettings.ReadOnly;

/// <summary>
/// Interaction logic for SettingsReadOnlyValueView.xaml
/// </summary>
public partial class SettingsReadOnlyValueView : UserControl
{
  public SettingsReadOnlyValueView()
  {
    // Loads the XAML; the value TextBox is read-only.
    InitializeComponent();
  }
}
