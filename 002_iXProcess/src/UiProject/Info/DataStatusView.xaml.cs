using System.Windows.Controls;

namespace iXProcess.UiProject.Info
{
    /// <summary>
    /// Interaction logic for DataStatusView.xaml
    /// </summary>
    public partial class DataStatusView : UserControl
    {
        /// <summary>
        /// View showing the name of a data set whose state is held by DataStatusViewModel.
        /// </summary>
        public DataStatusView()
        {
            this.InitializeComponent();
        }
    }
}
