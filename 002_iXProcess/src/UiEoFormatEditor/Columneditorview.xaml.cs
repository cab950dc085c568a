using System.Windows.Controls;

namespace iXProcess.UiEoFormatEditor
{
    /// <summary>
    /// Interaction logic for ColumnEditorView.xaml
    /// </summary>
    public partial class ColumnEditorView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the behavior lives in the view model.
        /// </summary>
        public ColumnEditorView()
        {
            InitializeComponent();
        }
    }
}
