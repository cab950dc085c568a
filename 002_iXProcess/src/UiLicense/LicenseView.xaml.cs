using System.Windows;
using System.Windows.Controls;


namespace iXProcess.UiLicense
{
    /// <summary>
    /// Interaction logic for LicenseView.xaml
    /// </summary>
    public partial class LicenseView : Window
    {
        /// <summary>
        /// Code-behind only builds the XAML tree; Caliburn.Micro binds named elements and actions
        /// to LicenseViewModel.
        /// </summary>
        public LicenseView()
        {
            InitializeComponent();
        }
    }
}
