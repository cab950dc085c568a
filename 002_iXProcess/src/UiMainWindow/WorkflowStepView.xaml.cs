/*
 * Code-behind for the workflow step view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiMainWindow
{
	public partial class WorkflowStepView : UserControl
	{
		public WorkflowStepView()
		{
			InitializeComponent();
		}
	}
}
