/*
 * Code-behind for the adjustment viewer's XAML user control; the constructor only loads the markup
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using iXProcess.UiImageInspector;

namespace iXProcess.UiInfo.UiImageAdjustments;

/// <summary>
/// Interaction logic for UiAdjustmentViewerView.xaml
/// </summary>
public partial class UiAdjustmentViewerView : UserControl
{
    public UiAdjustmentViewerView()
    {
        InitializeComponent();
    }
}
