/*
 * Code-behind for a WPF user control that only builds its XAML-defined layout.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
    public partial class TabPasPanaImageView : UserControl
    {
        public TabPasPanaImageView()
        {
            InitializeComponent();
        }
    }
}
