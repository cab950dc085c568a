/*
 * Code-behind for the backup entry control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiGainMapGenerator
{
    public partial class BackupView : UserControl
    {
        public BackupView()
        {
            InitializeComponent();
        }
    }
}
