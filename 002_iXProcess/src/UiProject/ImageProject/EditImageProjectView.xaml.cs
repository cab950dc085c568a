using System.Windows;

namespace iXProcess.UiProject.ImageProject
{
    /// <summary>
    /// Interaction logic for EditImageProjectView.xaml
    /// </summary>
    public partial class EditImageProjectView : Window
    {
        /// <summary>
        /// Code-behind stays empty; Caliburn.Micro binds the named buttons and text blocks to
        /// members of the view model by name.
        /// </summary>
        public EditImageProjectView()
        {
            InitializeComponent();
        }
    }
}
