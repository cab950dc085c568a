/*
 * Code-behind for the import settings window; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiSettings.ImportExport
{
    /// <summary>
    /// Interaction logic for ImportSettingsView.xaml
    /// </summary>
    public partial class ImportSettingsView : Window
    {
        public ImportSettingsView()
        {
            InitializeComponent();
        }
    }
}
