using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;

namespace iXProcess.UiAbout;

/// <summary>
/// Interaction logic for AboutView.xaml
/// </summary>
public partial class AboutView : Window
{
    /// <summary>
    /// Code-behind only loads the XAML; behaviour lives in AboutViewModel.
    /// </summary>
    public AboutView()
    {
        InitializeComponent();
    }
}
