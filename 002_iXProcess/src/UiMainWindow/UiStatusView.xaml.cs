/*
 * Code-behind for the status view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace iXProcess.UiMainWindow
{
	public partial class UiStatusView : UserControl
	{
		public UiStatusView()
		{
			InitializeComponent();
		}
	}
}
