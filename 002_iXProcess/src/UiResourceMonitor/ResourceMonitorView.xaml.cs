using System.Windows.Controls;

namespace iXProcess.UiResourceMonitor
{
    /// <summary>
    /// Interaction logic for ResourceMonitorView.xaml
    /// </summary>
    public partial class ResourceMonitorView : UserControl
    {
        /// <summary>
        /// Empty placeholder view with no content of its own.
        /// </summary>
        public ResourceMonitorView()
        {
            InitializeComponent();
        }
    }
}
