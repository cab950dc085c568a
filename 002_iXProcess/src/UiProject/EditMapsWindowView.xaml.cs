using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiProject;

/// <summary>
/// Interaction logic for EditMapsWindowView.xaml
/// </summary>
public partial class EditMapsWindowView : Window
{
    /// <summary>
    /// Generated code loads the XAML layout here.
    /// </summary>
    public EditMapsWindowView()
    {
        InitializeComponent();
    }
}
