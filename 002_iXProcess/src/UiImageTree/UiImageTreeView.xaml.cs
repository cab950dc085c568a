/*
 * Code-behind for the image tree view; its constructor only loads the XAML layout through
 * InitializeComponent, with no further logic.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace iXProcess.UiImageTree
{
	/// <summary>
	/// Interaction logic for UiImageTreeView.xaml
	/// </summary>
	[SuppressMessage("ReSharper", "UnusedMember.Global",
		Justification = "This class is instantiated by Caliburn.Micro.")]
	public partial class UiImageTreeView : UserControl
	{
		public UiImageTreeView()
		{
			InitializeComponent();
		}
	}
}
