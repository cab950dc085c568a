/*
 * Code-behind for the calibration editor window, whose constructor only loads the content defined
 * in its XAML through InitializeComponent.
 */
using P1WindowsFoundation.UiCommon;
using System.Windows;
using System.Windows.Interop;

namespace iXProcess.UiInfo.UiProcessImagesInfo.CalibrationEditor
{
    /// <summary>
    /// Interaction logic for CalibrationEditorWindowView.xaml
    /// </summary>
    public partial class CalibrationEditorWindowView : Window
    {
        public CalibrationEditorWindowView()
        {
            InitializeComponent();
        }
    }
}
