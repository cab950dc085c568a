/*
 * WPF user control code-behind whose constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
    public partial class TabOverlapView : UserControl
    {
        public TabOverlapView()
        {
            InitializeComponent();
        }
    }
}
