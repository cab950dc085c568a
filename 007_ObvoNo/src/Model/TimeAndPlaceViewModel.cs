/*
 * Builds, clusters and exports capture points for a time-and-place view. Points come from a
 * synthetic generator or are read from image logs, tab-delimited logs, image metadata folders or
 * location files into GeoPoints. Those are grouped into DataPoints by shared timestamp and
 * position, clustered by DBSCAN over normalized X, Y and time, split into lines, and written back
 * as an image log. The fields _geoPointList, _sites, _exportLogSet and _isDatasetGenerated carry
 * state from the read step to clustering, line detection and export, so a read or generate call
 * must come first. Heavy work runs in Do* methods inside Task.Run, and the async wrappers then
 * publish the results through properties that raise PropertyChanged. AutoProcessIIQsMetadata runs
 * the whole chain without dialogs.
 */
using DalveRix.Logging;
using VelvaTo.CameraSystem;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json;
using ObvoNo.Model.Geo;
using Microsoft.Win32;
using ObvoNo.Model.Readers;
using ObvoNo.Model.Validators;
using ObvoNo.Utility;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.ProjectLog;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;
using WindowsAPICodePack.Dialogs;
using ObvoNo.Model.ImageLog;
using System.Windows;
using ObvoNo.Model.Line;
using VelvaTo.FlightManagement.Helpers;
using Camera = ObvoNo.Model.ImageLog.Camera;
using CameraSystem = ObvoNo.Model.ImageLog.CameraSystem;


namespace ObvoNo.Model
{
    /// <summary>
    /// Serves both as the bindable model for the view and as the IProjectFileValidator that
    /// classifies input files before a project run. Most collection properties are replaced rather
    /// than changed in place, so bindings see a new instance after each read or clustering pass.
    /// </summary>
    public class TimeAndPlaceViewModel : INotifyPropertyChanged, IProjectFileValidator
    {
        private ObservableCollection<DetectedLine> _selectedClusterLines;
        private bool _isClusterSelected;

        /// <summary>
        /// Mode that chooses how RevealPointId is interpreted. Changing the mode resets
        /// RevealPointId to -1.
        /// </summary>
        private PointRevealMode _pointReveal = PointRevealMode.ByIndex;
        /// <summary>
        /// -1 means no point is revealed. Both the PointReveal setter and the initial value use it.
        /// </summary>
        private int _revealPointId = -1;
        /// <summary>
        /// Starts as the executable folder. DoReadLoggedImageFiles and DoReadLoggedImageFile
        /// replace it, and the export SaveFileDialog opens there.
        /// </summary>
        private string _pathToFirstImageLog;
        /// <summary>
        /// Percent of DataPoints that must already carry line info before existing lines are
        /// rebuilt instead of detected. The comparison is strict, so exactly 90 still leads to
        /// detection.
        /// </summary>
        double kPercentageOfCapturePointsWithExistingLineInfoThreshold = 90;
        /// <summary>
        /// Result of the last LineDetector.UpdateDataPointsWithExistingLineInfo call, in percent.
        /// </summary>
        private double _percentageOfDataPointsWithExistingLineInfo;

        /// <summary>
        /// Created in the constructor and used by EvaluatePropertyValueIntegrity.
        /// DoReadLoggedImageFiles builds and trains a separate local instance instead.
        /// </summary>
        private DataProfileAnalyzers _dataProfileAnalyzers;
        /// <summary>
        /// Both sizes start at 0, so NormalizedPointRadius stays 0 until the view reports a
        /// positive width and a positive height.
        /// </summary>
        private double _viewWidth = 0;
        private double _viewHeight = 0;
        private double _normalizedPointRadius;
        private const double kRadius = 0.5;                     // Pixel radius for site positions in ViewBox.
        private const double kSamePointZoneProportion = 0.25;   // Proportion of average X and Y distances between unique tile positions

        /// <summary>
        /// Created by the Seed setter during construction. SitePointCount and every
        /// ConvertCaptureInfos call dereference it without a null check.
        /// </summary>
        private GeoPointGenerator _geoPointGenerator;
        private string _capturePointCount;
        private string _dataPointCount;
        private string _clusterCount;
        private int _multiSelectedClusterCount;
        /// <summary>
        /// Seed value handed to the generator. Reseed increments it, and the Seed setter copies the
        /// generator's actual seed back into it.
        /// </summary>
        private int _incrementalSeed = 1;
        private Random _rnd = new((int)DateTime.Now.Ticks);
        /// <summary>
        /// Replaced with the chosen file when a list of image log paths is read.
        /// </summary>
        private string _imageLogPathsFile = @"C:\Data\Dev\TimeAndPlace Input Data\ImageLogPaths.txt";
        private string _clusteringTime = "s:ms.ticks";
        private string _pointCreationTime = "s:ms.ticks";

        private ObservableCollection<DataPoint> _dataPoints;
        private ObservableCollection<ObveTiaCluster> _obveTiaClusters = new();
        private ObservableCollection<GeoPoint> _geoPoints;
        private ObservableCollection<GeoPoint> _obveTiaPoints;

        /// <summary>
        /// Shared result of the last read or generation. Clustering reads it, and some readers
        /// return it unchanged when they find nothing, so it can hold the previous data set.
        /// </summary>
        private List<GeoPoint> _geoPointList = new();
        /// <summary>
        /// File paths of all images seen by the metadata reader. CheckForMissedImages compares
        /// these against the images that ended up in lines.
        /// </summary>
        private List<string> _imageList = new();
        /// <summary>
        /// Known site positions. Only DoGenerateGlobalGeoEvents fills it, and Init empties it, so
        /// AssignSitePosition tags clusters only for globally generated data.
        /// </summary>
        private GeoPosition[] _sites;
        private List<int> _multiSelectedClusterIndeces = new();
        /// <summary>
        /// Matched against ObveTiaCluster.ClusterIndex, not a position in the collection. Cluster
        /// indices start at 1, so 0 or -1 selects nothing.
        /// </summary>
        private int _selectedClusterIndex = -1;
        private ObveTiaCluster _selectedCluster;
        private string _selectedClusterInfo = "No selected cluster";

        /// <summary>
        /// True only for synthetic data. It is handed to LineDetector.Detect, and the read methods
        /// set it back to false.
        /// </summary>
        private bool _isDatasetGenerated;
        /// <summary>
        /// Set by AutoProcessIIQsMetadata when at least one point carries line info.
        /// FindLinesInSelectedCluster only logs it.
        /// </summary>
        private bool _lineInfoDataWasProvided;
        /// <summary>
        /// Angle limit handed to LineDetector.Detect, exposed as the LineAngleThreshold string
        /// property.
        /// </summary>
        private double _angleDeviationThreshold = 40f;
        private double _avgDistanceDeltaFactor = 2.5;
        private double _avgTimeDeltaFactor = 2.5;
        /// <summary>
        /// Rebuilt for each FindLinesOrUpdateExistingLinesInSelectedCluster call over the selected
        /// cluster's DataPoints.
        /// </summary>
        private LineDetector? _lineDetector;
        private List<DetectedLine> _selectedClusterLinesList;
        /// <summary>
        /// DBSCAN parameters used by DoClusterGeoEvents. The spatial and temporal weights are kept
        /// summing to 1 by their paired setters.
        /// </summary>
        private int _minPoints = 2;
        private double _epsilon = 1.0;
        private double _spatialWeight = 0.5;
        private double _temporalWeight = 0.5;
        private bool _isTileMode = false;
        private bool _isHeatMode = false;
        private bool _showCompassClock = false;
        /// <summary>
        /// Chooses the export layout in ExportLogContent and ExportImageLog. When true, a mission
        /// folder tree is written; when false, a single image log file. The IGI and IIQ reads set
        /// it true, the other reads set it false, and AutoProcessIIQsMetadata forces false before
        /// exporting.
        /// </summary>
        private bool _exportLogSet = false;
        /// <summary>
        /// Static, so the EnableLogging setting is shared by every instance.
        /// </summary>
        private static bool _debugLoggingEnabled = false;

        private Stopwatch _stopwatch = new();  // Used to measure the duration of logic

        /////////////////////////////////////////////////////////////////////////
        public TimeAndPlaceViewModel()
        {
            // Runs first because the Seed setter creates _geoPointGenerator when it is null. That
            // creation ignores the incoming value and uses _incrementalSeed, which is 1 here.
            Seed = _incrementalSeed;
            // Init later calls Clear on these collections, so they must exist before any read or
            // generate call.
            InitCollections();
            _pathToFirstImageLog = AppDomain.CurrentDomain.BaseDirectory;  // App root folder - BaseDirectory is the folder where the application's executable is located
            CreateDataProfileAnalyzers();
        }

        /// <summary>
        /// Classifies a file as an image log or a CSV file. The first validator that accepts the
        /// file decides the type; otherwise the type stays Unknown.
        /// </summary>
        public ValidationResult ValidateEOFile(string fileName, ImageLogFormat format, out IProjectFileValidator.EOType type, ProjectLog projectLog)
        {
            ValidationResult result           = new ValidationResult();
            type = IProjectFileValidator.EOType.Unknown;
            try
            {
                // The image log JSON check runs before the CSV check, so a file accepted by both
                // is reported as ImageLog.
                result = ImageLogValidator.IsImageLogJson(fileName);
                if (result.IsValid)
                {
                    type = IProjectFileValidator.EOType.ImageLog;
                    return result;
                }

                // Only the CSV validator receives the format and the project log.
                result = CsvFileValidator.IsCsvFile(fileName, format, projectLog);
                if (result.IsValid)
                {
                    type = IProjectFileValidator.EOType.CsvFile;
                    return result;
                }
            }
            catch (Exception ex)
            {
                // An exception from either validator leaves type as Unknown and returns an invalid
                // result that carries the message.
                result.Info = $"Unable to read file {fileName}. Exception: {ex.Message}";
                result.IsValid = false;
                Logger.LogWarning(result.Info);
            }

            // Reached when neither validator accepts the file, so the result is the CSV
            // validator's rejection.
            return result;
        }

        public ValidationResult HasMetaData(string fileName)
        {
            // Delegates to ImageMetaDataValidator for a single image file.
            return ImageMetaDataValidator.ValidateImage(fileName);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public double ViewWidth
        {
            get { return _viewWidth; }
            set { 
                if(_viewWidth != value)
                {
                    _viewWidth = value;
                    OnPropertyChanged(nameof(ViewWidth));
                    // Recomputed only when the width actually changes, after the change
                    // notification.
                    UpdateNormalizedRadius();
                }
            }
        }
        public double ViewHeight
        {
            get { return _viewHeight; }
            set
            {
                if (_viewHeight != value)
                {
                    _viewHeight = value;
                    OnPropertyChanged(nameof(ViewHeight));
                    UpdateNormalizedRadius();
                }
            }
        }
        public double NormalizedPointRadius
        {
            get { return _normalizedPointRadius; }
            private set
            {
                if (_normalizedPointRadius != value)
                {
                    _normalizedPointRadius = value;
                    OnPropertyChanged(nameof(NormalizedPointRadius));
                }
            }
        }
        /// <summary>
        /// Converts the fixed pixel radius into a fraction of the smaller view side. For example,
        /// an 800 by 600 view gives 0.5 / 600, about 0.00083. Nothing changes while either side is
        /// 0 or negative.
        /// </summary>
        private void UpdateNormalizedRadius()
        {
            if (_viewWidth > 0 && _viewHeight > 0)
            {
                NormalizedPointRadius = kRadius / Math.Min(_viewWidth, _viewHeight);
            }
        }
        public ObservableCollection<ObveTiaCluster>? ObveTiaClusters
        {
            get => _obveTiaClusters;
            set { _obveTiaClusters = value; OnPropertyChanged(nameof(ObveTiaClusters)); }
        }
        public ObservableCollection<GeoPoint>? ObveTiaPoints
        {
            get => _obveTiaPoints;
            set { _obveTiaPoints = value; OnPropertyChanged(nameof(ObveTiaPoints)); }
        }
        public ObservableCollection<GeoPoint>? GeoPoints
        {
            get => _geoPoints;
            set { _geoPoints = value; OnPropertyChanged(nameof(GeoPoints)); }
        }
        public ObservableCollection<DataPoint>? DataPoints
        {
            get => _dataPoints;
            set { _dataPoints = value; OnPropertyChanged(nameof(DataPoints)); }
        }
        public ObservableCollection<DetectedLine>? SelectedClusterLines
        {
            get => _selectedClusterLines;
            set { _selectedClusterLines = value; OnPropertyChanged(nameof(SelectedClusterLines)); }
        }

        /// <summary>
        /// Holds the indices picked in a multi-selection. Assigning null stores an empty list, so
        /// the count never reads from null.
        /// </summary>
        public List<int>? MultiSelectedClusterIndeces
        {
            get => _multiSelectedClusterIndeces;
            set 
            {
                // Reference comparison, so assigning a new list with the same contents still
                // updates the count and notifies.
                if( _multiSelectedClusterIndeces != value)
                {
                    _multiSelectedClusterIndeces = value ?? new List<int>();
                    MultiSelectedClusterCount = _multiSelectedClusterIndeces.Count;
                    Logger.LogInformation($"MultiSelectedClusterCount: {MultiSelectedClusterCount}");
                    
                    OnPropertyChanged(nameof(MultiSelectedClusterIndeces));
                }
            }
        }

        /// <summary>
        /// Setting a new index also resolves SelectedCluster, which in turn rebuilds the info text
        /// and IsClusterSelected.
        /// </summary>
        public int SelectedClusterIndex
        {
            get => _selectedClusterIndex;
            set
            {
                if (_selectedClusterIndex != value)
                {
                    _selectedClusterIndex = value;
                    if (_selectedClusterIndex >= 0)
                    {
                        // Looks up the cluster by its ClusterIndex. If no cluster matches, for
                        // example after Init has cleared the collection, SelectedCluster becomes
                        // null.
                        SelectedCluster = ObveTiaClusters.FirstOrDefault(c => c.ClusterIndex == _selectedClusterIndex);
                    }
                    else
                    {
                        SelectedCluster = null;
                    }
                    OnPropertyChanged(nameof(SelectedClusterIndex));
                }
            }
        }
        public ObveTiaCluster? SelectedCluster
        {
            get => _selectedCluster;
            set
            {
                // Reference comparison. Assigning the same cluster again does not rebuild
                // SelectedClusterInfo.
                if (_selectedCluster != value)
                {
                    _selectedCluster = value;
                    string msg = "No Selected Cluster";
                    if (_selectedCluster != null)
                    {
                        ObveTiaCluster cluster = _selectedCluster;

                        // A cluster whose marker has no assigned site shows "--", which is the
                        // usual case unless the data came from global generation.
                        string sitename = cluster.SiteMarker.Site != null? cluster.SiteMarker.Site.Tag : "--";

                        string clusterBoundaryCenterLatitude = "--";
                        string clusterBoundaryCenterLongitude = "--";
                        // The boundary center may lack a GeoPoint, in which case both boundary
                        // coordinates show "--".
                        if(cluster.SiteBoundary.Center.GeoPoint != null)
                        {
                            clusterBoundaryCenterLatitude = cluster.SiteBoundary.Center.GeoPoint.LatitudeNorm.ToString("0.00000000");
                            clusterBoundaryCenterLongitude = cluster.SiteBoundary.Center.GeoPoint.LongitudeNorm.ToString("0.00000000");
                        }
                        // Each row pads the label and value left-aligned to 12 and 24 characters,
                        // so the values line up in a monospaced panel. Coordinates use eight
                        // decimals.
                        msg = string.Format("{0,-12} {1,-24}", "iCluster:",   cluster.SiteMarker.ClusterIndex)  + "\n" +
                              string.Format("{0,-12} {1,-24}", "Points:",     cluster.DataPoints.Count)         + "\n" +
                              string.Format("{0,-12} {1,-24}", "Site Tag:",   sitename)                         + "\n" +
                              string.Format("{0,-12} {1,-24}", "Latitude:",   cluster.SiteMarker.LatitudeNorm.ToString("0.00000000")) + "\n" +
                              string.Format("{0,-12} {1,-24}", "Longitude:",  cluster.SiteMarker.LongitudeNorm.ToString("0.00000000")) + "\n" +
                              string.Format("{0,-12} {1,-24}", "C-Cntr Lat:", cluster.Center.LatitudeNorm.ToString("0.00000000")) + "\n" +
                              string.Format("{0,-12} {1,-24}", "C-Cntr Lon:", cluster.Center.LongitudeNorm.ToString("0.00000000")) + "\n" +
                              string.Format("{0,-12} {1,-24}", "B-Cntr Lat:", clusterBoundaryCenterLatitude) + "\n" +
                              string.Format("{0,-12} {1,-24}", "B-Cntr Lon:", clusterBoundaryCenterLongitude);
                    }

                    // Both dependent properties are updated before SelectedCluster itself
                    // notifies, so listeners of SelectedCluster already see the matching info
                    // text.
                    IsClusterSelected = _selectedCluster != null;
                    SelectedClusterInfo = msg;
                    OnPropertyChanged(nameof(SelectedCluster));
                }
            }
        }
        
        public bool IsClusterSelected
        {
            get => _isClusterSelected;
            set { _isClusterSelected = value; OnPropertyChanged(nameof(IsClusterSelected)); }
        }
        public string SelectedClusterInfo
        {
            get => _selectedClusterInfo;
            set { _selectedClusterInfo = value; OnPropertyChanged(nameof(SelectedClusterInfo)); }
        }
        
        public string CapturePointCount
        {
            get => _capturePointCount;
            set { _capturePointCount = value; OnPropertyChanged(nameof(CapturePointCount)); }
        }
        public string DataPointCount
        {
            get => _dataPointCount;
            set { _dataPointCount = value; OnPropertyChanged(nameof(DataPointCount)); }
        }
        public string ClusterCount
        {
            get => _clusterCount;
            set { _clusterCount = value; OnPropertyChanged(nameof(ClusterCount)); }
        }
        public int MultiSelectedClusterCount
        {
            get => _multiSelectedClusterCount;
            set { _multiSelectedClusterCount = value; OnPropertyChanged(nameof(MultiSelectedClusterCount)); }
        }
        public string PointCreationTime
        {
            get => _pointCreationTime;
            set { _pointCreationTime = value; OnPropertyChanged(nameof(PointCreationTime)); }
        }
        public string ClusteringTime
        {
            get => _clusteringTime;
            set { _clusteringTime = value; OnPropertyChanged(nameof(ClusteringTime)); }
        }

        public int Seed
        {
            // Before the generator exists, the getter reports the stored seed instead.
            get
            {
                if (_geoPointGenerator == null)
                {
                    return _incrementalSeed;
                }
                return _geoPointGenerator.Seed;
            }
            set
            {
                // When no generator exists yet, one is created from _incrementalSeed and the
                // incoming value is not used.
                if (_geoPointGenerator == null)
                {
                    _geoPointGenerator = new GeoPointGenerator(_incrementalSeed);
                }
                else
                {
                    _geoPointGenerator.Seed = value;
                }

                // Copies the generator's seed back so that Reseed continues from the value
                // actually in use.
                _incrementalSeed = _geoPointGenerator.Seed;
                OnPropertyChanged(nameof(Seed));
            }
        }
        /// <summary>
        /// Passes straight through to the generator, which the constructor has already created.
        /// </summary>
        public int SitePointCount
        {
            get => _geoPointGenerator.SitePointCount;
            set 
            { 
                _geoPointGenerator.SitePointCount = value;
                OnPropertyChanged(nameof(SitePointCount));
            }
        }
        public bool IsTileMode
        {
            get { return _isTileMode; }
            set { _isTileMode = value; OnPropertyChanged(nameof(IsTileMode)); }
        }
        public bool IsHeatMode
        {
            get { return _isHeatMode; }
            set { _isHeatMode = value; OnPropertyChanged(nameof(IsHeatMode)); }
        }
        public bool ShowCompassClock
        {
            get { return _showCompassClock; }
            set { _showCompassClock = value; OnPropertyChanged(nameof(ShowCompassClock)); }
        }

        /// <summary>
        /// Exposed as text for two-decimal display. Changing it also sets TemporalWeight to the
        /// complement, so the two weights sum to 1.
        /// </summary>
        public string SpatialWeight
        {
            get => _spatialWeight.ToString("0.00");
            set
            {
                // Commas are turned into dots before parsing with the invariant culture. This
                // accepts input typed with a comma decimal separator and the complement strings
                // built with ToString under such a culture. Text that is not a number makes
                // double.Parse throw.
                double newValue = double.Parse(value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                if (_spatialWeight != newValue)
                {
                    _spatialWeight = newValue;
                    // The two setters call each other, and the loop stops when a parsed complement
                    // equals the stored value. For example, setting 0.3 stores 0.3, then
                    // TemporalWeight receives 0.7. Its setter sends back 1 - 0.7, which in double
                    // arithmetic is 0.30000000000000004. That differs from 0.3, so it is stored,
                    // and its complement parses back to exactly 0.7, which ends the exchange.
                    TemporalWeight = (1 - _spatialWeight).ToString();
                    OnPropertyChanged(nameof(SpatialWeight));
                }
            }
        }
        public string TemporalWeight
        {
            get => _temporalWeight.ToString("0.00");
            set
            {
                double newValue = double.Parse(value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                if (_temporalWeight != newValue)
                {
                    _temporalWeight = newValue;
                    // Mirror of the SpatialWeight pairing, so a change from either side keeps the
                    // pair summing to 1.
                    SpatialWeight = (1 - _temporalWeight).ToString();
                    OnPropertyChanged(nameof(TemporalWeight));
                }
            }
        }
        /// <summary>
        /// Radius handed to DBSCAN in DoClusterGeoEvents. The clustering input is normalized to 0
        /// to 1 per axis, so epsilon is in those units.
        /// </summary>
        public string Epsilon
        {
            get => _epsilon.ToString("R"); // Round-trip format for double to preserve full precision
            set
            {
                double newValue = double.Parse(value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                if (_epsilon != newValue)
                {
                    _epsilon = newValue;
                    OnPropertyChanged(nameof(Epsilon));
                }
            }
        }
        /// <summary>
        /// Angle deviation limit for LineDetector.Detect. The "R" format lets the text round-trip
        /// to the same double.
        /// </summary>
        public string LineAngleThreshold
        {
            get => _angleDeviationThreshold.ToString("R");
            set
            {
                double newValue = double.Parse(value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                if (_angleDeviationThreshold != newValue)
                {
                    _angleDeviationThreshold = newValue;
                    OnPropertyChanged(nameof(LineAngleThreshold));
                }
            }
        }
        /// <summary>
        /// Multiplier handed to LineDetector.Detect for distances between points in a line.
        /// </summary>
        public string AvgDistanceDeltaFactor
        {
            get => _avgDistanceDeltaFactor.ToString("R");
            set
            {
                double newValue = double.Parse(value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                if (_avgDistanceDeltaFactor != newValue)
                {
                    _avgDistanceDeltaFactor = newValue;
                    OnPropertyChanged(nameof(AvgDistanceDeltaFactor));
                }
            }
        }
        /// <summary>
        /// Multiplier handed to LineDetector.Detect for time gaps between points in a line.
        /// </summary>
        public string AvgTimeDeltaFactor
        {
            get => _avgTimeDeltaFactor.ToString("R");
            set
            {
                double newValue = double.Parse(value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                if (_avgTimeDeltaFactor != newValue)
                {
                    _avgTimeDeltaFactor = newValue;
                    OnPropertyChanged(nameof(AvgTimeDeltaFactor));
                }
            }
        }

        public int RevealPointId
        {
            get { return _revealPointId; }
            set
            {
                if( _revealPointId != value)
                {
                    _revealPointId = value;
                    OnPropertyChanged(nameof(RevealPointId));
                }
            }
        }

        /// <summary>
        /// Switching the mode clears the revealed point, because an id chosen under one mode is not
        /// reused under another.
        /// </summary>
        public PointRevealMode PointReveal
        {
            get { return _pointReveal; }
            set
            {
                if (_pointReveal != value)
                {
                    _pointReveal = value;
                    RevealPointId = -1;
                    OnPropertyChanged(nameof(PointReveal));
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////
        /// Synthetic data using pattern generator
        /// 
        public async void GenerateGlobalGeoPointsAsync()
        {
            // Clears counts, collections and selection before new data arrives, so the view never
            // mixes old clusters with new points.
            Init();
            PointCreationTime = "Working...";

            // The generation runs on a thread-pool thread. The assignments after the await run on
            // the calling context, so the bound collections change there.
            var result       = await Task.Run(() => DoGenerateGlobalGeoEvents());
            var sitePoints   = result.Item1;
            var geoPointList = result.Item2;
            var pointsTime   = result.Item3;

            // The site points from the generator are shown as ObveTiaPoints next to the generated
            // capture points.
            ObveTiaPoints = new ObservableCollection<GeoPoint>(sitePoints);
            GeoPoints = new ObservableCollection<GeoPoint>(geoPointList);
            PointCreationTime = pointsTime;
            CapturePointCount = GeoPoints.Count.ToString();
            // Before clustering, each capture point counts as its own data point, so both counters
            // show the same number.
            DataPointCount    = CapturePointCount;
        }
        /// <summary>
        /// Same flow as GenerateGlobalGeoPointsAsync, but the data comes from the line pattern
        /// generator around a single site.
        /// </summary>
        public async void GenerateLocalGeoPointsAsync()
        {
            Init();
            PointCreationTime = "Working...";

            var result       = await Task.Run(() => DoGenerateLocalGeoEvents());
            var sitePoints   = result.Item1;
            var geoPointList = result.Item2;
            var pointsTime   = result.Item3;

            ObveTiaPoints     = new ObservableCollection<GeoPoint>(sitePoints);
            GeoPoints         = new ObservableCollection<GeoPoint>(geoPointList);
            PointCreationTime = pointsTime;
            CapturePointCount = GeoPoints.Count.ToString();
            DataPointCount    = CapturePointCount;
        }

        /// <summary>
        /// Classifies a chosen file name. "ImageLogPaths.txt" in any letter case gives false,
        /// meaning a list of log paths. Any other name containing "ImageLog" gives true, meaning a
        /// single log. Anything else gives null. The Contains check is case-sensitive, so
        /// "imagelog.txt" gives null while "IMAGELOGPATHS.TXT" gives false.
        /// </summary>
        public static bool? GetSingleLogFileStatus(string filename)
        {
            if (string.Equals(filename, "ImageLogPaths.txt", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            else if (filename.Contains("ImageLog"))
            {
                return true;
            }

            return null;
        }
        public async void ReadLoggedImageFilesAsync()
        {
            // Cleared because logged data is real data, which changes how LineDetector.Detect
            // treats it later.
            _isDatasetGenerated = false;
            Init();
            string initialPath = AppDomain.CurrentDomain.BaseDirectory;
            var filePath = DoSelectFileDialog(initialPath);
            // An empty path means the dialog was cancelled. Init has already cleared the view at
            // this point.
            if (filePath.Length == 0)
                return;

            string filename = Path.GetFileName(filePath);
            var isSingleImageLog = GetSingleLogFileStatus(filename);
            // A null result stops here with a message box, before any reading starts.
            if( isSingleImageLog == null)
            {
                string msg = $"The file with path {filePath} is neither an 'ImageLog.txt' nor an 'ImageLogPaths.txt'";
                await PopupMessage.Show(IMessageBoxService.NoMessageNumber, "Invalid File", msg, null, true);
                return;
            }

            PointCreationTime = "Working...";
            // The reader runs off the calling thread, and isSingleImageLog.Value is safe here
            // because null was handled above.
            var result = await Task.Run(() => DoReadLoggedImageFiles(filePath, isSingleImageLog.Value));
            var geoPointList = result.Item1;
            var pointsTime   = result.Item2;
            CapturePointCount = geoPointList.Count.ToString();

            GeoPoints = new ObservableCollection<GeoPoint>(geoPointList);
            PointCreationTime = pointsTime;
        }
        /// <summary>
        /// Reads two preset image logs and writes their speed differences to the debug log. Nothing
        /// in the view changes.
        /// </summary>
        public async void CompareLoggedImageFilesAsync()
        {
            string imageLogPath1 = "C:\\Data\\Temp\\Louisville\\FromImageLogImport.txt";
            string imageLogPath2 = "C:\\Data\\Temp\\Louisville\\Missions\\Mission 2025-08-05 16.29.50 GMT+0200\\ImageLog.txt";

            await Task.Run(() => CompareLoggedImageFiles(imageLogPath1, imageLogPath2));
        }
        /// <summary>
        /// Reads a tab-delimited log through ExifTabLogReader, following the same reset, pick, read
        /// and publish steps as the other readers.
        /// </summary>
        public async void ReadExifTabLogFileAsync()
        {
            _isDatasetGenerated = false;
            Init();
            string initialPath = @"\\fileserver.example\Inbox";
            var filePath = DoSelectFileDialog(initialPath);
            if (filePath.Length == 0)
                return;

            PointCreationTime = "Working...";
            var result = await Task.Run(() => DoReadExifTabLogFile(filePath));
            var geoPointList = result.Item1;
            var pointsTime = result.Item2;
            CapturePointCount = geoPointList.Count.ToString();

            GeoPoints = new ObservableCollection<GeoPoint>(geoPointList);
            PointCreationTime = pointsTime;
        }
        /// <summary>
        /// Reads image metadata from one or more picked folders. _exportLogSet becomes true inside
        /// the read, so a later export writes a mission folder tree.
        /// </summary>
        public async void ReadIIQsMetadataAsync()
        {
            _isDatasetGenerated = false;
            Init();
            List<string> folderPaths = DoSelectFolderDialog(true);
            if (folderPaths.Count == 0)
                return;

            // The progress job group is handed to the background read and closed with Done after
            // the results are published.
            var jobGroup = MultiProgressBar.Create("Read IIQ files");
            var result = await Task.Run(() => DoReadIIQImagesMetadata(folderPaths, jobGroup, null));
            var geoPointList = result.Item1;
            var pointsTime   = result.Item2;
            CapturePointCount = geoPointList.Count.ToString();

            GeoPoints = new ObservableCollection<GeoPoint>(geoPointList);
            PointCreationTime = pointsTime;
            jobGroup.Done();
        }
        /// <summary>
        /// Reads EO logs only. Passing null folders sends DoReadIgiImageLogsAndIIQs down the branch
        /// that numbers points without an image id.
        /// </summary>
        public async void ReadIgiImageLogsAsync()
        {
            _isDatasetGenerated = false;
            Init();

            // Select EO Logs
            //
            string initialPath = @"D:\\D:\FlightPlans\AeroStudio";
            List<string> logFilePaths = DoSelectFilesDialog(initialPath, "Select EO Logs");
            if (logFilePaths.Count == 0)
                return;

            var jobGroup = MultiProgressBar.Create("Read EO Logs");
            PointCreationTime = "Working...";
            ImageLogFormat format = new ImageLogFormat();
            // A default ImageLogFormat is used because no format is chosen in this path.
            var result = await Task.Run(() => DoReadIgiImageLogsAndIIQs(logFilePaths, null, format, jobGroup));
            
            var geoPointList = result.Item1;
            var pointsTime = result.Item2;
            CapturePointCount = geoPointList.Count.ToString();

            GeoPoints = new ObservableCollection<GeoPoint>(geoPointList);
            PointCreationTime = pointsTime;
            jobGroup.Done();
        }
        /// <summary>
        /// Reads EO logs and merges them with image metadata from the picked folders. Cancelling
        /// either dialog stops before anything is read.
        /// </summary>
        public async void ReadIgiImageLogsAndIIQsAsync()
        {
            _isDatasetGenerated = false;
            Init();

            // Select EO Logs
            //
            string initialPath = @"\\fileserver.example\Library\Demo_Data\30_R&D\XXXX_Testdata\06_CustomerA\Sample_data\eo";
            List<string> logFilePaths = DoSelectFilesDialog(initialPath, "Select EO Logs");
            if (logFilePaths.Count == 0)
                return;

            // Select IIQ folders
            //
            List<string> imageFolderPaths = DoSelectFolderDialog(true, "Select IIQ folders");
            // Cancelling the folder dialog returns after Init has already cleared the view.
            if (imageFolderPaths.Count == 0)
                return;

            var jobGroup = MultiProgressBar.Create("Read IGI Logs and IIQ files");
            PointCreationTime = "Working...";
            ImageLogFormat format = new ImageLogFormat();
            // Both path lists are passed, so capture infos from the logs are updated with metadata
            // from the image folders.
            var result = await Task.Run(() => DoReadIgiImageLogsAndIIQs(logFilePaths, imageFolderPaths, format, jobGroup));
            var geoPointList = result.Item1;
            var pointsTime = result.Item2;
            CapturePointCount = geoPointList.Count.ToString();

            GeoPoints = new ObservableCollection<GeoPoint>(geoPointList);
            PointCreationTime = pointsTime;
            jobGroup.Done();
        }

        /// <summary>
        /// Reads a list of locations and reports the footprint of the first four points in
        /// SelectedClusterInfo. Unlike the other readers it does not call Init, so existing
        /// clusters stay in the collections.
        /// </summary>
        public async void ReadLocationsFileAsync()
        {
            _isDatasetGenerated = false;
            string initialPath = @"C:\Data\Dev\TimeAndPlace Input Data";
            var filePath = DoSelectFileDialog(initialPath);
            if (filePath.Length == 0)
                return;

            // On an empty file the reader returns whatever _geoPointList held before, which is
            // then counted below.
            var geoPointList = await Task.Run(() => DoReadLocationsFile(filePath));
            // Four corners are needed because the edges below read indices 0 to 3.
            if (geoPointList.Count < 4)
            {
                Logger.LogInformation("At least four locations are required for a footprint");
                return;
            }
            foreach (var point in geoPointList)
            {
                Logger.LogInformation($"Latitude: {point.LatitudeNorm}, Longitude: {point.LongitudeNorm}");
            }

            string footPrintText = "IsSortedClockwise: ";
            // The points are reordered clockwise only when they are not already clockwise. The
            // sorted list is kept only if a second check confirms the order.
            if (!GeoRelative.IsSortedClockwise(geoPointList))
            {
                footPrintText += "FALSE";
                Logger.LogInformation($"{footPrintText} Fixing...");
                var result = GeoRelative.SortPointsClockwise(geoPointList);
                if (!GeoRelative.IsSortedClockwise(result))
                {
                    Logger.LogInformation($" Fix FAILED!");
                }
                else
                {
                    footPrintText += " was FIXED!";
                    geoPointList = result;
                }
            }
            else
            {
                footPrintText += "TRUE";
            }
            // Rotates the order so the northwest-most point comes first. A shift of 0 means it
            // already was first, and the list is kept.
            var (newGeoPoints, seqShift) = GeoRelative.ResequencePointsFromNorthwestMostPoint(geoPointList);
            if (seqShift > 0)
            {
                Logger.LogInformation($"Points resequenced");
                footPrintText = footPrintText + " Resequenced";
                geoPointList = newGeoPoints;
            }

            // Edges A to D run 0-1, 1-2, 2-3 and 3-0 through the first four points only. Any
            // further points appear in the location text but not in the edges.
            FootprintEdges edges = new FootprintEdges();
            edges.A = GeoRelative.CalculateEuclideanDistance(geoPointList[0], geoPointList[1]);
            edges.B = GeoRelative.CalculateEuclideanDistance(geoPointList[1], geoPointList[2]);
            edges.C = GeoRelative.CalculateEuclideanDistance(geoPointList[2], geoPointList[3]);
            edges.D = GeoRelative.CalculateEuclideanDistance(geoPointList[3], geoPointList[0]);
            edges.Calculate();
            footPrintText = footPrintText + "\n" + edges.ToString();

            // One GeoLocation text per point, each on its own line, appended after the edge
            // report.
            string geoLocationLog = "\n";
            foreach (GeoPoint geoPoint in geoPointList)
            {
                geoLocationLog = geoLocationLog + $"{geoPoint.CaptureInfo.GeoLocation}" + "\n";
            }
            footPrintText = footPrintText + geoLocationLog;



            // The cluster info panel is used here to show the footprint report.
            SelectedClusterInfo = footPrintText;
            CapturePointCount = geoPointList.Count.ToString();
            GeoPoints = new ObservableCollection<GeoPoint>(geoPointList);
            PointCreationTime = "n/a";
        }

        /// <summary>
        /// Resets counters, collections and selection. Pass false to keep the timing texts, as
        /// clustering does, so the point creation time survives.
        /// </summary>
        private void Init(bool initTimes = true)
        {
            CapturePointCount       = "-";
            DataPointCount          = "-";
            ClusterCount            = "-";
            if (initTimes)
            {
                PointCreationTime   = "s:ms:ticks";
                ClusteringTime      = "s:ms:ticks";
            }
            // Clear is used here, while the readers later assign new collections, so this needs
            // the collections created by InitCollections.
            DataPoints.Clear();
            ObveTiaClusters.Clear();
            ObveTiaPoints.Clear();
            GeoPoints.Clear();

            // Emptying the sites means AssignSitePosition finds no site until global generation
            // runs again.
            _sites                  = new GeoPosition[0];
            SelectedCluster         = null;
            IsClusterSelected       = false;

            _selectedClusterLinesList = new List<DetectedLine>();
            SelectedClusterLines    = new ObservableCollection<DetectedLine>(_selectedClusterLinesList);
            // Index 0 matches no cluster because indices start at 1. The setter runs only when the
            // index actually changes.
            SelectedClusterIndex    = 0; 
        }

        /// <summary>
        /// Returns an empty list when the dialog is cancelled, one folder in single-select mode, or
        /// every picked folder in multi-select mode.
        /// </summary>
        private List<string> DoSelectFolderDialog(bool multiSelect = false, string titleText = "")
        {
            List<string> folderPath = new();

            CommonOpenFileDialog fileDialog = new CommonOpenFileDialog()
            {
                IsFolderPicker  = true,                 // This makes it a folder dialog
                Multiselect     = multiSelect,
                Title           = titleText.Length > 0? titleText : "Select a folder",
                DefaultDirectory= Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };

            // The dialog opens on the desktop. Callers only check for an empty list.
            if (fileDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                if (multiSelect == false)
                {
                    folderPath.Add(fileDialog.FileName);
                }
                else
                {
                    folderPath = fileDialog.FileNames.ToList();
                }
            }

            return folderPath;
        }
        /// <summary>
        /// Returns "" on cancel, which every caller treats as a stop signal. An empty initialPath
        /// falls back to the desktop.
        /// </summary>
        private string DoSelectFileDialog(string initialPath = "")
        {
            if (initialPath == "")
            {
                initialPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            string filePath = "";

            CommonOpenFileDialog fileDialog = new CommonOpenFileDialog();
            fileDialog.Title = "Select a file";
            fileDialog.IsFolderPicker = false;
            fileDialog.InitialDirectory = initialPath;

            // Show the dialog and process the result
            if (fileDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                filePath = fileDialog.FileName;
            }

            return filePath;
        }
        /// <summary>
        /// Multi-select file picker. It returns an empty list on cancel and falls back to the
        /// desktop when no initial path is given.
        /// </summary>
        private List<string> DoSelectFilesDialog(string initialPath = "", string titleText = "")
        {
            if (initialPath == "")
            {
                initialPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            List<string> filePaths = new List<string>();

            CommonOpenFileDialog fileDialog = new CommonOpenFileDialog();
            fileDialog.Title = titleText.Length > 0 ? titleText : "Select a file";
            fileDialog.IsFolderPicker = false;
            fileDialog.InitialDirectory = initialPath;
            fileDialog.Multiselect = true;

            // Show the dialog and process the result
            if (fileDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                filePaths = fileDialog.FileNames.ToList();
            }

            return filePaths;
        }

        /// <summary>
        /// Converts each latitude and longitude pair from the reader into a GeoPoint through the
        /// generator, and stores the result in _geoPointList.
        /// </summary>
        private List<GeoPoint> DoReadLocationsFile(string filePath)
        {
            List<(double Latitude, double Longitude)>? allLocations = null;

            var geoLocationReader = new GeoLocationReader(filePath, out allLocations);

            if (geoLocationReader.AllLocations.Any() == false)
            {
                Logger.LogInformation("No locations!");
                // With no locations the previous _geoPointList is returned unchanged, not an empty
                // list.
                return _geoPointList;
            }

            _geoPointList = _geoPointGenerator.ConvertCaptureInfos(geoLocationReader.AllLocations);
            return _geoPointList;
        }

        /// <summary>
        /// Convenience overload for the UI. It asks for the output location by dialog and wraps the
        /// export in its own progress group.
        /// </summary>
        public string ExportLogContent(bool showInExplorer)
        {
            var jobGroup = MultiProgressBar.Create("Add LogEntry");
            string path = ExportLogContent(showInExplorer, jobGroup, null);
            jobGroup.Done();

            return path;
        }
        /// <summary>
        /// Exports the selected cluster and returns the written location, or "" when nothing was
        /// written. With _exportLogSet, folderPath is the parent of a new Missions tree; otherwise
        /// it is the folder for a single ImageLog.txt. An empty folderPath opens a dialog in either
        /// mode.
        /// </summary>
        public string ExportLogContent(bool showInExplorer, IProgressBarJobGroup jobGroup, ProjectLog projectLog, string folderPath = "", CameraSystemConfiguration? cameraSystemConfiguration = null)
        {
            string path = "";
            if (_exportLogSet)
            {
                if (folderPath == "")
                {
                    // Single-select folder dialog, so at most the first entry is used.
                    var folderPaths = DoSelectFolderDialog();
                    if (folderPaths != null && folderPaths.Count > 0)
                    {
                        folderPath = folderPaths[0];
                    }
                    // A cancelled folder dialog leaves folderPath empty, which is logged and
                    // returned as "".
                    if (folderPath.Length == 0)
                    {
                        projectLog?.Add(LogEntry.Information("Time&Place", "Export ImageLog skipped - no folder", "SelectFolderDialog canceled")); ;
                        return "";
                    }
                }

                try
                {
                    projectLog?.Add(LogEntry.Information("Time&Place", "Export ImageLog", $"File: " + folderPath)); ;
                    // false from ExportImageLog, mainly when no cluster is selected, is reported
                    // as an empty image log and returns "".
                    if (true != ExportImageLog(folderPath, jobGroup, projectLog))
                    {
                        projectLog?.Add(LogEntry.Error("Time&Place", "ImageLog is empty", "")); ;
                        return "";
                    }
                    // ExportImageLog creates the Missions subfolder under folderPath, so this is
                    // the folder shown and returned.
                    path = folderPath + @"\Missions";
                    if (showInExplorer)
                    {
                        ShowInExplorer(path, false);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from folder creation or writing end up here. path stays ""
                    // because it is assigned only after a successful export.
                    PopupMessage.Show(IMessageBoxService.NoMessageNumber, "Error", "Error saving log content: " + ex.Message, null, false);
                }
            }
            else
            {
                // Open SaveFileDialog
                string filePath = "";
                if (folderPath == "")
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    // The save dialog opens in the folder of the last image log read, or in the
                    // executable folder if none was read.
                    saveFileDialog.InitialDirectory = PathToFirstImageLog;
                    saveFileDialog.Filter = "All files (*.*)|*.*";
                    saveFileDialog.Title = "Save File";
                    bool? result = saveFileDialog.ShowDialog();

                    if (result != null && (bool)result)
                    {
                        filePath = saveFileDialog.FileName;
                    }
                }
                else
                {
                    // With a folder given, as in AutoProcessIIQsMetadata, the file name is fixed
                    // to ImageLog.txt.
                    filePath = Path.Combine(folderPath, "ImageLog.txt");
                }
                projectLog?.Add(LogEntry.Information("Time&Place", "Export ImageLog", $"File: " + filePath)); ;
                try
                {
                    // The camera system configuration is passed only in this single-file mode,
                    // where ExportImageLog writes it as CameraSystem.json beside the log.
                    if (true != ExportImageLog(filePath, jobGroup, projectLog, cameraSystemConfiguration))
                    {
                        projectLog?.Add(LogEntry.Error("Time&Place", "ImageLog is empty", "")); ;
                        return "";
                    }
                    path = filePath;
                    if (showInExplorer)
                    {
                        // Called with isPathToFile true, which passes the path to explorer as-is.
                        ShowInExplorer(path, true); 
                    }
                }
                catch (Exception ex)
                {
                    projectLog?.Add(LogEntry.Information("Time&Place", "Error saving ImageLog", "Exception: " + ex.Message)); ;
                    PopupMessage.Show(IMessageBoxService.NoMessageNumber, "Error", "Error saving file: " + ex.Message, null, false);
                }
            }

            return path;
        }

        // Warning: This function will stop working if the
        // Camera Configuration ENUM list is changed!
        public static CameraOrientationType GetCameraOrientation(string position, string colorType)
        {
            // Maps a camera's position text to an orientation. The position and color strings must
            // match the case labels exactly, since switch compares strings ordinally.
            switch (position)
            {
                case "Front":
                    return CameraOrientationType.OVERSIDE;
                case "Back":
                    return CameraOrientationType.AFTSIDE;
                case "Left":
                    return CameraOrientationType.PORTSIDE;
                case "Right":
                    return CameraOrientationType.STARBOARD;
                case "Center":
                    // A "Center" camera with RGB color points down. Any other color leaves the
                    // switch and falls to the NIR check below.
                    if (colorType == "RGB")
                    {
                        return CameraOrientationType.DOWN;
                    }
                    else
                    {
                        break;
                    }
                default:
                    // Unknown positions return the enum's default value, the member whose
                    // underlying value is 0.
                    return default;
            }

            // Only reachable for "Center" cameras whose color is not RGB. "Center" with NIR gives
            // CALIB, and any other color gives the default value.
            if (colorType == "NIR")
            {
                return CameraOrientationType.CALIB;
            }

            return default;  // Suitable default for non-specific orientations
        }

        /// <summary>
        /// Builds or updates one TimestampedImageLogEntry per capture in the selected cluster, then
        /// writes them. With _exportLogSet it writes a mission folder under path; otherwise it
        /// writes path as the log file. It returns false when no cluster is selected, or in
        /// single-file mode when serialization yields an empty string.
        /// </summary>
        public bool ExportImageLog(string path, IProgressBarJobGroup jobGroup, ProjectLog projectLog, CameraSystemConfiguration? cameraSystemConfiguration = null)
        {
            bool success = true;

            // A cluster must be selected; AutoProcessIIQsMetadata selects index 1 before
            // exporting.
            if (SelectedCluster == null)
            {
                projectLog?.Add(LogEntry.Warning("ExportImageLog", "Could not find any clusters"));
                Logger.LogWarning("Could not find any clusters");
                return false;
            }

            int dataPointCount = 0;
            int speedPointCount = 0;
            // The job maximum is the number of DataPoints, while the loop below advances once per
            // GeoPoint, so one DataPoint with several GeoPoints advances it several times.
            IProgressBar jobA = jobGroup.AddJob("Collect ImageData");
            jobA.SetMax(SelectedCluster.DataPoints.Count);
            CameraConfiguration? cameraConfig = null;
            
            // Entries are collected in DataPoint order, then GeoPointSet order. This order later
            // decides which entries count as the mission start and end.
            foreach( var dataPoint in  SelectedCluster.DataPoints)
            {
                foreach( var geoPoint in dataPoint.GeoPointSet)
                {
                    dataPointCount++;
                    // Counts captures that have a positive ground speed, used only in the summary
                    // log entry.
                    speedPointCount += (geoPoint.CaptureInfo.GroundSpeed > 0)? 1 : 0;
                    jobA.UpdateProgress(1, $"LogEntry for point {dataPoint.EventId}");
                    // A capture that already has a log entry only gets its line, number-in-line
                    // and pass overwritten from the grouping results. Everything else in the entry
                    // is kept.
                    if ( geoPoint.CaptureInfo != null && geoPoint.CaptureInfo.LogEntry != null)
                    {
                        geoPoint.CaptureInfo.LogEntry.ImageLogEntry.LineNum = geoPoint.DataPoint.LineNumber;
                        geoPoint.CaptureInfo.LogEntry.ImageLogEntry.NumInLine = geoPoint.DataPoint.NumberInLine;
                        geoPoint.CaptureInfo.LogEntry.ImageLogEntry.ImageCollectionIndex = geoPoint.DataPoint.Pass;
                        string str = $"LineNo: {geoPoint.CaptureInfo.LogEntry.ImageLogEntry.LineNum}->{geoPoint.DataPoint.LineNumber}\r\n" +
                                     $"NoInLine: {geoPoint.CaptureInfo.LogEntry.ImageLogEntry.NumInLine}->{geoPoint.DataPoint.NumberInLine}\r\n" +
                                     $"Pass: {geoPoint.CaptureInfo.LogEntry.ImageLogEntry.ImageCollectionIndex}->{geoPoint.DataPoint.Pass}\r\n" +
                                     $"Dual Head Side: {geoPoint.CaptureInfo.DualHeadCameraSide}";
                        projectLog?.Add(LogEntry.Information("ExportImageLog", $"LogEntry updated for point {dataPoint.EventId}", str));
                    }
                    else
                    {
                        // A right-head capture of a dual-head pair gets no new entry here, so it
                        // is left out of the collected list below.
                        if (geoPoint.CaptureInfo.DualHeadCameraSide == "R")
                        {
                            projectLog?.Add(LogEntry.Information("ExportImageLog", $"Point {dataPoint.EventId}: Dual Head R found", "Skipped, Left is master"));
                            continue;
                        }

                        // cameraConfig is rebuilt for each point; an orientation the creator does
                        // not know leaves it null.
                        CameraConfigurationCreator.GetCameraConfigurationBasedOnOldOrientationType(GetCameraOrientation(geoPoint.CaptureInfo.CameraConfigPosition, geoPoint.CaptureInfo.CameraConfigColorType),
                                                                                          geoPoint.CaptureInfo.HwCameraConfigCameraModel,
                                                                                          (int)geoPoint.CaptureInfo.HwCameraConfigFocalLength, 
                                                                                          out cameraConfig);

                        string infoText = $"Pos: {geoPoint.CaptureInfo.CameraConfigPosition}, Color: {geoPoint.CaptureInfo.CameraConfigColorType}, Model:{geoPoint.CaptureInfo.HwCameraConfigCameraModel}";
                        // The camera configuration name is logged as null when the creator found
                        // no configuration for this orientation and model.
                        projectLog?.Add(LogEntry.Information("ExportImageLog", $"Get CameraConfig, name:{cameraConfig?.Name}", infoText));

                        // New entries copy the capture info fields as they are. Line,
                        // number-in-line and pass come from the DataPoint, which holds the result
                        // of line detection. GPS hours and minutes are narrowed to byte.
                        var logEntry = new TimestampedImageLogEntry()
                        {
                            TimeString      = geoPoint.CaptureInfo.LogEntryTime,
                            ImageLogEntry   = new ImageLogEntry()
                            {
                                ImageID              = geoPoint.ImageID,
                                EventId              = geoPoint.EventId,
                                CameraSerialNo       = geoPoint.CaptureInfo.CameraSerialNo,
                                CameraModel          = geoPoint.CaptureInfo.CameraModel,
                                ImageCollectionIndex = geoPoint.DataPoint.Pass,
                                LineNum              = geoPoint.DataPoint.LineNumber,
                                NumInLine            = geoPoint.DataPoint.NumberInLine,
                                RawFilePath          = geoPoint.CaptureInfo.RawFilePath,
                                State                = geoPoint.CaptureInfo.State,
                                VerticalSpeed        = geoPoint.CaptureInfo.VerticalSpeed,
                                GroundSpeed          = geoPoint.CaptureInfo.GroundSpeed,
                                GroundTrack          = geoPoint.CaptureInfo.GroundTrack,
                                ShutterSpeed         = geoPoint.CaptureInfo.ShutterSpeed,
                                ISO                  = geoPoint.CaptureInfo.ISO,
                                Aperture             = geoPoint.CaptureInfo.Aperture,
                                Position             = new ()
                                {
                                        Latitude = geoPoint.CaptureInfo.Latitude,
                                        Longitude = geoPoint.CaptureInfo.Longitude,
                                        Altitude = geoPoint.CaptureInfo.Altitude,
                                        Yaw = geoPoint.CaptureInfo.Yaw,
                                        Pitch = geoPoint.CaptureInfo.Pitch,
                                        Roll = geoPoint.CaptureInfo.Roll
                                },
                                Time = new ()
                                {
                                    Day = geoPoint.CaptureInfo.Day,
                                    Month = geoPoint.CaptureInfo.Month,
                                    Year = geoPoint.CaptureInfo.Year,
                                    GPSHours = (byte)geoPoint.CaptureInfo.GPSHours,
                                    GPSMinutes = (byte)geoPoint.CaptureInfo.GPSMinutes,
                                    GPSSeconds = (double)geoPoint.CaptureInfo.GPSSeconds,
                                    GPSWeekSeconds = geoPoint.CaptureInfo.GPSWeekSeconds,
                                    GpsWeeks = geoPoint.CaptureInfo.GPSWeek
                                },
                                CameraConfiguration = cameraConfig,
                            }
                        };
                        var entry = logEntry.ImageLogEntry;
                        projectLog?.Add(LogEntry.Information("ExportImageLog", $"ImageLog entry created L{entry.LineNum}#{entry.NumInLine}", "SerialNo: " + entry.CameraSerialNo));
                        
                        // Storing the entry on the capture info lets the collection pass below,
                        // and any later export, pick it up.
                        geoPoint.CaptureInfo.LogEntry = logEntry;
                    }
                }
            }
            projectLog?.Add(LogEntry.Information("ExportImageLog", $"No of points: {dataPointCount} Points with ground speed: {speedPointCount}"));

            // Debug dump of every capture's entry, enabled through EnableLogging.
            if (_debugLoggingEnabled)
            {
                foreach (var dataPoint in SelectedCluster.DataPoints)
                {
                    foreach (var geoPoint in dataPoint.GeoPointSet)
                    {
                        Logger.LogInformation($"LogEntry for point {dataPoint.EventId} ");
                        if (geoPoint.CaptureInfo == null || geoPoint.CaptureInfo.LogEntry == null)
                        {
                            Logger.LogInformation("is NULL!");
                        }
                        else
                        {
                            Logger.LogInformation($"Time: {geoPoint.CaptureInfo.LogEntry.TimeString} " +
                                                  $"LineNum: {geoPoint.CaptureInfo.LogEntry.ImageLogEntry.LineNum} " +
                                                  $"NumInLine: {geoPoint.CaptureInfo.LogEntry.ImageLogEntry.NumInLine} " +
                                                  $"Camera: {geoPoint.CaptureInfo.LogEntry.ImageLogEntry.CameraSerialNo}");
                        }
                    }
                }
            }

            // Gathers only captures that now have an entry, which drops the skipped right-head
            // captures.
            List<TimestampedImageLogEntry> imageLogEntries = new List<TimestampedImageLogEntry>();
            foreach (var dataPoint in SelectedCluster.DataPoints)
            {
                foreach (var geoPoint in dataPoint.GeoPointSet)
                {
                    if (geoPoint.CaptureInfo.LogEntry != null)
                    {
                        imageLogEntries.Add(geoPoint.CaptureInfo.LogEntry);
                    }
                }
            }
            projectLog?.Add(LogEntry.Information("ExportImageLog", $"Added {imageLogEntries.Count} log entries"));


            // Mission folder mode: writes CameraSystem.json, ImageLog.txt and
            // MissionExecutionLog.txt into a new timestamped mission folder. In this mode success
            // stays true whatever the serializer returns.
            if (_exportLogSet)
            {
                List<Camera> cameras = new List<Camera>();
                foreach (var imageLogEntry in imageLogEntries)
                {
                    var logEntry = imageLogEntry.ImageLogEntry;
                    if (logEntry.CameraConfiguration != null)
                    {
                        // One camera per serial number. The first entry seen for a serial defines
                        // its configuration, and entries without a configuration add no camera.
                        if (cameras.Find(c => c.CameraSerialNo == logEntry.CameraSerialNo) == null)
                        {
                            // An empty or null configuration name is replaced by the next value
                            // from AlphabetGenerator.
                            string name = (logEntry.CameraConfiguration.Name == null || logEntry.CameraConfiguration.Name == "") ? AlphabetGenerator.GetNextCharacter() : logEntry.CameraConfiguration.Name;
                            // A configured pitch of 0 is written as 90. Any other pitch is kept,
                            // as are yaw and roll.
                            var camera = new Camera()
                            {
                                CameraSerialNo = logEntry.CameraSerialNo,
                                Id = logEntry.CameraConfiguration.Id,
                                Name = name,
                                Position = logEntry.CameraConfiguration.Position,
                                ColorType = logEntry.CameraConfiguration.ColorType,
                                Orientation = logEntry.CameraConfiguration.Orientation,
                                Pitch = (logEntry.CameraConfiguration.Pitch != 0) ? logEntry.CameraConfiguration.Pitch : 90,
                                Yaw = logEntry.CameraConfiguration.Yaw,
                                Roll = logEntry.CameraConfiguration.Roll,
                            };
                            cameras.Add(camera);
                            string infoText = $"Pos: {camera.Position}\r\n" +
                                              $"Pitch: {camera.Pitch:F2}\r\n" +
                                              $"Yaw: {camera.Yaw:F2}\r\n" +
                                              $"Roll: {camera.Roll:F2}\r\n";
                            projectLog?.Add(LogEntry.Information("ExportImageLog", $"Added camera: {camera.Name} {camera.CameraSerialNo}", infoText));
                        }
                    }
                }



                var cameraSystem = new CameraSystem()
                {
                    Name = "Generated",
                    Cameras = cameras
                };
                string parentFolder = path;
                // Builds the folder path Missions\Mission <timestamp> under the given path.
                // CreateSubfolder creates each level if it does not exist.
                string missionsFolderPath = CreateSubfolder(parentFolder, "Missions");
                projectLog?.Add(LogEntry.Information("ExportImageLog", "Create \"Missions\" Folder", missionsFolderPath));

                string missionFolderName = CreateMissionFolderName(DateTime.Now);
                string parentMissionFolderPath = CreateSubfolder(missionsFolderPath, missionFolderName);
                projectLog?.Add(LogEntry.Information("ExportImageLog", $"Create Mission Folder: {missionFolderName}"));

                // The camera system and the image log are written into the same mission folder.
                // The serializer returns the JSON text, which is also logged.
                string jsonString = CameraSystemSerializer.Serialize(parentMissionFolderPath + @"/CameraSystem.json", cameraSystem);
                Logger.LogInformation(jsonString);
                projectLog?.Add(LogEntry.Information("ExportImageLog", "Create Camera System: CameraSystem.json", jsonString));

                var json = ImageLogSerializer.Serialize(parentMissionFolderPath + @"/ImageLog.txt", imageLogEntries, jobGroup);
                projectLog?.Add(LogEntry.Information("ExportImageLog", "Create ImageLog JSON", $"Length of JSON: {json?.Length}"));

                // The first and last collected entries give the mission start and end times, in
                // collection order rather than sorted by time. With no entries First throws, and
                // ExportLogContent catches and reports that.
                string startTime = imageLogEntries.First().TimeString;
                string endTime = imageLogEntries.Last().TimeString;
                CreateMissionExecutionLog(startTime, endTime, parentMissionFolderPath + @"/MissionExecutionLog.txt");
                projectLog?.Add(LogEntry.Information("ExportImageLog", "MissionExecutionLog.txt created"));
            }
            else
            {
                // CameraSystem.json is written next to the image log file, in the folder part of
                // path, when a camera system configuration is given.
                if (cameraSystemConfiguration != null)
                {
                    string jsonCameraConfiguration = JsonSerializer.Serialize(cameraSystemConfiguration);
                    // Path.GetDirectoryName takes the folder part of the log file path.
                    File.WriteAllText(Path.Combine(Path.GetDirectoryName(path), "CameraSystem.json"), jsonCameraConfiguration);
                }

                var json = ImageLogSerializer.Serialize(path, imageLogEntries, jobGroup);
                projectLog?.Add(LogEntry.Information("ExportImageLog", "Create ImageLog JSON", $"Length of JSON: {json?.Length}"));
                // An empty or null serializer result makes this export report failure.
                if (string.IsNullOrEmpty(json))
                {
                    success = false;
                }
            }
            // The progress job is closed on both paths once writing is done.
            jobA.Close();

            return success;
        }

        /// <summary>
        /// Opens Explorer. A file path is passed as-is, while a folder path goes through the
        /// /select switch, which opens its parent with the folder highlighted. Empty paths are
        /// ignored, and start failures are only logged.
        /// </summary>
        private static void ShowInExplorer(string path, bool isPathToFile)
        {
            if (string.IsNullOrWhiteSpace(path))
                return;

            try
            {
                string args = isPathToFile ? $"{path}" : $"/select,\"{path}\"";
                var psi = new ProcessStartInfo()
                {
                    FileName = "explorer.exe",
                    Arguments = args
                };

                var process = new Process { StartInfo = psi };
                process.Start();
            }
            catch (Exception ex)
            {
                Logger.LogInformation($"An error occurred while trying to open folder {path} in Explorer: " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the combined path whether or not the folder already existed. A creation failure
        /// is rethrown as an IOException naming the folder.
        /// </summary>
        private string CreateSubfolder(string parentFolderPath, string subfolderName)
        {
            string fullPath = Path.Combine(parentFolderPath, subfolderName);

            if (!Directory.Exists(fullPath))
            {
                try
                {
                    Directory.CreateDirectory(fullPath);
                }
                catch (Exception ex)
                {
                    throw new IOException($"Failed to create folder '{fullPath}'. Error: {ex.Message}");
                }
            }

            return fullPath;
        }
        /// <summary>
        /// Produces "Mission yyyy-MM-dd HH.mm.ss GMT" followed by the UTC offset with its colon
        /// removed, so an offset of +02:00 becomes +0200. Dots replace the colons in the time
        /// because colons are not allowed in Windows folder names.
        /// </summary>
        private string CreateMissionFolderName(DateTime dateTime)
        {
            return $"Mission " + dateTime.ToString("yyyy-MM-dd HH.mm.ss") + $" GMT" + dateTime.ToString($"zzz").Replace(":", "");
        }
        private void CreateMissionExecutionLog(string formattedStartTime, string formattedEndTime, string path)
        {
            // Each line starts with its time and a space before the first ';' ("HH:mm:ss.fff ;"),
            // the form the mission-log reader parses. The start line ends with the part of the
            // start time before the first '.', which drops any fractional seconds.
            string startLog = formattedStartTime + " ;Start Mission;280 Camera Calibration;2285:422397.8;" + formattedStartTime.Split('.')[0];
            // The end line closes with the end time plus one second, in HH:mm:ss. For example, an
            // end time of 12:00:59.500 gives 12:01:00. DateTime.Parse must accept the stored time
            // string, or this throws.
            string endLog = formattedEndTime + " ;End Mission;280 Camera Calibration; 2285:422411.2;" + (DateTime.Parse(formattedEndTime) + TimeSpan.FromSeconds(1)).ToString("HH:mm:ss");
            File.WriteAllText(path, startLog + "\n" + endLog);
        }

        /// <summary>
        /// Clusters the points from the last read or generation. It keeps the point creation time
        /// and checks for line info first, so points with existing line info form one cluster
        /// instead of going through DBSCAN.
        /// </summary>
        public async void ClusterGeoPointsAsync()
        {
            // false keeps PointCreationTime from the read step while counts, clusters and
            // selection are cleared.
            Init(false);
            ClusteringTime = "Working...";

            // true makes DoClusterGeoEvents look for existing line info before running DBSCAN.
            var result         = await Task.Run(() => DoClusterGeoEvents(true));
            var dataPointList  = result.Item1;
            var obveTiaCluster = result.Item2;
            var clusterTime    = result.Item3;
            // "-1" is the clustering time returned when there were no data points, so no clusters
            // are published.
            if (clusterTime == "-1")
            {
                ClusterCount = "-";
                ClusteringTime = "No Data!";
                return;
            }
            // Each DataPoint sets the back-reference on its GeoPoints here, before the collections
            // are published.
            foreach( var point in dataPointList)
            {
                point.AssignGeoPointsBackReference();
            }

            DataPointCount    = dataPointList.Count.ToString();
            DataPoints        = new ObservableCollection<DataPoint>(dataPointList);
            ObveTiaClusters   = new ObservableCollection<ObveTiaCluster>(obveTiaCluster);
            ClusterCount      = obveTiaCluster.Count.ToString();
            ClusteringTime    = clusterTime;
            Logger.LogInformation("Clustering took " + ClusteringTime);
        }
        /// <summary>
        /// UI entry for line detection on the selected cluster, wrapped in its own progress group.
        /// The line info flag is only logged.
        /// </summary>
        public void FindLinesInSelectedCluster()
        {
            if( _lineInfoDataWasProvided)
            {
                Logger.LogInformation("Line numbers were provided in logs");
            }

            var jobGroup = MultiProgressBar.Create("Find lines in cluster or update existing");
            FindLinesOrUpdateExistingLinesInSelectedCluster(jobGroup, null);
            jobGroup.Done();
        }
        /// <summary>
        /// Fills SelectedClusterLines for the selected cluster, either from line info already in
        /// the data or by detection. It returns without changes when no cluster is selected.
        /// </summary>
        public void FindLinesOrUpdateExistingLinesInSelectedCluster(IProgressBarJobGroup jobGroup, ProjectLog projectLog = null)
        {
            if (SelectedCluster == null)
                return;

            // A new detector per call, sized by the current NormalizedPointRadius, so the view
            // size at call time affects detection.
            _lineDetector = new LineDetector(SelectedCluster.DataPoints, NormalizedPointRadius);
            // This step also writes any existing line info onto the DataPoints and returns the
            // share of points that had it, in percent.
            _percentageOfDataPointsWithExistingLineInfo = _lineDetector.UpdateDataPointsWithExistingLineInfo();
            // For example, 95 percent rebuilds lines from the existing info, while 90 percent or
            // less runs detection with the threshold values.
            if (_percentageOfDataPointsWithExistingLineInfo > kPercentageOfCapturePointsWithExistingLineInfoThreshold)
            {
                _selectedClusterLinesList = _lineDetector.BuildLinesFromExistingLineInfo(projectLog);
                SelectedClusterLines = new ObservableCollection<DetectedLine>(_selectedClusterLinesList);
                projectLog?.Add(LogEntry.Information("Time&Place", "Most DataPoints have data", 
                                                                  $"Good: {_percentageOfDataPointsWithExistingLineInfo:F2}%  Threshold:{kPercentageOfCapturePointsWithExistingLineInfoThreshold:F2}%"));
                return;
            }
            // _isDatasetGenerated changes how detection treats synthetic data. The job group and
            // project log receive progress and findings.
            _selectedClusterLinesList = _lineDetector.Detect(SelectedCluster, _angleDeviationThreshold, _avgDistanceDeltaFactor, _avgTimeDeltaFactor, _isDatasetGenerated, jobGroup, projectLog);
            // Logs each found line's bearing, angle and time statistics, followed by its points,
            // only when EnableLogging is on.
            if (_debugLoggingEnabled)
            {
                int lineNumber = 1;
                foreach (var line in _selectedClusterLinesList)
                {
                    string lineInfoText = $"Line {lineNumber} with Bearing {line.Bearing}\n" +
                                          $"Angles Avg: {line.OverallAverageAngleDelta:0.00}  [Min|Max]: [{line.MinAngle:0.00} | {line.MaxAngle:0.00}]  Range: {line.AngleRange:0.00}\n" +
                                          $"Time(s)Avg: {line.OverallAverageTimeInterval.TotalSeconds:0.00}  [Min|Max]: [{line.MinTimeInterval.TotalSeconds:0.00} | {line.MaxTimeInterval.TotalSeconds:0.00}]  Range: {line.TimeIntervalRange.TotalSeconds:0.00}";
                    Logger.LogInformation(lineInfoText);
                    projectLog?.Add(LogEntry.Information("Time&Place", $"Found cluster line {lineNumber}", lineInfoText));

                    foreach (var point in line.Points)
                    {
                        lineInfoText = $"ID: {point.GeoIndex0}  @ {point.Timestamp}  (x,y): ({point.X}, {point.Y})";
                        Logger.LogInformation(lineInfoText);
                        projectLog?.Add(LogEntry.Information("Time&Place", lineInfoText, ""));
                    }
                    lineNumber++;
                }
            }
            // A new collection is published so the binding sees a fresh instance.
            SelectedClusterLines = new ObservableCollection<DetectedLine>(_selectedClusterLinesList);
        }
        /// <summary>
        /// Moves to the next seed. The pre-increment makes the new value take effect immediately
        /// through the Seed setter.
        /// </summary>
        public void Reseed()
        {
            Seed = ++_incrementalSeed;
        }
        /// <summary>
        /// Creates empty collections so Init and bindings never meet null. Called once from the
        /// constructor.
        /// </summary>
        private void InitCollections()
        {
            DataPoints         = new ObservableCollection<DataPoint>();
            ObveTiaClusters    = new ObservableCollection<ObveTiaCluster>();
            ObveTiaPoints      = new ObservableCollection<GeoPoint>();
            GeoPoints          = new ObservableCollection<GeoPoint>();
            SelectedClusterLines  = new ObservableCollection<DetectedLine>();

        }

        /// <summary>
        /// Normalizes each GeoPoint's timestamp to the 0 to 1 range across the set, then groups
        /// points into DataPoints. It checks that every member has its DataPoint back-reference and
        /// throws if one is missing. null or empty input returns an empty list.
        /// </summary>
        private List<DataPoint> PrepareGeoPointsForClustering(List<GeoPoint> points)
        {
            if ( points == null || points.Any() == false)
            {
                return new List<DataPoint>();
            }

            // A single pass finds the earliest and latest timestamps needed for normalization.
            long minTimestamp = long.MaxValue;
            long maxTimestamp = long.MinValue;
            foreach (GeoPoint point in points)
            {
                if (point.Timestamp < minTimestamp)
                {
                    minTimestamp = point.Timestamp;
                }
                if (point.Timestamp > maxTimestamp)
                {
                    maxTimestamp = point.Timestamp;
                }
            }

            for (int i = 0; i < points.Count; i++)
            {
                GeoPoint point = points[i];
                // Maps the earliest time to 0 and the latest to 1. For example, with a minimum of
                // 1000 and a maximum of 3000, a timestamp of 2000 becomes 0.5.
                point.TimestampNorm = (double)(point.Timestamp - minTimestamp) / (maxTimestamp - minTimestamp);
            }

            // Groups points that share a timestamp and nearly the same position into one
            // DataPoint, for example several cameras firing together.
            var dataPoints = CreateUniqueDataPointPositions(points);

            int remainder;
            // Math.DivRem returns the integer quotient, so the ratio is truncated before it is
            // stored as double. For example, 10 points in 4 DataPoints give 2.
            double dataPointToGeoPointRatio = Math.DivRem(points.Count, dataPoints.Count, out remainder);
            // Only the first two DataPoints are averaged, as a quick sample of set size for the
            // log. A single DataPoint uses its own count.
            double geoPointSetSize = dataPoints.Count > 1 ? (dataPoints[0].GeoPointSet.Count + dataPoints[1].GeoPointSet.Count) / 2.0 : dataPoints[0].GeoPointSet.Count;
            Logger.LogInformation($"DataPoint to GeoPoint ratio: {dataPointToGeoPointRatio} Avg GeoPoint set: {geoPointSetSize}");

            // The first three checks only log mismatches. A missing DataPoint back-reference on
            // the lead point or any member throws, which stops clustering.
            foreach (DataPoint point in dataPoints)
            {
                if ( point.GeoIndex0 != point.GeoPoint.Index)
                {
                    Logger.LogInformation($"point.ID {point.GeoIndex0} != point.GeoPoint.ID {point.GeoPoint.Index}");
                }

                if (point.GeoPoint.DataPoint == null)
                {
                    throw new Exception("point.GeoPoint.DataPoint == null");
                }


                if (point.GeoPoint.Index != point.GeoPoint.DataPoint.GeoPointSet[0].Index)
                {
                    Logger.LogInformation($"point.GeoPoint.Index {point.GeoPoint.Index} != point.GeoPoint.DataPoint.GeoPointSet[0].Index {point.GeoPoint.DataPoint.GeoPointSet[0].Index}");
                }

                foreach (GeoPoint geo in point.GeoPointSet)
                {
                    if (geo.DataPoint == null)
                    {
                        throw new Exception($"geo.Index {geo.Index} has a NULL DataPoint!");
                    }
                }
            }

            return dataPoints;
        }

        /// <summary>
        /// Sorts points by timestamp and walks them once. A point joins the current DataPoint when
        /// its timestamp equals the DataPoint's lead timestamp and both its X and Y offsets lie
        /// within tolerance. Otherwise the current DataPoint is closed and a new one starts with
        /// this point.
        /// </summary>
        private static List<DataPoint> CreateUniqueDataPointPositions(List<GeoPoint> points)
        {
            // Tolerances are a quarter of the average step between consecutive distinct-timestamp
            // points, taken in input order. For example, an average X step of 0.04 gives an X
            // tolerance of 0.01. Fewer than two distinct timestamps give 0 tolerances, so only
            // exact positions group.
            var (avgXOffsetInTimeUnits, avgYOffsetInTimeUnits, xTolerance, yTolerance) = CalculateNormalizedLocationAveragesAndTolerances(GetFirstNPointsDistinctByTimestamp(points, points.Count), kSamePointZoneProportion);
           
            List<DataPoint> uniqueDataPoints = new List<DataPoint>();
            if (points == null || points.Count == 0)
            {
                return uniqueDataPoints;
            }

            // Sorting makes points with equal timestamps adjacent, so the single pass can group
            // them.
            var orderedPoints = points.OrderBy(p => p.Timestamp).ToList();
            // Each DataPoint is compared against its lead point, not against the last point added,
            // so tolerances do not accumulate along a group.
            var currDataPoint = new DataPoint(orderedPoints[0]);                         // Initialize with the first point
            long cachedTimestamp = orderedPoints[0].Timestamp;
            long deltaTime = 0;
            
            for (int i = 1; i < orderedPoints.Count; i++)
            {
                var currGeoPoint = orderedPoints[i];
                deltaTime = currGeoPoint.Timestamp - cachedTimestamp;
                if( deltaTime < 0)
                {
                    TimeSpan ts = TimeSpan.FromTicks(Math.Abs(deltaTime));
                    Logger.LogInformation($"Time went backwards! currGeoPoint {currGeoPoint.Index} is {ts.Seconds} earlier than the previous DataPoint!");
                }
                if (currGeoPoint.Timestamp == currDataPoint.GeoPoint.Timestamp &&
                    Math.Abs(currGeoPoint.X - currDataPoint.X) <= xTolerance &&
                    Math.Abs(currGeoPoint.Y - currDataPoint.Y) <= yTolerance)
                {
                    currDataPoint.AddGeoPoint(currGeoPoint);
                }
                else
                {
                    // Remembers the lead timestamp of the DataPoint just closed, which the next
                    // step compares against.
                    cachedTimestamp = currDataPoint.GeoPoint.Timestamp;
                    uniqueDataPoints.Add(currDataPoint);               // Store the tile as the unique point
                    currDataPoint = new DataPoint(currGeoPoint);       // Start a new tile
                }
            }
            // The last open DataPoint is added after the loop, so a non-empty input always yields
            // at least one DataPoint.
            uniqueDataPoints.Add(currDataPoint);                       // Add the last tile
            return uniqueDataPoints;
        }
       
        /// <summary>
        /// Keeps the first point for each timestamp among the first n points, in input order. An n
        /// outside 1 to Count, including an empty list, returns an empty list.
        /// </summary>
        private static List<GeoPoint> GetFirstNPointsDistinctByTimestamp(List<GeoPoint> points, int n)
        {
            if (n < 1 || n > points.Count)
            {
                Logger.LogDebug("GetFirstNDistinctPoints: N must be between 1 and the total number of points.");
                return new List<GeoPoint>();
            }

            var distinctPoints = new List<GeoPoint>();

            foreach (var point in points.Take(n))
            {
                // A linear search per point makes this quadratic in the number of distinct
                // timestamps.
                if (!distinctPoints.Any(p => p.Timestamp == point.Timestamp))
                {
                    distinctPoints.Add(point);
                }
            }

            return distinctPoints;
        }

        /// <summary>
        /// Averages the absolute X and Y steps between consecutive points and scales them by
        /// toleranceFactor. For example, X values 0.1, 0.3 and 0.4 give steps 0.2 and 0.1, an
        /// average of 0.15, and a tolerance of 0.0375 with factor 0.25.
        /// </summary>
        private static (double, double, double, double) CalculateNormalizedLocationAveragesAndTolerances(List<GeoPoint> points, double toleranceFactor)
        {
            // With fewer than two points no step exists, so all four results are 0.
            if (points.Count < 2)
            {
                Logger.LogDebug("CalculateNormalizedLocationAveragesAndTolerances: At least two distinct points are required.");
                return (0, 0, 0, 0);
            }

            double totalXDifference = 0;
            double totalYDifference = 0;
            int count = points.Count - 1;

            for (int i = 0; i < count; i++)
            {
                double xDifference = Math.Abs(points[i + 1].X - points[i].X);
                double yDifference = Math.Abs(points[i + 1].Y - points[i].Y);
                totalXDifference += xDifference;
                totalYDifference += yDifference; 
            }

            double averageXOffset = totalXDifference / count;
            double averageYOffset = totalYDifference / count;

            double xTolerance = averageXOffset * toleranceFactor;
            double yTolerance = averageYOffset * toleranceFactor;

            return (averageXOffset, averageYOffset, xTolerance, yTolerance);
        }

        /// <summary>
        /// Generates synthetic points around seven fixed world sites, which also become _sites for
        /// labelling clusters later. It returns the site points, the capture points and the elapsed
        /// time as text.
        /// </summary>
        private (GeoPoint[], List<GeoPoint>, string) DoGenerateGlobalGeoEvents()
        {
            _stopwatch = new Stopwatch();
            _stopwatch.Start();

            // Marks the data as synthetic for line detection.
            _isDatasetGenerated = true;
            _sites = new GeoPosition[]
            {
                    new GeoPosition(55.676098, 12.568337, "Copenhagen"),
                    new GeoPosition(35.652832, 139.839478, "Tokyo"),
                    new GeoPosition(34.05, -118.25, "Los Angeles"),
                    new GeoPosition(40.71, -74.01, "New York"),
                    new GeoPosition(-33.87, 151.21, "Sydney"),
                    new GeoPosition(51.51, -0.13, "London"),
                    new GeoPosition(-34.61, -58.38, "Buenos Aires")
            };
            GeoPoint[] sitePoints;
            // The generator also returns one GeoPoint per site through the out parameter, shown as
            // ObveTiaPoints.
            _geoPointList = _geoPointGenerator.Generate(_sites, out sitePoints);
            if (GeoPointValidator.CheckValidity(_geoPointList))
            {
                Logger.LogInformation($"_geoPointList contains invalid data!");
            }

            _stopwatch.Stop();
            return (sitePoints, _geoPointList, GetFormattedSmallTime(_stopwatch.Elapsed));
        }

        /// <summary>
        /// Generates three line patterns around one site. The line assignments of the first pattern
        /// are shuffled, with the capture lines traced before and after. It returns the single site
        /// point, all pattern points and the elapsed time.
        /// </summary>
        private (GeoPoint[], List<GeoPoint>, string) DoGenerateLocalGeoEvents()
        {
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
            _isDatasetGenerated = true;

            // The constructor arguments are passed through as they stand to the line pattern
            // generator.
            LinePatternGenerator linePatterns = new LinePatternGenerator(69, 0.02, 0.02);
            int patternCount = 3;
            var site = new GeoPosition(55.676098, 12.568337, "Copenhagen");
            linePatterns.Generate(site, patternCount);
                
            linePatterns.Patterns[0].TraceCaptureLines("Pattern[0] - BEFORE ShuffleLineAssignments");
            Random random = new Random(3);
            // Slice data comes from the generator's own Random, so the shuffle follows the
            // generator's state.
            var sliceData = linePatterns.Patterns[0].GenerateSliceData(linePatterns.Random);
            linePatterns.Patterns[0].ShuffleLineAssignments(sliceData.Item1, sliceData.Item2, true, sliceData.Item3);
            linePatterns.Patterns[0].TraceCaptureLines("Pattern[0] - AFTER ShuffleLineAssignments");

            List<BaseLine> allLines = new List<BaseLine>();
            for (int iPattern = 0; iPattern < linePatterns.Patterns.Count; iPattern++)
            {
                LinePattern pattern = linePatterns.Patterns[iPattern];
                allLines.AddRange(pattern.BaseLines);
            }
            linePatterns.TracePatterns();

            // The points of every pattern become the new shared point list for clustering.
            _geoPointList = linePatterns.AllGeoPoints;
            if (GeoPointValidator.CheckValidity(_geoPointList))
            {
                Logger.LogInformation($"_geoPointList contains invalid data!");
            }
            // The generator's site point is the only site point shown. _sites is not set on this
            // path.
            var sitePoints = new GeoPoint[] { linePatterns.Site };
            _stopwatch.Stop();
            return (sitePoints, _geoPointList, GetFormattedSmallTime(_stopwatch.Elapsed));
        }
        
        /// <summary>
        /// Read-only. The log readers update the backing field, and the save dialog in
        /// ExportLogContent uses it.
        /// </summary>
        public string PathToFirstImageLog
        {
            get => _pathToFirstImageLog;
        }

        /// <summary>
        /// Reads one image log, or every log named in a list file. It records where the first log
        /// lives, writes a profile CSV of the captured properties, and converts the captures into
        /// GeoPoints. With no captures it returns the previous _geoPointList and an empty time.
        /// </summary>
        private (List<GeoPoint>, string) DoReadLoggedImageFiles(string filePath, bool isSingleImageLog)
        {
            // Sets single-file export mode for data from logged images.
            _exportLogSet = false;
            _stopwatch = new Stopwatch();
            _stopwatch.Start();

            LoggedImageReader imageReader = new LoggedImageReader();
            if ( isSingleImageLog)
            {
                // In single-log mode the stored path is the log file itself, while the list branch
                // stores a folder.
                _pathToFirstImageLog = filePath;
                imageReader = new LoggedImageReader(filePath);
            }
            else
            {
                _imageLogPathsFile = filePath;
                imageReader = new LoggedImageReader(_imageLogPathsFile, out var imageLogPaths);
                // The folder of the first listed log becomes the save dialog's starting point.
                // First throws if the list file names no logs.
                _pathToFirstImageLog = imageLogPaths.First().GetFolderPath();
            }

            if ( imageReader.AllCaptures.Any() == false )
            {
                Logger.LogInformation("No captures found!");
                return (_geoPointList, "");
            }
            // A fresh analyzer set is trained on these captures and written to a CSV in a fixed
            // folder. The directory is created first, so the write does not fail on a missing
            // folder.
            DataProfileAnalyzers dataProfileAnalyzers = new();
            dataProfileAnalyzers.CreateAndTrainAnalyzers(imageReader.AllCaptures);
            var rootFolder = @"C:\\temp\\ValidateTest\\";
            string filename = "PropertyDataProfiles.csv";
            string path = rootFolder + filename;
            Directory.CreateDirectory(rootFolder);
            dataProfileAnalyzers.SaveAnalyzerDataToCsv(path);


            // Conversion replaces the shared point list that clustering reads.
            _geoPointList = _geoPointGenerator.ConvertCaptureInfos(imageReader.AllCaptures);

            if (GeoPointValidator.CheckValidity(_geoPointList))
            {
                Logger.LogInformation($"_geoPointList data failed validity test!");
            }
            _stopwatch.Stop();
            return (_geoPointList, GetFormattedSmallTime(_stopwatch.Elapsed));
        }

        /// <summary>
        /// Single-log variant of DoReadLoggedImageFiles without the profile CSV. It sets
        /// single-file export mode and stores the log's folder.
        /// </summary>
        private (List<GeoPoint>, string) DoReadLoggedImageFile(string imageLogPath)
        {
            _exportLogSet = false;
            _stopwatch = new Stopwatch();
            _stopwatch.Start();

            LoggedImageReader imageReader = new LoggedImageReader(imageLogPath);

            if (imageReader.AllCaptures.Any() == false)
            {
                Logger.LogInformation("No captures found!");
                return (_geoPointList, "");
            }
            // The folder is stored only when captures were found.
            _pathToFirstImageLog = imageLogPath.GetFolderPath();
            _geoPointList = _geoPointGenerator.ConvertCaptureInfos(imageReader.AllCaptures);

            if (GeoPointValidator.CheckValidity(_geoPointList) == false)
            {
                Logger.LogInformation($"_geoPointList data failed validity test!");
            }
            _stopwatch.Stop();
            return (_geoPointList, GetFormattedSmallTime(_stopwatch.Elapsed));
        }

        /// <summary>
        /// Pairs the captures of two image logs by ImageID. It drops ids present in only one log,
        /// then logs ground speed differences in percent and vertical speed error statistics.
        /// </summary>
        private void CompareLoggedImageFiles(string imageLogPath1, string imageLogPath2)
        {
            LoggedImageReader imageReader1 = new LoggedImageReader(imageLogPath1);
            LoggedImageReader imageReader2 = new LoggedImageReader(imageLogPath2);

            if (!imageReader1.AllCaptures.Any() || !imageReader2.AllCaptures.Any())
            {
                return;
            }

            // Sorting both lists by ImageID lets entries be paired by position once unmatched ids
            // are removed.
            var list1 = imageReader1.AllCaptures.OrderBy(c => c.ImageID).ToList();
            var list2 = imageReader2.AllCaptures.OrderBy(c => c.ImageID).ToList();

            List < CaptureInfo > missingFromList2 = new ();
            List<CaptureInfo> missingFromList1 = new();

            // Find ImageIDs in list1 that are not in list2
            foreach (var item in list1)
            {
                // Each lookup scans the other list, so this step is quadratic in the number of
                // captures.
                if (!list2.Any(c2 => c2.ImageID == item.ImageID))
                {
                    missingFromList2.Add(item);
                }
            }

            // Find ImageIDs in list2 that are not in list1
            foreach (var item in list2)
            {
                if (!list1.Any(c2 => c2.ImageID == item.ImageID))
                {
                    missingFromList1.Add(item);
                }
            }


            // Removes captures whose ImageID has no partner, leaving the same set of ids in both
            // lists.
            foreach( CaptureInfo item in missingFromList2)
            {
                list1.Remove(item);
            }
            foreach (CaptureInfo item in missingFromList1)
            {
                list2.Remove(item);
            }



            // Duplicate ImageIDs can leave the counts unequal. Pairing by position would then
            // mismatch, so the comparison stops.
            if (list1.Count != list2.Count && list1.Any())
            {
                return;
            }


            // Calculate the differences
            List<double> groundSpeedDifferences = new();
            List<double> groundTrackDifferences = new();
            List<double> verticalSpeedDifferences = new();

            for( int iDX= 0; iDX < list1.Count; iDX++)
            {
                CaptureInfo info1 = list1[iDX];
                CaptureInfo info2 = list2[iDX];
                // Captures with no positive ground speed in the first log are skipped for the
                // percentage. For example, speeds of 100 and 103 give 3 percent.
                if( info1.GroundSpeed > 0)
                {
                    var diff = Math.Abs(info2.GroundSpeed - info1.GroundSpeed);
                    var per = diff / info1.GroundSpeed * 100.0;
                    groundSpeedDifferences.Add(per);
                }

                // Signed vertical speed differences, second log minus first.
                verticalSpeedDifferences.Add(info2.VerticalSpeed - info1.VerticalSpeed);
            }
            double gsDiffAvg = groundSpeedDifferences.Any() ? groundSpeedDifferences.Average() : 0;
            double gsDiffMax = groundSpeedDifferences.Any() ? groundSpeedDifferences.Max() : 0;
            double gsDiffMin = groundSpeedDifferences.Any() ? groundSpeedDifferences.Min() : 0;
            double gsDiffMode = Statistics.Mode(groundSpeedDifferences);
            double gsDiffMedian = Statistics.Median(groundSpeedDifferences);

            // Vertical speeds from the two logs, paired by position, feed the error statistics.
            var captureVSpeed = list1.Select(c => c.VerticalSpeed).ToList();
            var exifVSpeedList    = list2.Select(c => c.VerticalSpeed).ToList();

            // Calculate the MAE
            double mae = Statistics.CalculateMAE(captureVSpeed, exifVSpeedList);
            // The MAE and RMSE are converted from feet per minute to metres per second for the
            // log.
            double maeConv = SpeedUnitConversions.FtPerMinToMtrPerSec(mae);
            // Calculate the RMSE
            double rmse = Statistics.CalculateRMSE(captureVSpeed, exifVSpeedList);
            double rmseConv = SpeedUnitConversions.FtPerMinToMtrPerSec(rmse);
            // Calculate the Bias
            double bias = Statistics.CalculateBias(captureVSpeed, exifVSpeedList);
            // Calculate the Pearson correlation coefficient
            double pcc = Statistics.CalculatePCC(captureVSpeed, exifVSpeedList);
            // Calculate the Similarity-Based Index
            double sbi = Statistics.CalculateSBI(captureVSpeed, exifVSpeedList);

            Logger.LogDebug("GroundSpeed Differences:");
            Logger.LogDebug($"  Avg : {gsDiffAvg:F2}%");
            Logger.LogDebug($"  Max : {gsDiffMax:F2}%");
            Logger.LogDebug($"  Min : {gsDiffMin:F2}%");
            Logger.LogDebug($"  Mode: {gsDiffMode:F2}%");
            Logger.LogDebug($"  Medi: {gsDiffMedian:F2}%");
            Logger.LogDebug($"  Cnt : {groundSpeedDifferences.Count}");
            Logger.LogDebug($"\nVerticalSpeed Differences:");
            Logger.LogDebug($"MAE    : {mae,7:0.0} ft/min = {maeConv,15:N8} m/s");
            Logger.LogDebug($"RMSE   : {rmse,7:0.0} ft/min = {rmseConv,15:N8} m/s");
            Logger.LogDebug($"Pearson: {pcc:0.000}");
            Logger.LogDebug($"SBI    : {sbi,7:0.0} (0=v.different, 1=same)");
        }

        /// <summary>
        /// Reads a tab-delimited log and converts its captures into the shared point list. It sets
        /// single-file export mode.
        /// </summary>
        private (List<GeoPoint>, string) DoReadExifTabLogFile(string filePath)
        {
            _exportLogSet = false;
            _stopwatch = new Stopwatch();
            _stopwatch.Start();

            var imageReader = new ExifTabLogReader();
            // The reader fills AllCaptures, and conversion replaces the shared point list.
            imageReader.ReadTabDelimitedFile(filePath);
            _geoPointList = _geoPointGenerator.ConvertCaptureInfos(imageReader.AllCaptures);

            if (GeoPointValidator.CheckValidity(_geoPointList))
            {
                Logger.LogInformation($"_geoPointList data failed validity test!");
            }
            _stopwatch.Stop();
            return (_geoPointList, GetFormattedSmallTime(_stopwatch.Elapsed));
        }

        /// <summary>
        /// Reads EO logs and, when image folders are given, merges image metadata into their
        /// captures. It returns the points, the elapsed time and an error text that this method
        /// leaves empty. Setting _exportLogSet selects mission-folder export for this data.
        /// </summary>
        private (List<GeoPoint>, string, string) DoReadIgiImageLogsAndIIQs(List<string> logFilePaths,
                                                                   List<string>? imageFolderPaths,
                                                                   ImageLogFormat format,
                                                                   IProgressBarJobGroup jobGroup,
                                                                   CameraSystemConfiguration? cameraSystemConfiguration = null,
                                                                   ProjectLog? projectLog = null)
        {
            string errorInfo = "";
            _exportLogSet = true;
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
            var igiReader = new IgiImageLogReader(projectLog);

            igiReader.ReadLogFiles(logFilePaths, format);


            // With image folders, the metadata reader's captures become the points. Without them,
            // the log captures are used directly.
            if (imageFolderPaths != null)
            {
                var imageReader = new ImageMetadataReader();

                try
                {
                    // Updates the log captures with metadata found in the image folders and
                    // records every image seen, for the missed-image check.
                    imageReader.UpdateIgiCaptureInfosWithMetadata(igiReader.AllCaptures, imageFolderPaths, jobGroup, cameraSystemConfiguration, projectLog);
                    _imageList = imageReader.ImageList;
                }
                catch (Exception ex)
                {
                    // A metadata failure shows a message box, and conversion below still runs with
                    // whatever the reader collected.
                    PopupMessage.Show(IMessageBoxService.NoMessageNumber, "Error", "Error reading IIQ metadata: " + ex.Message, null, false);
                }

                _geoPointList = _geoPointGenerator.ConvertCaptureInfos(imageReader.AllCaptures);
            }
            else
            {
                // Captures without an image id get ids counting up from 1000001 in list order. For
                // example, three such points get 1000001, 1000002 and 1000003.
                _geoPointList = _geoPointGenerator.ConvertCaptureInfos(igiReader.AllCaptures);
                int setImageID = 1000001;
                foreach ( var geoPoint in _geoPointList)
                {
                    if (geoPoint.ImageID == -1)
                    {
                        geoPoint.ImageID = setImageID++;
                    }
                }
            }
            if (GeoPointValidator.CheckValidity(_geoPointList))
            {
                Logger.LogInformation($"_geoPointList data failed validity test!");
            }
            _stopwatch.Stop();
            return (_geoPointList, GetFormattedSmallTime(_stopwatch.Elapsed), errorInfo);
        }


        /// <summary>
        /// Reads image metadata from folders only, converting captures when at least one image log
        /// entry was produced. Otherwise it clears the shared point list and returns an error text
        /// asking to check the camera configuration.
        /// </summary>
        private (List<GeoPoint>, string, string) DoReadIIQImagesMetadata(List<string> folderPaths, IProgressBarJobGroup jobGroup, ProjectLog? projectLog, CameraSystemConfiguration? cameraSystemConfiguration = null)
        {
            string errorInfo = "";
            _exportLogSet = true;
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
            var imageReader = new ImageMetadataReader();

            try
            {
                // Collects captures and image log entries from the folders and records every image
                // seen.
                imageReader.ReadIIQMetadata(folderPaths, jobGroup, cameraSystemConfiguration, projectLog);
                _imageList = imageReader.ImageList;
            }
            catch (Exception ex)
            {
                PopupMessage.Show(IMessageBoxService.NoMessageNumber, "Error", "Error reading IIQ metadata: " + ex.Message, null, false);
            }

            // The entry count decides success here, not the number of captures.
            if (imageReader.ImageLogEntries.Count > 0)
            {
                _geoPointList = _geoPointGenerator.ConvertCaptureInfos(imageReader.AllCaptures);
                if( GeoPointValidator.CheckValidity( _geoPointList))
                {
                    errorInfo = "GeoPointList data failed validity test! ";
                    Logger.LogWarning(errorInfo);
                }
            }
            else
            {
                // Clearing the shared list in place means any caller still holding that list also
                // sees it emptied.
                _geoPointList.Clear();
                errorInfo = "No ImageLogEntries!. Check HwCameraConfiguration ";
                Logger.LogWarning(errorInfo);
            }

            _stopwatch.Stop();
            return (_geoPointList, GetFormattedSmallTime(_stopwatch.Elapsed), errorInfo);
        }

        /// <summary>
        /// Runs the whole chain without dialogs: read EO files with images, or images alone, then
        /// check property values and cluster, using one cluster when line info exists. It then
        /// selects cluster 1, finds lines, exports ImageLog.txt to outputPath and logs images left
        /// out. It returns an error text and the written path, either of which may be empty.
        /// </summary>
        public (string, string) AutoProcessIIQsMetadata(List<string> folderPaths,
                                            string outputPath,
                                            CameraSystemConfiguration? cameraSystemConfiguration,
                                            List<string> eoFiles,
                                            ImageLogFormat format,
                                            IProgressBarJobGroup jobGroup,
                                            ProjectLog projectLog)
        {
            _isDatasetGenerated = false;
            // The inputs are logged as one project log entry before any work starts.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("FolderPaths:");
            foreach (var path in folderPaths)
            {
                sb.AppendLine($"  {path}");
            }
            sb.AppendLine("EO Files:");
            foreach (var file in eoFiles)
            {
                sb.AppendLine($"  {file}");
            }
            sb.AppendLine("Output Folder:");
            sb.AppendLine($"  {outputPath}");
            projectLog?.Add(LogEntry.Information("ProcessMetadata", "Start process MetaData", sb.ToString()));

            // Clears the view state from any earlier run, so counts and clusters reflect this run
            // only.
            Init();

            List<GeoPoint> geoPointList = new();
            string pointsTime = "";
            string readErrorInfo = "";
            // EO files present selects the log-plus-image reader. Otherwise metadata alone is read
            // from the folders.
            if (eoFiles.Count > 0)
            {
                (geoPointList, pointsTime, readErrorInfo) = DoReadIgiImageLogsAndIIQs(eoFiles, folderPaths, format, jobGroup, cameraSystemConfiguration, projectLog);
                projectLog?.Add(LogEntry.Information("ProcessMetadata", "ImageLogsAndIIQs", $"Number of EO files: {eoFiles.Count} \r\n{readErrorInfo}"));
            }
            else
            {
                (geoPointList, pointsTime, readErrorInfo) = DoReadIIQImagesMetadata(folderPaths, jobGroup, projectLog, cameraSystemConfiguration);
                projectLog?.Add(LogEntry.Information("ProcessMetadata", "ReadIIQImagesMetadata", $"Number of folders: {folderPaths.Count}"));
            }

            projectLog?.Add(LogEntry.Information("ProcessMetadata", $"Number of Geopoints {geoPointList.Count}"));

            if (geoPointList.Count > 0)
            {
                CapturePointCount = geoPointList.Count.ToString();

                GeoPoints = new ObservableCollection<GeoPoint>(geoPointList);
                PointCreationTime = pointsTime;
                // Runs the property profile check on every capture info of the read points.
                EvaluatePropertyValueIntegrity(geoPointList);

                List<DataPoint> dataPointList = new();
                List<ObveTiaCluster> obveTiaCluster = new();
                string clusterTime = "";
                string clusterErrorInfo = "";
                // Any point with both line info values at or above 0 counts as line info provided.
                // Missing entries are then logged per point.
                _lineInfoDataWasProvided = LogLineInfoStatus(projectLog, "ProcessMetadata", geoPointList);
                if (_lineInfoDataWasProvided)
                {
                    (dataPointList, obveTiaCluster, clusterTime, clusterErrorInfo) = CreateSyntheticGeoEventsCluster();
                }
                else
                {
                    (dataPointList, obveTiaCluster, clusterTime, clusterErrorInfo) = DoClusterGeoEvents(false);
                }

                // Both clustering paths return a list, so this warning only guards against a null
                // cluster list.
                if (obveTiaCluster == null)
                {
                    projectLog?.Add(LogEntry.Warning("ProcessMetadata", "SiteClusters is null", "DataPoints:  " + (dataPointList == null ? "-" : "OK")));
                }

                projectLog?.Add(LogEntry.Information("ProcessMetadata", $"Number of SiteClusters {obveTiaCluster?.Count}", $"Number of DataPoints {dataPointList?.Count}"));

                // DataPoints get their back-references and the results are published only when at
                // least one cluster exists.
                if (obveTiaCluster!=null && obveTiaCluster.Count > 0)
                {
                    foreach (var point in dataPointList)
                    {
                        point.AssignGeoPointsBackReference();
                    }

                    DataPointCount = dataPointList.Count.ToString();
                    DataPoints = new ObservableCollection<DataPoint>(dataPointList);
                    ObveTiaClusters = new ObservableCollection<ObveTiaCluster>(obveTiaCluster);
                    ClusterCount = obveTiaCluster.Count.ToString();
                    ClusteringTime = clusterTime;

                    // Cluster indices start at 1, so this selects the first cluster, which also
                    // builds its info text.
                    SelectedClusterIndex = 1;
                    FindLinesOrUpdateExistingLinesInSelectedCluster(jobGroup, projectLog);
                    // Forces single-file export, so ExportLogContent writes ImageLog.txt and
                    // CameraSystem.json into outputPath instead of a mission folder tree.
                    _exportLogSet = false;
                    string path =ExportLogContent(false, jobGroup, projectLog, outputPath, cameraSystemConfiguration);
                    // Runs after line detection because it compares images against
                    // SelectedClusterLines.
                    CheckForMissedImages(projectLog);
                    return ("", path);
                }

                projectLog?.Add(LogEntry.Warning("Time&Place", "Could not find any clusters"));
                // No clusters: the read and clustering error texts are concatenated and no path is
                // returned.
                return (readErrorInfo + clusterErrorInfo, "");
            }

            return (readErrorInfo, "");
        }
        /// <summary>
        /// Lists images that did not end up in a usable line. Names are compared by file name only,
        /// in lower case. Images from lines with a single point are tagged as such, and the rest
        /// are reported as having no EO data.
        /// </summary>
        private void CheckForMissedImages(ProjectLog projectLog)
        {
            List<string> imageFileNames = new();
            List<string> lineImageFileNames = new();
            Dictionary<string, string> singlePointLinesDict = new();

            foreach (var line in SelectedClusterLines)
            {
                // Single-point lines are not counted as covered, and their image names are
                // remembered with a reason for the report.
                if (line.Points.Count == 1)
                {
                    projectLog?.Add(LogEntry.Warning("Time&Place", $"Line {line.Number}.{line.Pass} has only one point and will be ignored"));
                    foreach (var point in line.Points)
                    {
                        foreach (var geoPoint in point.GeoPointSet)
                        {
                            var path = geoPoint.CaptureInfo?.RawFilePath;
                            if (path != null)
                            {
                                // TryAdd keeps the first reason if the same file name appears
                                // twice.
                                singlePointLinesDict.TryAdd(Path.GetFileName(path).ToLower(), "Only point in line");
                            }

                        }
                    }
                    continue;
                }

                foreach (var point in line.Points)
                {
                    foreach (var geoPoint in point.GeoPointSet)
                    {
                        var path = geoPoint.CaptureInfo?.RawFilePath;
                        if (path != null)
                        {
                            lineImageFileNames.Add(Path.GetFileName(path).ToLower());
                        }
                    }
                }
            }
            // Path and case are dropped, so two images with the same file name in different
            // folders count as one.
            foreach (var imagePath in _imageList)
            {
                imageFileNames.Add(Path.GetFileName(imagePath).ToLower());
            }

            List<string> missingImages = new List<string>();
            foreach (var imageFileName in imageFileNames)
            {
                // List.Contains makes this quadratic in the number of images.
                if (!lineImageFileNames.Contains(imageFileName))
                {
                    missingImages.Add(imageFileName);
                }
            }

            // Output the missing images
            if (missingImages.Count > 0)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (var item in missingImages)
                {
                    string reason;
                    if (singlePointLinesDict.TryGetValue(item, out reason))
                    {
                        sb.AppendLine(item + " - " + reason);
                    }
                    else
                    {
                        sb.AppendLine(item + " - no EO data found");
                    }
                    
                }
                projectLog?.Add(LogEntry.Warning("Images", $"{missingImages.Count} images did not get into the project", sb.ToString()));
            }
        }

        /// <summary>
        /// Creates the analyzer set used by EvaluatePropertyValueIntegrity. Called once from the
        /// constructor.
        /// </summary>
        private void CreateDataProfileAnalyzers()
        {
            _dataProfileAnalyzers = new DataProfileAnalyzers();
        }

        /// <summary>
        /// Collects the capture info of every point, in order, and hands the list to the data
        /// profile analyzers.
        /// </summary>
        private void EvaluatePropertyValueIntegrity(List<GeoPoint> geoPoints)
        {

            List<CaptureInfo> captureinfoList = new();
            foreach( var geo in geoPoints)
            {
                captureinfoList.Add(geo.CaptureInfo);
            }

            _dataProfileAnalyzers.EvaluatePropertyData( captureinfoList);
        }

        /// <summary>
        /// Clusters the shared point list with DBSCAN over normalized X, Y and time. It returns
        /// DataPoints, clusters, the elapsed time and an error text. With checkLineInfoStatus, any
        /// point that carries line info makes it return one cluster of all points instead. With no
        /// data points the time is "-1".
        /// </summary>
        private (List<DataPoint> dataPointList, 
                 List<ObveTiaCluster> siteClusters, 
                 string clusterTime,
                 string errorInfo) DoClusterGeoEvents(bool checkLineInfoStatus = false)
        {
            string errorInfo = "";
            _stopwatch = new Stopwatch();
            _stopwatch.Start();


            if (checkLineInfoStatus)
            {
                // Writes the per-point missing-line-info messages to the trace output.
                var (lineNumPresent, dbg_list) = GetLineInfoStatus(_geoPointList);
                if( dbg_list.Any())
                {
                    foreach (var str in dbg_list)
                    {
                        System.Diagnostics.Trace.WriteLine(str ?? "");
                    }
                }
                if (lineNumPresent)
                {
                    return CreateSyntheticGeoEventsCluster();
                }
            }

            // Normalizes timestamps and groups GeoPoints into DataPoints. DBSCAN runs on the
            // DataPoints, not on single GeoPoints.
            List<DataPoint> dataPointList = PrepareGeoPointsForClustering(_geoPointList);
            if ( dataPointList.Any() == false)
            {
                return (new List<DataPoint>(), new List<ObveTiaCluster>(), "-1", "No data points");
            }

            // Each row holds X, Y and the raw timestamp of one DataPoint, in dataPointList order,
            // so cluster labels map back by index.
            var pointsTwoDArray = PointsTo2DArray(dataPointList);


            // A copy is normalized so the raw rows stay untouched next to the normalized ones.
            var normPointsTwoDArray = Copy2DArray(pointsTwoDArray);
            NormalizeData(normPointsTwoDArray);
            // Epsilon and minimum points come from the bound properties. The spatial and temporal
            // weights set how much position and time count in the distance.
            var dbScan = new DBSCAN(_epsilon, _minPoints, _spatialWeight, _temporalWeight);

            var clusters = dbScan.Compute(normPointsTwoDArray);
            // Counts the distinct labels above the noise id. The code assumes these labels run
            // from 1 to clusterCount, because clusters are later addressed as label minus 1.
            int clusterCount = clusters.Distinct().Count(c => c > dbScan.NoiseID);
            Logger.LogInformation($"Identified {clusterCount} clusters");

            // One slot per label, each created with a 1-based index matching the DBSCAN label.
            ObveTiaCluster[] siteClusters = new ObveTiaCluster[clusterCount];
            if (clusterCount > 0)
            {
                int prev = -1;
                List<DataPoint> siteIdPoints = new();
                List<DataPoint> outlierPoints = new();
                GeoPoint currSiteGeoPoint = null;

                for ( int iSite=0; iSite < clusterCount; iSite++)
                {
                    siteClusters[iSite] = new(iSite + 1, null, new List<DataPoint>());
                }

                for (int iPoint=0; iPoint < clusters.Length; iPoint++)
                {
                    // On each label change the current GeoPoint is remembered, so a cluster's
                    // marker is the point that starts the first run of that label.
                    if (prev != clusters[iPoint])
                    {
                        Logger.LogInformation($"Cluster {clusters[iPoint]:D2}:");
                        currSiteGeoPoint = dataPointList[iPoint].GeoPoint;
                    }
                    prev = clusters[iPoint];

                    DataPoint dataPoint  = dataPointList[iPoint];
                    double xx            = pointsTwoDArray[iPoint][0];
                    double yy            = pointsTwoDArray[iPoint][1];
                    double xxN           = normPointsTwoDArray[iPoint][0];
                    double yyN           = normPointsTwoDArray[iPoint][1];

                    // Noise points keep the noise id and are only logged as outliers. They are
                    // still returned in dataPointList.
                    if (prev == dbScan.NoiseID)
                    {
                        dataPoint.AssignClusterIndex(dbScan.NoiseID);
                        outlierPoints.Add(dataPoint);
                    }
                    else
                    {
                        ObveTiaCluster siteCluster = siteClusters[prev - 1];

                        // The marker is set once per cluster, by its first run.
                        if (siteCluster.SiteMarker == null)
                        {
                            siteCluster.SiteMarker = currSiteGeoPoint;
                        }

                        dataPoint.AssignClusterIndex(prev);
                        siteCluster.DataPoints.Add(dataPoint);
                    }
                }

                // Every cluster gets its boundary and center, and a site when _sites holds one
                // inside its box.
                foreach (var cluster in siteClusters)
                {
                    FindClusterBoundaryAndCenter(cluster);
                    AssignSitePosition(cluster);
                }

                foreach (var point in outlierPoints)
                {
                    Logger.LogInformation($"Capture point with Image {point.ImageId} is considered an outlier.");
                }

            }
            else
            {
                errorInfo = "Could not identify any cluster";
            }

            _stopwatch.Stop();
            // The elapsed time is returned as text in seconds, milliseconds and leftover ticks.
            return (dataPointList, siteClusters.ToList(), GetFormattedSmallTime(_stopwatch.Elapsed), errorInfo);
        }

        (List<DataPoint> dataPointList,
         List<ObveTiaCluster> siteClusters,
         string clusterTime,
         string errorInfo) CreateSyntheticGeoEventsCluster()
        {
            string errorInfo = "";
            _stopwatch = new Stopwatch();
            _stopwatch.Start();

            List<DataPoint> dataPointList = PrepareGeoPointsForClustering(_geoPointList);
            if (dataPointList.Any() == false)
            {
                return (new List<DataPoint>(), new List<ObveTiaCluster>(), "-1", "No data points");
            }

            int clusterCount = 1;
            ObveTiaCluster[] siteClusters = new ObveTiaCluster[clusterCount];
            siteClusters[0] = new(1, null, new List<DataPoint>());

            ObveTiaCluster siteCluster = siteClusters[0];
            List<DataPoint> siteIdPoints = new();
            // The first DataPoint in timestamp order marks the cluster.
            siteCluster.SiteMarker = dataPointList[0].GeoPoint;
            foreach (DataPoint dataPoint in dataPointList)
            { 
                dataPoint.AssignClusterIndex(1);
                siteCluster.DataPoints.Add(dataPoint);
            }

            // Boundary, center and site are set the same way as for DBSCAN clusters.
            FindClusterBoundaryAndCenter(siteCluster);
            AssignSitePosition(siteCluster);

            _stopwatch.Stop();
            return (dataPointList, siteClusters.ToList(), GetFormattedSmallTime(_stopwatch.Elapsed), errorInfo);
        }

        /// <summary>
        /// Returns true when at least one point has both line info values at or above 0, plus one
        /// message per point lacking them. A single point with line info is enough, even if all
        /// others lack it.
        /// </summary>
        private (bool, List<string?>) GetLineInfoStatus(List<GeoPoint> geoPoints)
        {
            int count = 0;
            List<string?> infoList = new();
            foreach (var geoPoint in geoPoints)
            {
                if (geoPoint.CaptureInfo.IgiLineNumber >= 0 && geoPoint.CaptureInfo.IgiNumberInLine >= 0)
                {
                    count++;
                }
                else
                {
                    infoList.Add($"Missing line info for IgiRawEventId {geoPoint.CaptureInfo.IgiRawEventId} ImageID {geoPoint.CaptureInfo.ImageID} for camera {geoPoint.CaptureInfo.CameraSerialNo}");
                }
            }
            return (count > 0, infoList);
        }

        /// <summary>
        /// Writes the per-point missing-line-info messages to the project log, but only when some
        /// line info exists. It returns the same flag.
        /// </summary>
        private bool LogLineInfoStatus(ProjectLog projectLog, string logSrc, List<GeoPoint> geoPoints)
        {
            var (hasLineInfoStatus, infoList) = GetLineInfoStatus(geoPoints);
            if (hasLineInfoStatus)
            {
                foreach (string info in infoList)
                {
                    projectLog?.Add(LogEntry.Information(logSrc, info));
                }
            }

            return hasLineInfoStatus;
        }

        /// <summary>
        /// Sets the cluster's center and builds its boundary from the westmost, eastmost, southmost
        /// and northmost DataPoints.
        /// </summary>
        private void FindClusterBoundaryAndCenter(ObveTiaCluster siteCluster)
        {
            // The returned indices refer to the list of lead GeoPoints, which follows DataPoints
            // order, so they index DataPoints directly.
            var (westIndex, eastIndex, southIndex, northIndex) = PositionFinder.FindExtremeIndices(siteCluster.DataPoints.Select(p => p.GeoPoint).ToList(), out GeoPoint centerPoint);

            siteCluster.Center = centerPoint;

            var dataPoints = siteCluster.DataPoints;
            ObveTiaBoundary siteBoundary = new (siteCluster.ClusterIndex, dataPoints[westIndex],
                                                                                  dataPoints[eastIndex],
                                                                                  dataPoints[southIndex],
                                                                                  dataPoints[northIndex]);
            siteCluster.SiteBoundary = siteBoundary;
        }

        /// <summary>
        /// Gives the cluster, and every lead GeoPoint in it, the first known site whose normalized
        /// position lies inside the cluster's boundary box. It returns false when no site matches
        /// or _sites is null.
        /// </summary>
        private bool AssignSitePosition(ObveTiaCluster siteCluster)
        {
            if (_sites == null)
            {
                return false;
            }

            foreach (var site in _sites)
            {
                (double normY, double normX) = site.NormalizeForUI();
                // The edges count as inside, and later sites are not checked once one matches.
                if (PointInRect(normX, normY, siteCluster.SiteBoundary.Box))
                {
                    siteCluster.SiteMarker.Site = site;
                    foreach (var point in siteCluster.DataPoints)
                    {
                        point.GeoPoint.Site = site;
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Min-max normalizes latitude and longitude across the given positions. Null or empty
        /// input throws ArgumentException.
        /// </summary>
        private List<(double latitude, double longitude)> NormalizeGeoPositions(List<GeoPosition> positions)
        {
            if (positions == null || positions.Count == 0)
            {
                throw new ArgumentException("The positions list cannot be null or empty.");
            }

            double minLatitude = positions.Min(p => p.Latitude);
            double maxLatitude = positions.Max(p => p.Latitude);
            double minLongitude = positions.Min(p => p.Longitude);
            double maxLongitude = positions.Max(p => p.Longitude);

            return positions.Select(p => p.Normalize(minLatitude, maxLatitude, minLongitude, maxLongitude)).ToList();
        }

        /// <summary>
        /// Builds one row of X, Y and timestamp per DataPoint. The timestamp is converted from long
        /// to double as is.
        /// </summary>
        private static double[][] PointsTo2DArray(List<DataPoint> points)
        {
            int count = points.Count();
            double[][] gpsPoints = new double[count][];
            for (int iPoint = 0; iPoint < count; iPoint++)
            {
                gpsPoints[iPoint] = new double[] { points[iPoint].X, points[iPoint].Y, points[iPoint].Timestamp };
            }

            return gpsPoints;
        }

        /// <summary>
        /// Deep copy, so normalizing the copy leaves the original rows unchanged.
        /// </summary>
        static double[][] Copy2DArray(double[][] original)
        {
            double[][] copy = new double[original.Length][];
            for (int i = 0; i < original.Length; i++)
            {
                copy[i] = new double[original[i].Length];
                for (int j = 0; j < original[i].Length; j++)
                {
                    copy[i][j] = original[i][j];
                }
            }
            return copy;
        }

        /// <summary>
        /// Plain two-dimensional straight-line distance.
        /// </summary>
        static double EuclideanDistance(double x1, double y1, double x2, double y2)
        {
            double dx = x1 - x2;
            double dy = y1 - y2;
            return Math.Sqrt(dx * dx + dy * dy);
        }
        /// <summary>
        /// Inclusive on all four edges, so a point exactly on the boundary counts as inside.
        /// </summary>
        static bool PointInRect(double x, double y, Rect rect)
        {
            return x >= rect.X && x <= (rect.X + rect.Width) && y >= rect.Y && y <= (rect.Y + rect.Height);
        }

        /// <summary>
        /// Formats a duration as seconds, three-digit milliseconds and the seven-digit tick
        /// remainder below a millisecond. For example, 12345678 ticks gives 1:234.0005678.
        /// </summary>
        static string GetFormattedSmallTime(TimeSpan ts)
        {
            long totalMilliseconds = ts.Ticks / TimeSpan.TicksPerMillisecond;
            long secondsPart = totalMilliseconds / 1000;
            long millisecondsPart = totalMilliseconds % 1000;
            long ticksPart = ts.Ticks % TimeSpan.TicksPerMillisecond;

            return $"{secondsPart}:{millisecondsPart.ToString("D3")}.{ticksPart.ToString("D7")}";
        }

        /// <summary>
        /// Min-max normalizes each column in place to the range 0 to 1. For example, X values 2, 4
        /// and 6 become 0, 0.5 and 1.
        /// </summary>
        static void NormalizeData(double[][] data)
        {
            int n = data.Length;
            double minX = data.Min(point => point[0]);
            double maxX = data.Max(point => point[0]);
            double minY = data.Min(point => point[1]);
            double maxY = data.Max(point => point[1]);
            double minT = data.Min(point => point[2]);
            double maxT = data.Max(point => point[2]);

            for (int i = 0; i < n; i++)
            {
                data[i][0] = (data[i][0] - minX) / (maxX - minX);
                data[i][1] = (data[i][1] - minY) / (maxY - minY);
                data[i][2] = (data[i][2] - minT) / (maxT - minT);
            }
        }

        /// <summary>
        /// Maps the earliest timestamp to 0 and the latest to 1, in a new array.
        /// </summary>
        static double[] NormalizeTimestamps(long[] timestamps)
        {
            long minT = timestamps.Min();
            long maxT = timestamps.Max();
            double[] normalized = new double[timestamps.Length];

            for (int i = 0; i < timestamps.Length; i++)
            {
                normalized[i] = (double)(timestamps[i] - minT) / (maxT - minT);
            }
            return normalized;
        }

        /// <summary>
        /// Writes the static flag, so enabling debug logging on one instance enables it for every
        /// instance.
        /// </summary>
        public bool EnableLogging
        {
            get => _debugLoggingEnabled;
            set
            {
                _debugLoggingEnabled = value;
            }
        }
    }
}
