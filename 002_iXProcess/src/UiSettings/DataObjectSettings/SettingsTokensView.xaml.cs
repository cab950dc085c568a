using System.Windows.Controls;

// Ignore Spelling: Converter

namespace iXProcess.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Interaction logic for SettingsTokensView.xaml
    /// </summary>
    public partial class SettingsTokensView : UserControl
    {
        public SettingsTokensView()
        {
            InitializeComponent();
        }
    }
}
