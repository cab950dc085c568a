/*
 * Code-behind for the position info control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiPositionInfo
{
	public partial class UiPositionInfoView : UserControl
	{
		public UiPositionInfoView()
		{
			InitializeComponent();
		}
	}
}
