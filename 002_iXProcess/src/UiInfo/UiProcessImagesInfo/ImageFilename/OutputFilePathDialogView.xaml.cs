/*
 * Code-behind for the output file path dialog window, whose constructor only loads its XAML
 * content; the dialog's view model drives its behaviour.
 */
using P1WindowsFoundation.UiCommon;
using System.Windows;
using System.Windows.Interop;

namespace iXProcess.UiInfo.UiProcessImagesInfo.ImageFilename
{
    /// <summary>
    /// Interaktionslogik für OutputFilePathDialogView.xaml
    /// </summary>
    public partial class OutputFilePathDialogView : Window
    {
        public OutputFilePathDialogView()
        {
            InitializeComponent();
        }
    }
}
