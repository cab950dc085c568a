using System.Windows;

namespace iXProcess.UiDiskManagement
{
    /// <summary>
    ///     Interaction logic for UiDiskManagementView.xaml
    /// </summary>
    public partial class UiDiskManagementView : Window
    {
        /// <summary>
        /// Plain view; drive tree and settings are bound by name to the view model.
        /// </summary>
        public UiDiskManagementView()
        {
            this.InitializeComponent();
        }
    }
}
