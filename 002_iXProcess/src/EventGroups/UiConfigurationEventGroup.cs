/*
 * Holds a single object of user-interface settings, each wrapped in a DataEvent (a named value) or
 * a TriggerEvent (a named signal without data) from the DalveRix.DataEvents library. The
 * constructor builds every event with a key string and a default, including two default process
 * recipes, a palette of colour strings, splitter positions, unit choices and panel expand states.
 * LatestProject is the only event property the constructor does not create. Adjustment templates
 * are kept in a plain list, with a separate trigger to signal that it changed. Two small structs
 * pair a display name with a host address and port for the server list.
 */
using iXProcess.ImageAdjustment;
using iXProcess.Utils;
using P1.ImageSdk;
using DalveRix.DataEvents;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace iXProcess.EventGroups
{
    /// <summary>
    /// Setting properties with a setter can be replaced by callers after construction, which would
    /// drop anything attached to the original event object; getter-only ones keep the instance
    /// built in the constructor.
    /// </summary>
    internal class UiConfigurationEventGroup
    {
        public DataEvent<bool> ShowMoreCameraInfoInTreeViewEvent { get; }
        public DataEvent<bool> ShowNotesInfoInTreeViewEvent { get; }
        public DataEvent<bool> ShowTagInfoInTreeViewEvent { get; }
        public DataEvent<bool> ShowLineInfoInTreeViewEvent { get; }
        public DataEvent<bool> ShowMarkedBadInTreeViewEvent { get; }
        public DataEvent<bool> ShowTreeViewLegendEvent { get; }
        public DataEvent<bool> ShowGuideEvent { get; }
        public DataEvent<bool> RotateImageIn90StepsEvent { get; }
        public DataEvent<bool> ShowIncludedDuplicatesOnMapEvent { get; }
        public DataEvent<bool> ScrollWheelZoomReversedEvent { get; }

        /// <summary>
        /// Not created in the constructor, so this stays null until some caller assigns an event to
        /// it.
        /// </summary>
        public DataEvent<string> LatestProject { get; set; }
        /// <summary>
        /// Starts as an empty list of server entries.
        /// </summary>
        public DataEvent<IList<ServerAddress>> ServerAddressList { get; }

        /// <summary>
        /// Starts with six default tag names, set in the constructor.
        /// </summary>
        public DataEvent<List<string>> TagList { get; }

        public DataEvent<IList<ProcessRecipe>> Recipes { get; }

        /// <summary>
        /// Each entry is a colour in the text form SolidColorBrush.ToString gives, "#AARRGGBB"; for
        /// example Color.FromRgb(0,0,255) becomes "#FF0000FF", because FromRgb sets alpha to 255.
        /// </summary>
        public DataEvent<List<string>> Colors { get; }
        //Map Window, Splitter Location
        public DataEvent<double> MapSplit { get; }

        //Main Window, Workflow Page Splitter Location
        public DataEvent<double> WorkflowSplit { get; }

        //Workflow Page, Image tree treeview Splitter location
        public DataEvent<double> ImageTreeSplit { get; }

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public DataEvent<bool> ShowWizardOnOpenProject { get; }

        public DataEvent<DistanceUnit> AltitudeUnitDataEvent { get; set; }

        public DataEvent<SpeedUnit> SpeedUnitDataEvent { get; set; }

        public DataEvent<DistanceUnit> GsdUnitDataEvent { get; set; }

        /// <summary>
        /// ShowBeforeImage and ShowImage both default to false.
        /// </summary>
        public DataEvent<bool> ShowBeforeImage { get; set; }
        public DataEvent<bool> ShowImage { get; set; }

        /// <summary>
        /// Defaults to false; the folder path below defaults to a fixed install directory string.
        /// </summary>
        public DataEvent<bool> RunIXCaptureOnStartup { get; }
        public DataEvent<string> IXCaptureFolderPath { get; }

        /// <summary>
        /// Of these four file-move report options, only the included-images one starts as true.
        /// </summary>
        public DataEvent<bool> FileMoveReportUseIncluded { get; }
        public DataEvent<bool> FileMoveReportUseExcluded { get; }
        public DataEvent<bool> FileMoveReportUseUnused { get; }
        public DataEvent<bool> FileMoveReportShowImageInfo { get; }

        /// <summary>
        /// Expand states for collapsible panels. Each default is set below; about half start
        /// expanded.
        /// </summary>
        public DataEvent<bool> ExpandAdjustmentFilters { get; set; }
        public DataEvent<bool> ExpandRecipeDetails { get; set; }
        public DataEvent<bool> ExpandProcessStatus { get; set; }
        public DataEvent<bool> ExpandPositionRequirements { get; set; }
        public DataEvent<bool> ExpandOverlapRequirements { get; set; }
        public DataEvent<bool> ExpandProjectLimits { get; set; }
        public DataEvent<bool> ExpandCheckImageOptions { get; set; }
        public DataEvent<bool> ExpandCheckImageAction { get; set; }
        public DataEvent<bool> ExpandOverlapTolerances { get; set; }
        public DataEvent<bool> ExpandOverlapFilters { get; set; }
        public DataEvent<bool> ExpandOverlapActions { get; set; }
        public DataEvent<bool> ExpandAttitudeLimits { get; set; }
        public DataEvent<bool> ExpandAttitudeOptions { get; set; }
        public DataEvent<bool> ExpandAttitudeActions { get; set; }
        public DataEvent<string> SelectedAdjustmentTemplate { get; set; }
        public DataEvent<string> DefaultAdjustmentTemplate { get; set; }
        /// <summary>
        /// A plain list, not an event, so adding or removing templates raises nothing by itself. It
        /// starts empty; the factory template built in the constructor is used only for its name
        /// and is never added here.
        /// </summary>
        public List<AdjustmentTemplate> AdjustmentTemplateList { get; }

        /// <summary>
        /// Signal with no data, separate from the list above.
        /// </summary>
        public TriggerEvent AdjustmentTemplateListChanged { get; set; }

        public TriggerEvent EditTemplate { get; set; }

        public DataEvent<string> SelectedEoImportFormat { get; set; }

        public DataEvent<bool> UseGainMapAsDefault { get; set; }

        public TriggerEvent RestoreWindowsPlaces { get; set; }
        public DataEvent<bool> IsDebugMode { get; set; }
        public DataEvent<int> SelectedProjectCreateTabNo { get; set; }

        public UiConfigurationEventGroup()
        {
            ShowMoreCameraInfoInTreeViewEvent = new DataEvent<bool>(nameof(ShowMoreCameraInfoInTreeViewEvent), true);
            // The key is a literal without the "Event" suffix, unlike the nameof keys next to it,
            // so switching to nameof would change the name this setting is known by.
            ShowNotesInfoInTreeViewEvent = new DataEvent<bool>("ShowNotesInfoInTreeView", true);
            ShowTagInfoInTreeViewEvent = new DataEvent<bool>(nameof(ShowTagInfoInTreeViewEvent), true);
            ShowLineInfoInTreeViewEvent = new DataEvent<bool>(nameof(ShowLineInfoInTreeViewEvent), true);

            ShowMarkedBadInTreeViewEvent = new DataEvent<bool>(nameof(ShowMarkedBadInTreeViewEvent), true);
            ShowTreeViewLegendEvent = new DataEvent<bool>(nameof(ShowTreeViewLegendEvent), true);
            ShowGuideEvent = new DataEvent<bool>(nameof(ShowGuideEvent), true);
            ServerAddressList = new DataEvent<IList<ServerAddress>>(nameof(ServerAddressList), new List<ServerAddress>());
            TagList = new DataEvent<List<string>>(nameof(TagList), new List<string>() { "Inside", "Outside", "Clouds", "Water", "Position", "Interesting" });

            // The two defaults differ only in name, colour depth (48-bit against 24-bit RGB),
            // UseLevelling and IncludeUniqueId; both write TIFF to the same destination root.
            var DefaultRecipes = new List<ProcessRecipe>()
            {
                new ProcessRecipe()
                {
                    Name = "Generic 16-bit Tiff",
                    OutputColorDepth = ProcessRecipe.ColorDepth.ForceRGB48,
                    OutputFileType = ProcessRecipe.FileType.Tiff,
                    DestinationRootDirectory = @"D:\ixp-output",
                    SingleHeadConfig = new SingleHeadConfig()
                    {
                        GenericRGB = false,
                        CorrectedRGB = true
                    },
                    DualHeadConfig = new DualHeadConfig()
                    {
                        StitchedRGB = true,
                    },
                    TripleHeadConfig = new TripleHeadConfig()
                    {
                        FourBand = false,
                        NDVI = false,
                        ThreeBand = false
                    },
                    OutputTileSize = ProcessRecipe.TileSize.NoTiling,
                    ExecutionOption = ProcessRecipe.ProcessExecutionOption.LocalSequential,
                    OverwriteExistingOutputFiles = false,
                    UseGeometricCorrection = true,
                    PressureCompensation = false,
                    UseLevelling = true,
                    IncludeUniqueId = true,
                    ExportDestinationFile = @"C:\Documents\IIQList.zip",
                    OutputRotation = OrientationMode.Exif,
                },
                new ProcessRecipe
                {
                    Name = "Generic 8-bit Tiff",
                    OutputColorDepth = ProcessRecipe.ColorDepth.ForceRGB24,
                    OutputFileType = ProcessRecipe.FileType.Tiff,
                    DestinationRootDirectory = @"D:\ixp-output",
                    SingleHeadConfig = new SingleHeadConfig()
                    {
                        GenericRGB = false,
                        CorrectedRGB = true
                    },
                    DualHeadConfig = new DualHeadConfig()
                    {
                        StitchedRGB = true,
                    },
                    TripleHeadConfig = new TripleHeadConfig()
                    {
                        FourBand = false,
                        NDVI = false,
                        ThreeBand = false
                    },
                    OutputTileSize = ProcessRecipe.TileSize.NoTiling,
                    ExecutionOption = ProcessRecipe.ProcessExecutionOption.LocalSequential,
                    OverwriteExistingOutputFiles = false,
                    UseGeometricCorrection = true,
                    PressureCompensation = false,
                    UseLevelling = false,
                    IncludeUniqueId = false,
                    ExportDestinationFile = @"C:\Documents\IIQList.zip",
                    OutputRotation = OrientationMode.Exif,
                },
            };
            // The third argument returns a new list by serializing the value to JSON and reading
            // it back with System.Text.Json. The result shares no object references with the
            // input, and only what that serializer writes and reads survives the round trip.
            Recipes = new DataEvent<IList<ProcessRecipe>>("ProcessRecipes", DefaultRecipes,
                 (_, __) => false, //Arguments are ignored. Always treat the recipes as changed
                 (value) => JsonSerializer.Deserialize<IList<ProcessRecipe>>(JsonSerializer.Serialize(value)));

            // Like several settings below, the key is a literal that differs from the property
            // name.
            ScrollWheelZoomReversedEvent = new DataEvent<bool>("ScrollWheelZoomReversed", false);

            // This local has the same name as the property, so within the constructor the bare
            // name Colors means the local list of eight strings, the last two black and white.
            var Colors = new List<string>()
            {
                new SolidColorBrush(Color.FromRgb(0,0,255)).ToString(),
                new SolidColorBrush(Color.FromRgb(130,0,200)).ToString(),
                new SolidColorBrush(Color.FromRgb(255,0,0)).ToString(),
                new SolidColorBrush(Color.FromRgb(250,170,0)).ToString(),
                new SolidColorBrush(Color.FromRgb(250,250,0)).ToString(),
                new SolidColorBrush(Color.FromRgb(0,255,0)).ToString(),

                new SolidColorBrush(Color.FromRgb(0,0,0)).ToString(),
                new SolidColorBrush(Color.FromRgb(255,255,255)).ToString(),
            };
            // this.Colors reaches the property past the local. nameof(Colors) gives "Colors"
            // either way, and the target-typed new builds a DataEvent<List<string>>.
            this.Colors = new(nameof(Colors), Colors);
            RotateImageIn90StepsEvent = new DataEvent<bool>(nameof(RotateImageIn90StepsEvent), true);
            ShowIncludedDuplicatesOnMapEvent = new DataEvent<bool>(nameof(ShowIncludedDuplicatesOnMapEvent), true);

            // Default splitter positions: 640 for the map window, 400 for the workflow page and
            // the image tree.
            MapSplit = new DataEvent<double>(nameof(MapSplit), 640);
            WorkflowSplit = new DataEvent<double>(nameof(WorkflowSplit), 400);
            ImageTreeSplit = new DataEvent<double>(nameof(ImageTreeSplit), 400);

            ShowWizardOnOpenProject = new DataEvent<bool>(nameof(ShowWizardOnOpenProject), true);

            // Unit keys drop the "DataEvent" suffix; the defaults are meters for altitude, knots
            // for speed and centimeters for GSD.
            AltitudeUnitDataEvent = new DataEvent<DistanceUnit>("AltitudeUnit", DistanceUnit.Meter);
            SpeedUnitDataEvent = new DataEvent<SpeedUnit>("SpeedUnit", SpeedUnit.Knots);
            GsdUnitDataEvent = new DataEvent<DistanceUnit>("GsdUnit", DistanceUnit.Centimeter);

            ShowBeforeImage = new DataEvent<bool>("ShowBeforeImage", false);
            ShowImage = new DataEvent<bool>("ShowImage", false);

            RunIXCaptureOnStartup = new DataEvent<bool>("RunIXCaptureOnStartup", false);
            IXCaptureFolderPath = new DataEvent<string>("IXCaptureFolderPath", "C:\\Program Files\\Northwind Imaging\\iX Capture 3.4");

            FileMoveReportUseIncluded = new DataEvent<bool>("FileMoveReportUseIncluded", true);
            FileMoveReportUseExcluded = new DataEvent<bool>("FileMoveReportUseExcluded", false);
            FileMoveReportUseUnused = new DataEvent<bool>("FileMoveReportUseUnused", false);
            FileMoveReportShowImageInfo = new DataEvent<bool>("FileMoveReportShowImageInfo", false);

            ExpandAdjustmentFilters = new DataEvent<bool>("ExpandAdjustmentFilters", true);
            ExpandRecipeDetails = new DataEvent<bool>("ExpandRecipeDetails", false);
            ExpandProcessStatus = new DataEvent<bool>("ExpandProcessStatus", true);
            ExpandPositionRequirements = new DataEvent<bool>("ExpandPositionRequirements", true);
            ExpandOverlapRequirements = new DataEvent<bool>("ExpandOverlapRequirements", true);
            ExpandProjectLimits = new DataEvent<bool>("ExpandProjectLimits", false);
            ExpandCheckImageOptions = new DataEvent<bool>("ExpandCheckImageOptions", true);
            ExpandCheckImageAction = new DataEvent<bool>("ExpandCheckImageAction", true);
            ExpandOverlapTolerances = new DataEvent<bool>("ExpandOverlapTolerances", false);
            ExpandOverlapFilters = new DataEvent<bool>("ExpandOverlapFilters", false);
            ExpandOverlapActions = new DataEvent<bool>("ExpandOverlapActions", false);
            ExpandAttitudeLimits = new DataEvent<bool>("ExpandAttitudeLimits", false);
            ExpandAttitudeOptions = new DataEvent<bool>("ExpandAttitudeOptions", false);
            ExpandAttitudeActions = new DataEvent<bool>("ExpandAttitudeActions", false);
            // Built only to take a default template name from; this list goes out of scope when
            // the constructor ends.
            var DefaultTemplates = new List<AdjustmentTemplate>()
            {
                new()
                {
                    // Marked as a factory template; the leading asterisk is part of the stored
                    // name.
                    Name = "*Sharpening",
                    IsFactoryTemplate = true
                }
            };
            AdjustmentTemplateList = new List<AdjustmentTemplate>();
            // FirstOrDefault gives the "*Sharpening" entry here, so the default is "*Sharpening".
            // An empty DefaultTemplates would give null, and ?? turns that into string.Empty.
            DefaultAdjustmentTemplate = new DataEvent<string>("DefaultAdjustmentTemplate", DefaultTemplates.FirstOrDefault()?.Name ?? string.Empty);
            // Must run after the line above, or DefaultAdjustmentTemplate would still be null and
            // reading .Data would throw. It copies the default string as it is at construction
            // time.
            SelectedAdjustmentTemplate = new DataEvent<string>(nameof(SelectedAdjustmentTemplate), DefaultAdjustmentTemplate.Data);

            AdjustmentTemplateListChanged = new TriggerEvent(nameof(AdjustmentTemplateListChanged));
            EditTemplate = new TriggerEvent(nameof(EditTemplate));

            UseGainMapAsDefault = new DataEvent<bool>("UseGainMapAsDefault", false);

            // Empty string means no import format has been chosen yet.
            SelectedEoImportFormat = new DataEvent<string>("SelectedEoImportFormat", string.Empty);

            RestoreWindowsPlaces = new TriggerEvent(nameof(RestoreWindowsPlaces));

            // Debug mode starts off.
            IsDebugMode = new DataEvent<bool>("IsDebugMode", false);

            // Tab index 0 is the default selection.
            SelectedProjectCreateTabNo = new DataEvent<int>("SelectedProjectCreateTabNo", 0);
        }
    }

    /// <summary>
    /// Being a struct, each assignment or list read copies it. default(ServerAddress) has a null
    /// Name and a Socket whose Address is null and Port is 0.
    /// </summary>
    internal struct ServerAddress
    {
        public string Name { get; set; }
        public SocketAddress Socket { get; set; }

        public ServerAddress(string name, SocketAddress socket)
        {
            Name = name;
            Socket = socket;
        }
    }
    /// <summary>
    /// Address is a plain string and Port an int; neither constructor nor setters check format or
    /// range, so any value, including negatives, is stored as given.
    /// </summary>
    internal struct SocketAddress
    {
        public string Address { get; set; }
        public int Port { get; set; }

        public SocketAddress(string address, int port)
        {
            Address = address;
            Port = port;
        }
    }
}
