using System.Windows;

namespace iXProcess.UiMessageBox;

/// <summary>
/// Interaction logic for MessageBoxView.xaml
/// </summary>
public partial class MessageBoxView : Window
{
    /// <summary>
    /// Title and SizeToContent come from bindings to MessageBoxViewModel.
    /// </summary>
    public MessageBoxView()
    {
        InitializeComponent();
    }
}
