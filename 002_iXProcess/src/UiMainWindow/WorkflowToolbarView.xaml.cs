/*
 * Code-behind for the workflow toolbar view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace iXProcess.UiMainWindow
{
	public partial class WorkflowToolbarView : UserControl
	{
		public WorkflowToolbarView()
		{
			InitializeComponent();
		}
	}
}
