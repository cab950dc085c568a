using System.Windows;

namespace iXProcess.UiProject;

/// <summary>
/// Interaction logic for EditProjectDialogView.xaml
/// </summary>
public partial class EditProjectDialogView : Window
{

    /// <summary>
    /// Generated code loads the XAML layout here.
    /// </summary>
    public EditProjectDialogView()
    {
        InitializeComponent();
    }
}
