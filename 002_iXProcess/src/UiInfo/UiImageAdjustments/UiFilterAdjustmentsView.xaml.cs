/*
 * Code-behind for the filter adjustments XAML user control; the constructor loads the markup
 * through InitializeComponent, and no other logic runs here.
 */
using System.Windows;
using System.Windows.Controls;
using iXProcess.UiImageInspector;

namespace iXProcess.UiInfo.UiImageAdjustments;

/// <summary>
/// Interaction logic for UiFilterAdjustmentsView.xaml
/// </summary>
public partial class UiFilterAdjustmentsView : UserControl
{
    public UiFilterAdjustmentsView()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {

    }
}
