/*
 * Code-behind for the import/export window; it only loads the XAML-defined content.
 */
using System.Windows;

namespace iXProcess.UiSettings.ImportExport
{
    /// <summary>
    /// Interaktionslogik für ImportExportView.xaml
    /// </summary>
    public partial class ImportExportView : Window
    {
        public ImportExportView()
        {
            InitializeComponent();
        }
    }
}
