using System.Windows.Controls;

namespace iXProcess.UiCameraSelector
{
    /// <summary>
    /// Interaction logic for CameraConfigView.xaml
    /// </summary>
    public partial class CameraConfigView : UserControl
    {
        /// <summary>
        /// Hosts one camera's editor; its view model is CameraConfigViewModel.
        /// </summary>
        public CameraConfigView()
        {
            InitializeComponent();
        }
    }
}
