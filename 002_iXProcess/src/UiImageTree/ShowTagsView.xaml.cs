using System.Windows.Controls;

namespace iXProcess.UiImageTree
{
    /// <summary>
    /// Interaction logic for ShowTagsView.xaml
    /// </summary>
    public partial class ShowTagsView : UserControl
	{
		/// <summary>
		/// Code-behind only. The bindings live in the view model.
		/// </summary>
		public ShowTagsView()
		{
			InitializeComponent();
		}
	}
}
