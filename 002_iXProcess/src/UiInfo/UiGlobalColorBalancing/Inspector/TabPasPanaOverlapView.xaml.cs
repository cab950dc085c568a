/*
 * Code-behind for the overlap tab's view; the constructor only builds the control tree defined in
 * XAML.
 */
namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
    using System.Windows.Controls;

    /// <summary>
    ///     Interaction logic for TabPasPanaOverlapView.xaml
    /// </summary>
    public partial class TabPasPanaOverlapView : UserControl
    {
        public TabPasPanaOverlapView()
        {
            InitializeComponent();
        }
    }
}
