using System.Windows.Controls;

namespace iXProcess.UiSettings.GlobalSettings
{
    /// <summary>
    /// Interaction logic for UiMainView.xaml
    /// </summary>
    public partial class UiMainView : UserControl
    {
        public UiMainView()
        {
            InitializeComponent();
        }
    }
}
