/*
 * Code-behind that only loads its XAML layout in the constructor; all behaviour comes from the
 * bound view model.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace iXProcess.UiSettings;

/// <summary>
/// Interaction logic for SettingsConvertedNumericWithCheckBoxView.xaml
/// </summary>
public partial class SettingsConvertedNumericWithCheckBoxView : UserControl
{
    public SettingsConvertedNumericWithCheckBoxView()
    {
        InitializeComponent();
    }
}
