/*
 * Code-behind for the image info window; it only loads its XAML content, and the window's
 * behaviour lives in UiImageInfoWindowViewModel.
 */
using Caliburn.Micro;
using iXProcess.ImageAdjustment;
using System.Windows;
using System.Windows.Controls;
using iXProcess.Project;
using iXProcess.UiMainWindow;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;

namespace iXProcess.UiInfo.UiImageInfo
{
    /// <summary>
    /// Interaction logic for UiImageInfoWindowView.xaml
    /// </summary>
    public partial class UiImageInfoWindowView : Window
    {
        public UiImageInfoWindowView()
        {
            InitializeComponent();
        }
    }
}
