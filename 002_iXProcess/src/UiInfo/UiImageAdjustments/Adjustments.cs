/*
 * Holds three settable flags and a copied-adjustments string in a Caliburn.Micro change-notifying
 * base, with no logic of its own.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiImageInspector;

using DalveRix;
using DalveRix.DataEvents;
using P1License;
using iXProcess.ImageAdjustment;
using iXProcess.UiSettings;
using System.Text.Json;
using Microsoft.Win32;


using P1WindowsFoundation.UiMessageBox;

using P1.ImageSdk;

namespace iXProcess.UiInfo.UiImageAdjustments;

class Adjustments : PropertyChangedBase
{
    public bool OverwriteLevels { get; set; }


    public bool RestoreToDefault { get; set; }

    /// <summary>
    /// Starts as an empty string, not null.
    /// </summary>
    public string CopiedAdjustments { get; set; } = "";
    public bool OverwriteLightFalloff { get; set; }
}
