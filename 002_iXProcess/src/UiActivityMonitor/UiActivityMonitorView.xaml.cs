/*
 * Activity monitor window whose MessageListBox the view model uses to scroll new rows into view.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;

namespace iXProcess.UiActivityMonitor;

/// <summary>
/// Interaction logic for UiActivityMonitorView.xaml
/// </summary>
public partial class UiActivityMonitorView : Window
{
    public UiActivityMonitorView()
    {
        InitializeComponent();
    }
}
