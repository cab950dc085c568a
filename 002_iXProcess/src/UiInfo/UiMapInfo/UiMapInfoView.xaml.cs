using System.Windows.Controls;

namespace iXProcess.UiInfo.UiMapInfo
{
    /// <summary>
    /// Interaction logic for UiMapInfoView.xaml
    /// </summary>
    public partial class UiMapInfoView : UserControl
    {
        public UiMapInfoView()
        {
            // Loads the XAML; the layer list is a drag source and drop target handled by the view
            // model.
            InitializeComponent();
        }
    }
}
