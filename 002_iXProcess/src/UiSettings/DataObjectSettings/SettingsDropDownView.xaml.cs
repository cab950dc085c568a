/*
 * Code-behind for the drop-down settings view; its constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using DalveRix.DataEvents;
using System.Windows.Controls;

namespace iXProcess.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Interaction logic for SettingsDropDownView.xaml
    /// </summary>
    public partial class SettingsDropDownView : UserControl
    {
        public SettingsDropDownView()
        {
            InitializeComponent();
        }
    }
}
