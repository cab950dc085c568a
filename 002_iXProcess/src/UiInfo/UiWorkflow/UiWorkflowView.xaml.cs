/*
 * Code-behind for a workflow user control that only loads the content defined in its XAML.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiWorkflow
{
    public partial class UiWorkflowView : UserControl
    {
        public UiWorkflowView()
        {
            InitializeComponent();
        }
    }
}
