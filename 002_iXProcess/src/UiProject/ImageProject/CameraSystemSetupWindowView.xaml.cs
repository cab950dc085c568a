/*
 * Code-behind for a WPF window whose layout is built from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiProject.ImageProject
{
  public partial class CameraSystemSetupWindowView : Window
  {
    public CameraSystemSetupWindowView()
    {
      InitializeComponent();
    }
  }
}
