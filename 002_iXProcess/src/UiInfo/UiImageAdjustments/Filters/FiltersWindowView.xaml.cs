/*
 * Code-behind for the filters window; it only loads its XAML definition.
 */
using System.Windows;
using System.Windows.Interop;

namespace iXProcess.UiInfo.UiImageAdjustments.Filters;

public partial class FiltersWindowView : Window
{
    public FiltersWindowView()
    {
        InitializeComponent();
    }
}
