namespace iXProcess.UiProject.ProjectLog {
    /// <summary>
    /// Interaction logic for LogEntryCameraView.xaml
    /// </summary>
    public partial class LogEntryCameraView  {
        /// <summary>
        /// The view is bound to LogEntryCameraViewModel by naming convention.
        /// </summary>
        public LogEntryCameraView() {
            InitializeComponent();
        }
    }
}
