using System.Windows.Controls;

namespace iXProcess.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Interaction logic for SettingsBoolView.xaml
    /// Note Label is used instead of TextBlock as a workaround fo allow for tooltips on disabled items (disabled controls wont allow for tooltips)
    /// </summary>
    public partial class SettingsBoolView : UserControl
    {
        public SettingsBoolView()
        {
            InitializeComponent();
        }
    }
}
