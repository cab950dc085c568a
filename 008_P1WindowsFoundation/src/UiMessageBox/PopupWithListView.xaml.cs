using System.Windows.Controls;

namespace P1WindowsFoundation.UiMessageBox
{
	/// <summary>
	/// Interaction logic for PopupWithListView.xaml
	/// </summary>
	public partial class PopupWithListView : UserControl
	{
		/// <summary>
		/// Holds the text and item list for the list popup; its data context is a
		/// PopupWithListViewModel.
		/// </summary>
		public PopupWithListView()
		{
			InitializeComponent();
		}
	}
}
