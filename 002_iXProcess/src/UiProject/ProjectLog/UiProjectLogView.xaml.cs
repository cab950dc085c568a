namespace iXProcess.UiProject.ProjectLog {
    /// <summary>
    /// Interaction logic for UiProjectLogView.xaml
    /// </summary>
    public partial class UiProjectLogView  {
        public UiProjectLogView() {
            InitializeComponent();
        }
    }
}
