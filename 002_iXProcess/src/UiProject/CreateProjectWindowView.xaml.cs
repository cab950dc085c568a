using System.Windows;


namespace iXProcess.UiProject
{
    /// <summary>
    /// Interaction logic for CreateProjectWindowView.xaml
    /// </summary>
    public partial class CreateProjectWindowView : Window
    {
        public CreateProjectWindowView()
        {
            InitializeComponent();
        }
    }
}
