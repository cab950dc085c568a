/*
 * Code-behind for a user control; the constructor only loads its XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace iXProcess.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Interaction logic for SettingsButtonView.xaml
    /// </summary>
    public partial class SettingsButtonView : UserControl
    {
        public SettingsButtonView()
        {
            InitializeComponent();
        }
    }
}
