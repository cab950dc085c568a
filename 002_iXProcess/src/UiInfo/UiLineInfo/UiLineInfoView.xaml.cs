/*
 * Code-behind for a WPF user control whose constructor only loads the layout defined in its XAML.
 */
using iXProcess.Project;
using DalveRix.Logging;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiLineInfo
{
    public partial class UiLineInfoView : UserControl
    {
        public UiLineInfoView()
        {
            // Named elements from the XAML are null until this call has run.
            InitializeComponent();
        }
    }
}
