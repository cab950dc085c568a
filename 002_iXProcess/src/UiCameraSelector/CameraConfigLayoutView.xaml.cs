/*
 * Code-behind for the camera configuration layout view; its constructor only loads the
 * XAML-defined content.
 */
using System.Windows.Controls;

namespace iXProcess.UiCameraSelector
{
    /// <summary>
    /// Interaction logic for CameraConfigLayoutView.xaml
    /// </summary>
    public partial class CameraConfigLayoutView : UserControl
    {
        public CameraConfigLayoutView()
        {
            InitializeComponent();
        }
    }
}
