/*
 * Code-behind for the color balancing tool window, which only loads its XAML layout and adds no
 * behaviour of its own.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using Emgu.CV;
using Emgu.CV.Structure;
using iXProcess.Project;
using DalveRix.Logging;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers
{
    public partial class ColorBalancingToolView : Window
    {
        public ColorBalancingToolView()
        {
            InitializeComponent();
        }
    }
}
