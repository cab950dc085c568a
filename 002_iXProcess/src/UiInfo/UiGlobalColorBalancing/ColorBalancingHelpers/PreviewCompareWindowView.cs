using System.Windows;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;

/// <summary>
/// Interaction logic for PreviewCompareWindowView.xaml
/// </summary>
public partial class PreviewCompareWindowView : Window
{
    /// <summary>
    /// Borderless window; the title bar and Close button handle moving and closing.
    /// </summary>
    public PreviewCompareWindowView()
    {
        InitializeComponent();
    }
}
