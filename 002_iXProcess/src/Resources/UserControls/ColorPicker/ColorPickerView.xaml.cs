/*
 * Code-behind for the color picker view; its constructor only loads the control's XAML.
 */
using Caliburn.Micro;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.Resources.UserControls.ColorPicker
{
  /// <summary>
  /// Interaction logic for ColorPickerView.xaml
  /// </summary>
  public partial class ColorPickerView : UserControl
  {
    public ColorPickerView()
    {
      InitializeComponent();
    }
  }
}
