/*
 * Code-behind for the title bar user control; its constructor only loads the control's XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using P1WindowsFoundation.UiCommon;

namespace P1WindowsFoundation.UiTitleBar;

/// <summary>
/// Interaction logic for TitleBarView.xaml
/// </summary>
public partial class TitleBarView : UserControl
{
    public TitleBarView()
    {
        InitializeComponent();
    }
}
