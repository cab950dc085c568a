/*
 * WPF window whose constructor only loads its XAML-defined content; the window's behaviour lives
 * in its bound view model.
 */
using iXProcess.Project;
using P1WindowsFoundation.UiCommon;
using System.Windows;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;

/// <summary>
/// Interaction logic for LuminosityMapView.xaml
/// </summary>
public partial class LuminosityMapView : Window
{

    public LuminosityMapView()
    {
        InitializeComponent();
    }
}
