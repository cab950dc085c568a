/*
 * WPF user control code-behind that only loads its XAML-declared content when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Interaction logic for SettingsConvertedNumericView.xaml
    /// </summary>

    public partial class SettingsConvertedNumericView : UserControl
    {
       
        public SettingsConvertedNumericView()
        {
            // Without this call, the markup's elements and named fields stay unset.
            InitializeComponent();
        }
    }
}
