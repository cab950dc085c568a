using DalveRix.Logging;
using DalveRix;
using System.Windows.Controls;
using Caliburn.Micro;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiTitleBar;
using P1WindowsFoundation.Window;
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
