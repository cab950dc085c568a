using System.Windows;

namespace P1WindowsFoundation.UiMessageBox
{
    using Window = System.Windows.Window;
	/// <summary>
	/// Interaction logic for MessageBoxView.xaml
	/// </summary>
	public partial class MessageBoxView : Window
	{
		/// <summary>
		/// Window for a single message box; its layout and button visibility come from the XAML.
		/// </summary>
		public MessageBoxView()
		{
			InitializeComponent();
		}
	}
}
