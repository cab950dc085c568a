namespace iXProcess.UiProject {
    /// <summary>
    /// Interaction logic for NewProjectPathView.xaml
    /// </summary>
    public partial class NewProjectPathView  {
        /// <summary>
        /// The view is paired to NewProjectPathViewModel by Caliburn.Micro naming convention.
        /// </summary>
        public NewProjectPathView() {
            InitializeComponent();
        }
    }
}
