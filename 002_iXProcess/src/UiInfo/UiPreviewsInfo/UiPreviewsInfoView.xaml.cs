/*
 * Code-behind for the previews info control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiPreviewsInfo
{
	public partial class UiPreviewsInfoView : UserControl
	{
		public UiPreviewsInfoView()
		{
			InitializeComponent();
		}
	}
}
