using System.Windows.Controls;

namespace iXProcess.UiToolBar
{
    /// <summary>
    /// Interaction logic for ToolBarView.xaml
    /// </summary>
    public partial class ToolBarView : UserControl
    {
        /// <summary>
        /// Constructs the toolbar control from its XAML.
        /// </summary>
        public ToolBarView()
        {
            InitializeComponent();
        }
    }
}
