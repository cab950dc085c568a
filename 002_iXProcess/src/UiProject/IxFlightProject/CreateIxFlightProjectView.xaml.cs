/*
 * Code-behind for the create-flight-project view that only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiProject.IxFlightProject
{
	/// <summary>
	/// Interaction logic for CreateIxFlightProjectView.xaml
	/// </summary>
	public partial class CreateIxFlightProjectView : UserControl
	{
		public CreateIxFlightProjectView()
		{
			this.InitializeComponent();
		}
	}
}
