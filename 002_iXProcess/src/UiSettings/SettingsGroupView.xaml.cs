using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace iXProcess.UiSettings;

/// <summary>
/// Interaction logic for SettingsGroupView.xaml
/// </summary>
public partial class SettingsGroupView : UserControl
{
    /// <summary>
    /// Layout is in XAML; bound to SettingsGroupViewModel.
    /// </summary>
    public SettingsGroupView()
    {
        InitializeComponent();
    }
}
