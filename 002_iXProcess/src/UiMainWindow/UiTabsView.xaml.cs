using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiMainWindow
{
	/// <summary>
	/// Interaction logic for UiTabsView.xaml
	/// </summary>
	public partial class UiTabsView : UserControl
	{
		/// <summary>
		/// Loads the XAML layout; ActiveItem is bound by name convention.
		/// </summary>
		public UiTabsView()
		{
			InitializeComponent();
		}
	}
}
