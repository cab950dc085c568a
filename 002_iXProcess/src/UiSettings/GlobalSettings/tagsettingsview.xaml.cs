using System.Windows.Controls;

namespace iXProcess.UiSettings.GlobalSettings
{
    /// <summary>
    /// Interaction logic for TagSettingsView.xaml
    /// </summary>
    public partial class TagSettingsView : UserControl
    {
        public TagSettingsView()
        {
            InitializeComponent();
        }
    }
}
