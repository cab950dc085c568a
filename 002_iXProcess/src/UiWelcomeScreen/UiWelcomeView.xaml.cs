using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiWelcomeScreen
{
    /// <summary>
    /// Interaction logic for UiWelcomeView.xaml
    /// </summary>
    public partial class UiWelcomeView : Window
    {
        /// <summary>
        /// Constructs the welcome window from its XAML.
        /// </summary>
        public UiWelcomeView()
        {
            InitializeComponent();
        }
    }
}
