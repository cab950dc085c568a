/*
 * Code-behind for the processing report window, which only loads its XAML layout through
 * InitializeComponent and adds no behaviour of its own.
 */
namespace iXProcess.UiInfo.UiProcessImagesInfo.ProcessReport
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for ProcessReportWindowView.xaml
    /// </summary>
    public partial class ProcessReportWindowView : Window
    {
        public ProcessReportWindowView()
        {
            this.InitializeComponent();
        }
    }
}
