/*
 * Code-behind for the curves tool user control. The constructor only loads its XAML layout and
 * adds no other logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiImageInspector.Tools
{
    /// <summary>
    /// Interaction logic for CurvesToolView.xaml
    /// </summary>
    public partial class CurvesToolView : UserControl
    {
        public CurvesToolView()
        {
            InitializeComponent();
        }

    }
}
