/*
 * Code-behind that only loads the geo comment view's markup.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiCommentsInfo
{
    public partial class GeoCommentView : UserControl
    {
        public GeoCommentView()
        {
            InitializeComponent();
        }
    }
}
