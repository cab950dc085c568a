/*
 * Code-behind that only loads the control's XAML layout.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiDuplicates;

public partial class DuplicateLineView : UserControl
{
    public DuplicateLineView()
    {
        InitializeComponent();
    }
}
