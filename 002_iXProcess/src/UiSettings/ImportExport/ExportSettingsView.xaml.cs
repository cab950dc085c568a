/*
 * Code-behind for the export settings window; it only loads the XAML-defined content.
 */
using System.Windows;

namespace iXProcess.UiSettings.ImportExport
{
    /// <summary>
    /// Interaktionslogik für ExportSettingsView.xaml
    /// </summary>
    public partial class ExportSettingsView : Window
    {
        public ExportSettingsView()
        {
            InitializeComponent();
        }
    }
}
