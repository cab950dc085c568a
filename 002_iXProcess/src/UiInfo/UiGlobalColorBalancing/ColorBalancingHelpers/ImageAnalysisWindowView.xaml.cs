/*
 * Code-behind for a WPF window; its constructor only loads the layout defined in the XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers
{

	/// <summary>
	/// Interaction logic for ImageAnalysisWindowView.xaml
	/// </summary>
	public partial class ImageAnalysisWindowView : Window
	{
		public ImageAnalysisWindowView()
		{
			InitializeComponent();
		}


	}
}
