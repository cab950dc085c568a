using System.Windows.Controls;

namespace iXProcess.UiSettings;

/// <summary>
/// Interaction logic for SettingsView.xaml
/// </summary>
public partial class SettingsView : UserControl
{
  public SettingsView()
  {
    // Loads the XAML; the Sections list scrolls vertically only.
    InitializeComponent();
  }
}
