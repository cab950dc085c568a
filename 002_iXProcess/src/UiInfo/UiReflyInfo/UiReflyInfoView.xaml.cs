/*
 * WPF user control code-behind; the constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiReflyInfo;

public partial class UiReflyInfoView : UserControl
{
    public UiReflyInfoView()
    {
        InitializeComponent();
    }
}
