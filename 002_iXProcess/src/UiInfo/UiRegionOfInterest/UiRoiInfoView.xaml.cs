/*
 * Code-behind for the area-of-interest panel view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiRegionOfInterest
{
    public partial class UiRoiInfoView : UserControl
    {
        public UiRoiInfoView()
        {
            InitializeComponent();
        }
    }
}
