/*
 * Code-behind for the gain map window; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiGainMapGenerator
{
    public partial class UiGainMapWindowView : Window
    {
        public UiGainMapWindowView()
        {
            InitializeComponent();
        }
    }
}
