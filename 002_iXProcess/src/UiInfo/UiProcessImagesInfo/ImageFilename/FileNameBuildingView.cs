/*
 * Code-behind whose only job is loading the control's markup components.
 */
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiProcessImagesInfo.ImageFilename;

public partial class FileNameBuildingView : UserControl
{
    public FileNameBuildingView()
    {
        InitializeComponent();
    }
}
