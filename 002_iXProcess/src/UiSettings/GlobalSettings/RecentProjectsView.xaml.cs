/*
 * Code-behind for the recent projects control; the constructor only builds the XAML-defined
 * content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiSettings.GlobalSettings
{
    /// <summary>
    /// Interaction logic for RecentProjectsView.xaml
    /// </summary>
    public partial class RecentProjectsView : UserControl
    {
        public RecentProjectsView()
        {
            InitializeComponent();
        }
    }
}
