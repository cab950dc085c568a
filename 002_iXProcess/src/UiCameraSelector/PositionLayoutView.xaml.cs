using System.Windows.Controls;

namespace iXProcess.UiCameraSelector
{
    /// <summary>
    /// Interaction logic for PositionLayoutView.xaml
    /// </summary>
    public partial class PositionLayoutView : UserControl
    {
        /// <summary>
        /// Hosts one direction group; its view model is PositionLayoutViewModel.
        /// </summary>
        public PositionLayoutView()
        {
            InitializeComponent();
        }
    }
}
