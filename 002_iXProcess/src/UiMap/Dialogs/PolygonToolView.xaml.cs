/*
 * Code-behind for the polygon tool dialog; the constructor only loads its XAML content.
 */
using P1WindowsFoundation.UiCommon;
using iXProcess.EventGroups;

namespace iXProcess.UiMap.Dialogs
{
    public partial class PolygonToolView
    {
        public PolygonToolView()
        {
            InitializeComponent();
        }
    }
}
