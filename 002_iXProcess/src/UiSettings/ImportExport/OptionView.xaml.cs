using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiSettings.ImportExport
{
    /// <summary>
    /// Interaction logic for OptionView.xaml
    /// </summary>
    public partial class OptionView : UserControl
    {
        public OptionView()
        {
            // Builds the controls declared in the XAML; must run before any named element is used.
            InitializeComponent();
        }
    }
}
