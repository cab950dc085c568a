using System.Windows;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.AreaHistogramWindow;

/// <summary>
/// Interaction logic for AreaHistogramWindowView.xaml
/// </summary>
public partial class AreaHistogramWindowView : Window
{
    /// <summary>
    /// InitializeComponent builds the XAML tree; Caliburn binds TitleBar, Status and the buttons by
    /// name afterwards.
    /// </summary>
    public AreaHistogramWindowView()
    {
        InitializeComponent();
    }
}
