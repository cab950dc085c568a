/*
 * Code-behind that only loads the view's XAML-defined content.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiProcessImagesInfo
{
    public partial class UiProcessImagesInfoView : UserControl
    {
        public UiProcessImagesInfoView()
        {
            InitializeComponent();
        }
    }
}
