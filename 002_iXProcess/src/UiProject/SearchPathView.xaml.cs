/*
 * Code-behind for the search path control that only loads its XAML.
 */
#nullable enable

using System.Windows.Controls;

namespace iXProcess.UiProject;

public partial class SearchPathView : UserControl {
    public SearchPathView() {
        InitializeComponent();
    }
}
