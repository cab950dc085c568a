/*
 * Code-behind for the advanced color picker view, which only loads its XAML, plus ColorItem, which
 * pairs a swatch brush with the selection flag that the palette view model reads and sets.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using Microsoft.Xaml.Behaviors;
using DalveRix.DataEvents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace iXProcess.Resources.UserControls.ColorPicker
{
  /// <summary>
  /// Interaction logic for AdvancedColorPickerView.xaml
  /// </summary>
  public partial class AdvancedColorPickerView : UserControl
  {
    public AdvancedColorPickerView()
    {
      InitializeComponent();
    }
  }

  public class ColorItem
  {
    public System.Windows.Media.SolidColorBrush SelectedColor { get; set; }
    public bool IsSelected { get; set; }
  }
}
