/*
 * Code-behind for the global settings window; the constructor only builds the XAML-defined content
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiSettings.GlobalSettings
{
    /// <summary>
    /// Interaction logic for GlobalSettingsView.xaml
    /// </summary>
    public partial class GlobalSettingsView : Window
    {
        public GlobalSettingsView()
        {
            InitializeComponent();
        }

    }
}
