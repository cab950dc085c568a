using System.Windows.Forms;

namespace P1WindowsFoundation.Window
{
	/// <summary>
	/// necessary because there a bugs with having a messagebox asking for overwrite after a SaveFileDialog. The system needs parent window so here is a hack.
	/// https://stackoverflow.com/questions/34699417/messagebox-doesnt-show-up-when-showing-dialog
	/// </summary>
	public static class ShowFileDialogExtension
	{
		/// <summary>
		/// Hosts the dialog from a hidden, borderless, topmost WPF window so the dialog and its
		/// follow-up message boxes have a parent window.
		/// </summary>
		public static DialogResult ShowFileDialog<T>(this T fileDialog) where T : FileDialog
		{
			System.Windows.Window window = new System.Windows.Window { ResizeMode = System.Windows.ResizeMode.NoResize, WindowStyle = System.Windows.WindowStyle.None, Topmost = true };
			window.Visibility = System.Windows.Visibility.Hidden;
			window.Content = fileDialog;
			DialogResult ret = DialogResult.None;

			window.Loaded += new System.Windows.RoutedEventHandler((s, e) =>
			{
				// Runs in Loaded so the dialog opens while the hidden host window is shown
				// modally; the result is captured for the caller.
				ret = ((CommonDialog)fileDialog).ShowDialog(); // compiler would not allow set fileDialog.ShowDialog directly
				window.Close();
			});
			window.ShowDialog();
			// Closing the host in Loaded after the dialog returns ends the nested modal loop started by
			// ShowDialog.
			window.Close();

			return ret;
		}

	}

}
