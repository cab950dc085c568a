using iXProcess.Footpaths;
using DalveRix.Logging;
using DalveRix.PropertyManagment;
using DalveRix;
using System.Windows.Controls;
using Caliburn.Micro;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiTitleBar;
using static iXProcess.UiViewModels.MainWindowViewModel;
using iXProcess.UiInfo.UiProcessingTasks;
using P1WindowsFoundation.Window;
using iXProcess.UiViewModels;
using iXProcess.UiInfo.UiProductTreeInfo;
using P1WindowsFoundation.EquipmentLimits;
using iXProcess.ProcessTemplates;
using P1WindowsFoundation.UiDescriptors;
using Emgu.CV.Reg;
using System.Windows.Controls.Primitives;

namespace iXProcess.UiInfo.UiPreviewsInfo;

/// <summary>
/// A control that shows a preview set with its name, description and actions
/// </summary>
public partial class PreviewSetView : UserControl
{
    /// <summary>
    /// All behaviour comes from bindings in the XAML; this file only loads the markup.
    /// </summary>
    public PreviewSetView()
    {
        InitializeComponent();
    }
}
