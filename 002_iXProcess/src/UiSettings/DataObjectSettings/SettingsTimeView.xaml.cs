/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout.
 */
using DalveRix.DataObjects;
using System.Windows.Controls;
using System.Windows;

namespace iXProcess.UiSettings.DataObjectSettings;

/// <summary>
/// Interaction logic for SettingsTimeView.xaml
/// </summary>
public partial class SettingsTimeView : UserControl
{
    public SettingsTimeView()
    {
        InitializeComponent();
    }
}
