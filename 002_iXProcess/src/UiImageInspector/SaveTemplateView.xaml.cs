/*
 * Code-behind for the save-template dialog window. Its constructor only loads the layout defined
 * in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiImageInspector
{
    /// <summary>
    /// Interaction logic for SaveTemplateView.xaml
    /// </summary>
    public partial class SaveTemplateView : Window
    {
        public SaveTemplateView()
        {
            InitializeComponent();
        }
    }
}
