using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiTitleBar
{
    /// <summary>
    /// Interaction logic for TitleBarView.xaml
    /// </summary>
    public partial class TitleBarView : UserControl
    {
        /// <summary>
        /// Plain view; the layout binds to TitleBarViewModel and Caliburn actions.
        /// </summary>
        public TitleBarView()
        {
            InitializeComponent();
        }
    }
}
