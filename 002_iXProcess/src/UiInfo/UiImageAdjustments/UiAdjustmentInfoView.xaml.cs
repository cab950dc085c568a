/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiImageAdjustments
{
    public partial class UiAdjustmentInfoView : UserControl
    {
        public UiAdjustmentInfoView()
        {
            InitializeComponent();
        }
    }
}
