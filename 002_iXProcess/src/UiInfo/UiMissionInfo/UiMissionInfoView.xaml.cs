/*
 * Code-behind for the mission info user control; its constructor only loads the XAML-defined
 * component tree.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiMissionInfo
{
    /// <summary>
    /// Interaction logic for UiMissionInfoView.xaml
    /// </summary>
    public partial class UiMissionInfoView : UserControl
    {
        public UiMissionInfoView()
        {
            InitializeComponent();
        }
    }
}
