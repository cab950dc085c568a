/*
 * Code-behind for the simple color picker view; its constructor only loads the control's XAML.
 */
using Caliburn.Micro;
using Microsoft.Win32;
using DalveRix.DataEvents;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.Resources.UserControls.ColorPicker
{
  /// <summary>
  /// Interaction logic for SimpleColorPickerView.xaml
  /// </summary>
  public partial class SimpleColorPickerView : UserControl
  {
    public SimpleColorPickerView()
    {
      InitializeComponent();
    }
  }
}
