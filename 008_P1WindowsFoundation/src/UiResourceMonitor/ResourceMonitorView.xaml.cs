using System.Windows;
using System.Windows.Controls;

namespace P1WindowsFoundation.UiResourceMonitor;

/// <summary>
/// Interaction logic for ResourceMonitorView.xaml
/// </summary>
public partial class ResourceMonitorView : UserControl
{
    public ResourceMonitorView()
    {
        InitializeComponent();
    }
}
