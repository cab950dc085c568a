/*
 * Code-behind for the project settings control; the constructor only builds the XAML-defined
 * content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiSettings.GlobalSettings
{
    /// <summary>
    /// Interaction logic for ProjectSettingsView.xaml
    /// </summary>
    public partial class ProjectSettingsView : UserControl
    {
        public ProjectSettingsView()
        {
            InitializeComponent();
        }
    }
}
