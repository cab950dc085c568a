/*
 * Code-behind window for the folder path dialog; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using P1WindowsFoundation.UiCommon;

namespace iXProcess.UiDiskManagement
{
    /// <summary>
    /// Interaction logic for FolderPathDialogView.xaml
    /// </summary>
    public partial class FolderPathDialogView : Window
    {
        public FolderPathDialogView()
        {
            this.InitializeComponent();
        }
    }
}
