using System.Windows.Controls;

namespace iXProcess.UiEoFormatEditor
{
    /// <summary>
    /// Interaction logic for ColumnMappingView.xaml
    /// </summary>
    public partial class ColumnMappingView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; drag and drop comes from DragDropBehavior.
        /// </summary>
        public ColumnMappingView()
        {
            InitializeComponent();
        }
    }
}
