/*
 * Code-behind for the numeric settings view; its constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using DalveRix.DataEvents;
using System.Windows.Controls;

namespace iXProcess.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Interaction logic for SettingsNumericView.xaml
    /// </summary>
    public partial class SettingsNumericView : UserControl
    {
        public SettingsNumericView()
        {
            InitializeComponent();
        }
    }
}
