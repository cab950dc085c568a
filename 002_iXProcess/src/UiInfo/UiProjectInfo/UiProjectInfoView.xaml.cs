/*
 * WPF user control code-behind; the constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiProjectInfo;

public partial class UiProjectInfoView : UserControl
{
    public UiProjectInfoView()
    {
        InitializeComponent();
    }
}
