/*
 * Code-behind for the progress window; its cancel handler passes the clicked button's DataContext
 * to the view model's OnCancelJobGroup.
 */
using System.Windows;
using System.Windows.Controls;

namespace P1WindowsFoundation.UiProgressBarDialog.Apartment
{
	/// <summary>
	/// Interaction logic for ProgressView.xaml
	/// </summary>
	public partial class ProgressView : System.Windows.Window
	{
		public ProgressView()
		{
			InitializeComponent();
		}

		private void OnCancelClicked(object sender, RoutedEventArgs e)
		{
			ProgressViewModel? model = DataContext as ProgressViewModel;
			Button? button = sender as Button;
			// Does nothing if the window's DataContext isn't a ProgressViewModel or the sender
			// isn't a Button.
			if (model != null && button != null)
			{
				model.OnCancelJobGroup(button.DataContext);
			}
		}
	}
}
