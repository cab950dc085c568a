#nullable enable
namespace iXProcess.UiProject.ProjectLog {
    /// <summary>
    /// Interaction logic for ProjectLogWindowView.xaml
    /// </summary>
    public partial class ProjectLogWindowView  {
        /// <summary>
        /// The view is bound to ProjectLogWindowViewModel by naming convention.
        /// </summary>
        public ProjectLogWindowView() {
            InitializeComponent();
        }
    }
}
