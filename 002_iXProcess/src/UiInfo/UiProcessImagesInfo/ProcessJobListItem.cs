/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiProcessImagesInfo
{
    /// <summary>
    /// Interaction logic for ProcessJobListItemView.xaml
    /// </summary>
    public partial class ProcessJobListItem : UserControl
    {
        public ProcessJobListItem()
        {
            InitializeComponent();
        }


    }
}
