/*
 * Holds everything a project file stores: the writer's version, flight plan and mission sources,
 * report fields, acceptance thresholds, map layout, image data, jobs and the log. The JSON
 * converter and ProjectDataSerializer turn it into indented JSON and back. GetHashString
 * serializes a reduced copy of it and hashes that, so two instances can be compared for unsaved
 * changes. Most collections start empty rather than null, so a new project can be iterated without
 * null checks.
 */
using iXProcess.ColorBalancing;
using iXProcess.EventGroups;
using iXProcess.JsonConverters;
using iXProcess.OrganizeImages;
using P1WindowsFoundation.ProjectLog;
using SolviZa;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;

namespace iXProcess.Project
{
    /// <summary>
    /// The contents of a project file (*.ixproject). ProjectDataJsonConverter reads and writes it
    /// member by member; ProjectDataSerializer reads and writes the file.
    /// </summary>
    [JsonConverter(typeof(ProjectDataJsonConverter))]
    internal class ProjectData
    {
        /// <summary>How strictly a program version must match the version that wrote the project.</summary>
        [JsonConverter(typeof(VersionEnforcementJsonConverter))]
        public enum VersionEnforcement
        {
            None,
            Version,
            VersionAndBuild,
        }

        /// <summary>
        /// Leaves the version fields null. The property initializers below still supply the
        /// defaults and the empty collections.
        /// </summary>
        public ProjectData()
        {
        }

        /// <summary>
        /// Stamps the writing program's version. For example, (3, 2, 117) gives iXProcessVersion
        /// "3.2" and iXProcessBuild "117".
        /// </summary>
        public ProjectData(int major, int minor, int build)
        {
            iXProcessVersion = $"{major}.{minor}";
            iXProcessBuild = $"{build}";
        }

        public string ProjectFormat { get; set; }
        public string iXProcessVersion { get; set; }
        public string iXProcessBuild { get; set; }
        /// <summary>
        /// Defaults to None. GetHashString resets it to None as well, so changing only this setting
        /// never changes the hash.
        /// </summary>
        public VersionEnforcement iXProcessEnforceVersionCheck { get; set; } = VersionEnforcement.None;
        public ProjectType ProjectType { get; set; } = ProjectType.StandardProject;
        public string FlightPlanFolder { get; set; }
        public string FlightPlanName { get; set; }
        public int SelectedCamera { get; set; } = 1;
        public CameraSystems RequiredCameraSystem { get; set; } = CameraSystems.Found_In_Mission;
        public List<string> MissionFolders { get; set; } = new();
        public List<string> MapSourceFiles { get; set; } = new();
        public List<string> ImageSearchPath { get; set; } = new();
        public List<GeoPolygon> RegionsOfInterest { get; set; } = new();
        public Dictionary<int, ExcludedAreaColorBalancing> ExcludedAreaColorBalancing { get; set; } = new();

        /// <summary>
        /// These report fields match IReportDataHolder's fields by name, except that the reviewer
        /// is called Reviewer here.
        /// </summary>
        public string Reviewer { get; set; }
        public bool Approved { get; set; }
        public string Notes { get; set; }
        public string LogoPath { get; set; }
        public string CompanyName { get; set; }
        public string Location { get; set; }
        public string Aircraft { get; set; }
        public string Customer { get; set; }
        public string Date { get; set; }
        public string Operator { get; set; }

        /// <summary>
        /// Each requirement is a pair: the Is... flag says whether the threshold after it applies.
        /// The threshold value is stored even while its flag is false.
        /// </summary>
        public bool IsRequiredMinAltitude { get; set; }
        public double RequiredMinAltitude { get; set; }
        public bool IsRequiredMaxAltitude { get; set; }
        public double RequiredMaxAltitude { get; set; }
        public bool IsRequiredMinSunAngle { get; set; }
        public double RequiredMinSunAngle { get; set; }
        public bool IsRequiredMaxSpeed { get; set; }
        public double RequiredMaxSpeed { get; set; }
        public bool IsRequiredMinGsd { get; set; }
        public double RequiredMinGsd { get; set; }
        public bool IsRequiredMaxGsd { get; set; }
        public double RequiredMaxGsd { get; set; }
        public bool IsRequiredMaxPitchDeviation { get; set; }
        public double RequiredMaxPitchDeviation { get; set; }
        public bool IsRequiredMaxRollDeviation { get; set; }
        public double RequiredMaxRollDeviation { get; set; }
        public bool IsRequiredMaxYawDeviation { get; set; }
        public double RequiredMaxYawDeviation { get; set; }
        /// <summary>
        /// Overlap and sidelap thresholds are whole numbers, unlike the double thresholds above.
        /// </summary>
        public bool IsRequiredNadirOverlap { get; set; }
        public int RequiredNadirOverlap { get; set; }
        public bool IsRequiredNadirSidelap { get; set; }
        public int RequiredNadirSidelap { get; set; }
        public bool IsRequiredObliqueOverlap { get; set; }
        public int RequiredObliqueOverlap { get; set; }
        public bool IsRequiredObliqueSidelap { get; set; }
        public int RequiredObliqueSidelap { get; set; }
        public int FlightPlanOverlapRequirement { get; set; }
        public int FlightPlanSidelapRequirement { get; set; }

        /// <summary>
        /// Current layer visibility and map order, each kept beside a Default... counterpart of the
        /// same shape.
        /// </summary>
        public List<string> VisibleMapLayers { get; set; } = new();
        public List<string> DefaultVisibleMapLayers { get; set; } = new();
        public Dictionary<string, int> MapIndex { get; set; } = new();
        public Dictionary<string, int> DefaultMapIndex { get; set; } = new();
        public List<StoredImageData> ImageData { get; set; } = new();
        public List<GeoComment> GeoComments { get; set; } = new();
        public Dictionary<string, CameraOrientation> ShouldFlipCameraImages { get; set; } = new();
        public bool ShowAllImagesOfSameColorTypeOnMap { get; set; }
        public Dictionary<string, bool> NumberOfRunTests { get; set; } = new();
        public int ExtraPoints { get; set; }
        public string ProjectFolder { get; set; }
        public Dictionary<string, List<string>> DuplicateList { get; set; } = new();
        public List<ProcessJob> ProcessJobs { get; set; } = new();
        public List<ColorBalanceJob> ColorBalanceJobs { get; set; } = new();
        public List<Overlap> OverlapsList { get; set; } = new();
        public string AdjustmentsPreviewSetId { get; set; }
        public string PreviewAnalysisPreviewSetId { get; set; }
        public string NewIIQPreviewSetId { get; set; }
        public string ProofReadPreviewSetId { get; set; }
        public string ProcessedPreviewSetId { get; set; }
        public ImageProjectInput ImageProjectProperties { get; set; }
        public string SelectedAdjustmentTemplate { get; set; }
        public List<LogEntry> ProjectLogList { get; set; } = new();

        /// <summary>
        /// Hash of the data as it would be written, so two copies can be compared for unsaved
        /// changes. The image data (whose changes ProjectManager.DirtyFlag tracks, and which only
        /// the saved copy holds) and the writer's version are left out.
        /// </summary>
        public string GetHashString()
        {
            // MemberwiseClone makes a shallow copy, so every list and dictionary is still shared
            // with this instance. The steps below therefore only reassign members on the copy.
            // Clearing compared.ImageData in place would empty this project's own image list.
            var compared = (ProjectData)MemberwiseClone();
            compared.ImageData = new();
            compared.iXProcessVersion = compared.iXProcessBuild = null;
            // Set back to the default of a new instance, so the enforcement setting does not
            // affect the hash.
            compared.iXProcessEnforceVersionCheck = VersionEnforcement.None;
            // Uses the same options as ProjectDataSerializer.Write, so the hash follows exactly
            // what would be saved, minus the members reset above.
            var json = ProjectDataSerializer.ToJson(compared);
            // The UTF-8 bytes go through SHA-256, giving 32 bytes that come back as a 64-character
            // uppercase hex string. Identical JSON always gives an identical string.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json)));
        }
    }
}
