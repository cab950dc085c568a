/*
 * Code-behind for the details control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiImageAdjustments.ImageAdjustment;

public partial class Details : UserControl
{
    public Details()
    {
        InitializeComponent();
    }
}
