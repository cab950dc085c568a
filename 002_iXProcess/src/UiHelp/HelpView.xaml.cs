using System.Windows.Controls;

namespace iXProcess.UiHelp
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : UserControl
    {
        /// <summary>
        /// Builds the view defined in HelpView.xaml; holds no logic of its own.
        /// </summary>
        public HelpView()
        {
            InitializeComponent();
        }
    }
}
