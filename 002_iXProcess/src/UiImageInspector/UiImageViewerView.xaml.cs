/*
 * Code-behind for the image viewer window. The constructor only loads the XAML, and the window's
 * behavior is driven by its view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiImageInspector
{
    /// <summary>
    /// Interaction logic for UiImageViewerView.xaml
    /// </summary>
    public partial class UiImageViewerView : Window
    {
        public UiImageViewerView()
        {
            InitializeComponent();
        }
    }
}
