/*
 * Code-behind for the duplicate info user control; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiDuplicates
{
    /// <summary>
    /// Interaction logic for UiDuplicateInfoView.xaml
    /// </summary>
    public partial class UiDuplicateInfoView : UserControl
    {
        public UiDuplicateInfoView()
        {
            this.InitializeComponent();
        }
    }
}
