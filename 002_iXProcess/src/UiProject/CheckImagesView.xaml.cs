using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiProject
{
    /// <summary>
    /// This window is used to contorl the process that checks image integrity
    /// </summary>
    public partial class CheckImagesView : Window
    {
        public CheckImagesView()
        {
            InitializeComponent();
        }
    }
}
