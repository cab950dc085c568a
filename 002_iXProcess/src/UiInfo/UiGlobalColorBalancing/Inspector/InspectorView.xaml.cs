/*
 * Code-behind for the inspector window; it only loads the window's content defined in XAML through
 * InitializeComponent.
 */
using Caliburn.Micro;
using DalveRix.Logging;
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
    /// <summary>
    /// Interaction logic for InspectorView.xaml
    /// </summary>
    public partial class InspectorView : Window
    {
        public InspectorView()
        {
            InitializeComponent();
        }
    }
}
