/*
 * Code-behind for the EO format window that only loads the content defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiEoFormatEditor
{
    /// <summary>
    /// Interaction logic for EoFormatWindowView.xaml
    /// </summary>
    public partial class EoFormatWindowView : Window
    {
        public EoFormatWindowView()
        {
            InitializeComponent();
        }

    }
}
