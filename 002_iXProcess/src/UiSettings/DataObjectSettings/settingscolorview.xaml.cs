/*
 * Code-behind for the colour settings view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace iXProcess.UiSettings.DataObjectSettings
{
    public partial class SettingsColorView : UserControl
    {
        public SettingsColorView()
        {
            InitializeComponent();
        }
    }
}
