/*
 * Code-behind that only loads the comments info view's markup.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiCommentsInfo
{
    public partial class UiCommentsInfoView : UserControl
    {
        public UiCommentsInfoView()
        {
            InitializeComponent();
        }
    }
}
