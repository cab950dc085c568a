using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using iXProcess.ImageAdjustment.Severity;
using iXProcess.UiImageInspector;
using P1WindowsFoundation.EnumExtension;
using P1WindowsFoundation.UiControls;

namespace iXProcess.UiInfo.UiImageAdjustments;

/// <summary>
/// Interaction logic for UiAdjustmentViewerView.xaml
/// </summary>
public partial class UiAdjustmentViewerView : UserControl
{
    /// <summary>
    /// Bound by convention to UiAdjustmentViewerViewModel; GoBack and SettingsViewModel are matched
    /// by x:Name.
    /// </summary>
    public UiAdjustmentViewerView()
    {
        InitializeComponent();
    }
}
