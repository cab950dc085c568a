using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiHelp
{
    /// <summary>
    /// Interaction logic for UiHelpView.xaml
    /// </summary>
    public partial class UiHelpView : Window
    {
        /// <summary>
        /// Builds the window defined in UiHelpView.xaml; holds no logic of its own.
        /// </summary>
        public UiHelpView()
        {
            InitializeComponent();
        }
    }
}
