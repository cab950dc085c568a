/*
 * Code-behind for the move-files window, which only loads its XAML layout.
 */
using System.Windows;

namespace iXProcess.UiMoveFiles
{
    public partial class MoveFilesWindowView : Window
    {
        public MoveFilesWindowView()
        {
            InitializeComponent();
        }
    }
}
