/*
 * Code-behind that only loads the XAML for the folder-path row; commands and state come from its
 * view model.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Caliburn.Micro;

namespace iXProcess.UiShowInFolder;

/// <summary>
/// Interaction logic for UiShowInFolderView.xaml
/// </summary>
public partial class UiShowInFolderView : UserControl
{
    public UiShowInFolderView()
    {
        InitializeComponent();
    }
}
