/*
 * Code-behind for the camera entry control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace iXProcess.UiGainMapGenerator
{
    public partial class CameraView : UserControl
    {
        public CameraView()
        {
            InitializeComponent();
        }
    }
}
