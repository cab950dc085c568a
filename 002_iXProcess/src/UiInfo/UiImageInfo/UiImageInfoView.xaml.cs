/*
 * Code-behind for a WPF user control; its constructor only calls InitializeComponent, which builds
 * the elements declared in the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiImageInfo
{
    /// <summary>
    /// Interaction logic for UiImageInfoView.xaml
    /// </summary>
    public partial class UiImageInfoView : UserControl
    {
        public UiImageInfoView()
        {
            InitializeComponent();
        }
    }
}
