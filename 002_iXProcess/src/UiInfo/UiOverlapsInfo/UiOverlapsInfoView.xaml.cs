using System.Windows.Controls;

namespace iXProcess.UiInfo.UiOverlapsInfo
{
    /// <summary>
    /// Interaction logic for UiOverlapsInfoView.xaml
    /// </summary>
    public partial class UiOverlapsInfoView : UserControl
    {
        /// <summary>
        /// Bindings come from the XAML by name: SettingsViewModel, InfoText and Overlaps.
        /// </summary>
        public UiOverlapsInfoView()
        {
            InitializeComponent();
        }
    }
}
