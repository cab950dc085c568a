using System.Windows.Controls;

namespace iXProcess.UiInfo.UiLineInfo;

/// <summary>
/// Interaction logic for UiLineInfoWindowView.xaml
/// </summary>
public partial class UiLineInfoWindowView
{
    /// <summary>
    /// Named elements in the XAML are only usable once InitializeComponent has run.
    /// </summary>
    public UiLineInfoWindowView()
    {
        InitializeComponent();
    }
}
