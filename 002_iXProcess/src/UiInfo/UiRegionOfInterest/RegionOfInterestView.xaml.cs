/*
 * Code-behind for the area-of-interest row view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiRegionOfInterest
{
	public partial class RegionOfInterestView : UserControl
	{
		public RegionOfInterestView()
		{
			InitializeComponent();
		}
	}
}
