using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.ImageMetaData;
using iXProcess.Project;
using iXProcess.UiImageInspector;
using iXProcess.UiImageInspector.HistogramImages;

using DalveRix;
using DalveRix.DataEvents;
using P1License;
using P1License.Properties;
using iXProcess.UiGraph.Settings;
using iXProcess.ImageAdjustment;
using iXProcess.UiSettings;
using iXProcess.UiInfo.UiBlackAndWhiteSettings;
using P1ImportExport;
using System.Text.Json;
using P1UtilityCs;
using Microsoft.Win32;

using P1ImportExport.Exporters;

using iXProcess.Annotations;
using iXProcess.Import;
using iXProcess.ImageAdjustment.ColorBalancing;
using P1WindowsFoundation.UiMessageBox;

using iXProcess.Processes;
using P1WindowsFoundation.EnumExtension;
using P1ImportExport.Extractors;
using P1.ImageSdk;

namespace iXProcess.UiInfo.UiImageAdjustments;

/// <summary>
/// Holds options for copying and restoring adjustment settings; CopiedAdjustments starts empty
/// rather than null, so callers can treat it as a string without null checks.
/// </summary>
class Adjustments : PropertyChangedBase
{
    public bool OverwriteLevels { get; set; }


    public bool RestoreToDefault { get; set; }

    public string CopiedAdjustments { get; set; } = "";
    public bool OverwriteLightFalloff { get; set; }
}
