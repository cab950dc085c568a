/*
 * WPF user control code-behind that only loads its XAML-defined layout when constructed.
 */
using System.Windows.Controls;


namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
    public partial class ImageSelectorView : UserControl
    {
        public ImageSelectorView()
        {
            InitializeComponent();
        }
    }
}
