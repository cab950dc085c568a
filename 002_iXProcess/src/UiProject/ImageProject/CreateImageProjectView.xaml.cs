/*
 * Code-behind for a WPF user control whose constructor loads the layout declared in its XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using iXProcess;
using P1WindowsFoundation;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using iXProcess.UiProject.ImageProject;

namespace iXProcess.UiProject.ImageProject
{
    /// <summary>
    /// Interaction logic for CreateImageProjectView.xaml
    /// </summary>
    public partial class CreateImageProjectView : UserControl
    {

        public CreateImageProjectView()
        {
            // Builds the XAML-defined element tree; without this call the control stays empty and
            // its named elements remain null.
            InitializeComponent();
        }

    }
}
