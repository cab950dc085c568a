namespace iXProcess.UiProject.ProjectLog {
    /// <summary>
    /// Interaction logic for LogEntryTextboxView.xaml
    /// </summary>
    public partial class LogEntryTextboxView {
        /// <summary>
        /// The view is bound to LogEntryTextboxViewModel by naming convention.
        /// </summary>
        public LogEntryTextboxView() {
            InitializeComponent();
        }
    }
}
