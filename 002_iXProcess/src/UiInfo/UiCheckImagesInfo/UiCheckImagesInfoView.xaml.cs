/*
 * Code-behind that only loads the check-images info view's markup.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiCheckImagesInfo
{
    public partial class UiCheckImagesInfoView : UserControl
    {
        public UiCheckImagesInfoView()
        {
            InitializeComponent();
        }
    }
}
