using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;

namespace iXProcess.UiAbout;

/// <summary>
/// Interaction logic for UiCreditsView.xaml
/// </summary>
public partial class UiCreditsView : Window
{
    public UiCreditsView()
    {
        InitializeComponent();
    }
}
