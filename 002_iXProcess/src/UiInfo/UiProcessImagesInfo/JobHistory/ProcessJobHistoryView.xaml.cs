/*
 * Code-behind for the job history window, which only loads its XAML layout through
 * InitializeComponent and adds no behaviour of its own.
 */
namespace iXProcess.UiInfo.UiProcessImagesInfo.JobHistory
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for ProcessJobHistoryView.xaml
    /// </summary>
    public partial class ProcessJobHistoryView : Window
    {
        public ProcessJobHistoryView()
        {
            this.InitializeComponent();
        }
    }
}
