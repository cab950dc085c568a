/*
 * WPF window used as the busy indicator; its explicit IBusyCursor members forward Show and Close
 * to the window's own methods.
 */
using System.Windows;
using Image = System.Windows.Controls.Image;

namespace P1WindowsFoundation.Window
{
	/// <summary>
	/// Interaction logic for BusyNoCursor.xaml
	/// </summary>
	public partial class BusyNoCursor : System.Windows.Window, IBusyCursor
	{
		public BusyNoCursor()
		{
			InitializeComponent();
		}

		void IBusyCursor.Show()
		{
			Show();
		}

		void IBusyCursor.Close()
		{
			Close();
		}
	}
}
