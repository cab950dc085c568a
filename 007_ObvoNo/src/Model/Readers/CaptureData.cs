/*
 * Holds everything known about one image capture: time, event and image ids, camera and sensor
 * settings, GPS time parts, position and attitude angles, plus per-field plausibility tags.
 * Instances come from the parameterless constructor with property setters, from one of two value
 * constructors, or as a copy of another capture. RawFilePath is kept in step with an attached log
 * entry, GeoLocation is derived once from the position, and GetCaptureInfoStatus flattens the
 * FieldStatuses tags into one string through a cached list of per-field summaries.
 */
using VelvaTo.CameraSystem;

using DalveRix.Logging;

using ObvoNo.Model.Geo;
using ObvoNo.Model.ImageLog;

namespace ObvoNo.Model.Readers;

public class CaptureInfo
{
    /// <summary>
    /// Cache for GeoLocation; it is null until the first read or until the copy constructor fills
    /// it.
    /// </summary>
    private string _geoLocation;
    /// <summary>
    /// Backing value for RawFilePath; it is overwritten by the log entry's path whenever
    /// RawFilePath is read while a log entry with an image entry is attached.
    /// </summary>
    private string _rawFilePath = "";
    /// <summary>
    /// Per-field text built from FieldStatuses on the first status request and reused afterwards,
    /// so tags added to FieldStatuses later don't appear in the status string.
    /// </summary>
    private List<string> _fieldStatusSummaries;

    public List<CaptureFieldStatus> FieldStatuses { get; set; } = new();

    public long ImageCollectionIndex { get; set; } = 1;
    public double GroundTrack { get; set; } = 1000000; // Use as "not set" and not zero.
    public int IgiLineNumber { get; set; } = -1;
    public int IgiNumberInLine { get; set; } = -1;

    /// <summary>
    /// Leaves CameraId null, while the short constructor uses -1, so code that tests for a missing
    /// camera has to handle both values.
    /// </summary>
    public CaptureInfo()
    {
    }

    /// <summary>
    /// Timestamp is derived as dateTime.Ticks, the count of 100-nanosecond intervals, so one second
    /// after DateTime.MinValue gives 10,000,000.
    /// </summary>
    public CaptureInfo(
        string logEntryTime,
        uint eventId,
        int imageId,
        int? cameraId,
        string cameraSerialNo,
        double gpsWeekSeconds,
        DateTime dateTime,
        double latitude,
        double longitude,
        double altitude,
        double pitch,
        double roll,
        double yaw,
        string rawFilePath = "")
    {
        LogEntryTime = logEntryTime;
        EventId = eventId;
        ImageID = imageId;
        CameraId = cameraId;
        CameraSerialNo = cameraSerialNo;
        GPSWeekSeconds = gpsWeekSeconds;
        DateTime = dateTime;
        Timestamp = dateTime.Ticks;
        Latitude = latitude;
        Longitude = longitude;
        Altitude = altitude;
        Pitch = pitch;
        Roll = roll;
        Yaw = yaw;
        // LogEntry is still null at this point, so the setter only stores the path and syncs
        // nothing.
        RawFilePath = rawFilePath;
    }

    /// <summary>
    /// CameraId becomes -1 and every other member keeps its default, DateTime and Timestamp
    /// included.
    /// </summary>
    public CaptureInfo( string logEntryTime, uint eventId, double latitude, double longitude )
    {
        LogEntryTime = logEntryTime;
        EventId = eventId;
        Latitude = latitude;
        Longitude = longitude;
        CameraId = -1;
    }

    /// <summary>
    /// Copies members one by one; LogEntry and PairedCapture end up shared with the source, not
    /// duplicated. FieldStatuses, SensorUnitNumber, DualHeadCameraSide, GPSSeconds, Omega, Phi,
    /// Kappa and ImageStatus are not assigned and keep their initial values.
    /// </summary>
    public CaptureInfo( CaptureInfo other )
    {
        // LogEntry must be set before RawFilePath. The source's RawFilePath getter returns its log
        // entry's path, and writing that back through the setter with the same log entry attached
        // finds no difference and logs nothing.
        LogEntry = other.LogEntry;
        RawFilePath = other.RawFilePath;
        LogEntryTime = other.LogEntryTime;
        EventId = other.EventId;
        ImageID = other.ImageID;
        CameraId = other.CameraId;
        CameraSerialNo = other.CameraSerialNo;
        CameraModel = other.CameraModel;
        ImageCollectionIndex = other.ImageCollectionIndex;
        VerticalSpeed = other.VerticalSpeed;
        GroundSpeed = other.GroundSpeed;
        GroundTrack = other.GroundTrack;
        ShutterSpeed = other.ShutterSpeed;
        ISO = other.ISO;
        Aperture = other.Aperture;
        CameraConfigId = other.CameraConfigId;
        CameraConfigName = other.CameraConfigName;
        CameraConfigPosition = other.CameraConfigPosition;
        CameraConfigColorType = other.CameraConfigColorType;
        CameraConfigOrientation = other.CameraConfigOrientation;
        CameraConfigYaw = other.CameraConfigYaw;
        CameraConfigPitch = other.CameraConfigPitch;
        CameraConfigRoll = other.CameraConfigRoll;
        HwCameraConfigCameraId = other.HwCameraConfigCameraId;
        HwCameraConfigCameraModel = other.HwCameraConfigCameraModel;
        HwCameraConfigFocalLength = other.HwCameraConfigFocalLength;
        HwCameraConfigOrientation = other.HwCameraConfigOrientation;
        HwCameraConfigShutterSpeedBias = other.HwCameraConfigShutterSpeedBias;
        FovHeightDegree = other.FovHeightDegree;
        FovWidthDegree = other.FovWidthDegree;
        FovDiagonalDegree = other.FovDiagonalDegree;
        SensorPixelSizeUm = other.SensorPixelSizeUm;
        SensorWidthMm = other.SensorWidthMm;
        SensorHeightMm = other.SensorHeightMm;
        SensorPixelsWidth = other.SensorPixelsWidth;
        SensorPixelsHeight = other.SensorPixelsHeight;
        State = other.State;
        DateTime = other.DateTime;
        // Recomputed from the source's DateTime rather than copied, so here it equals
        // DateTime.Ticks even if the source's Timestamp was set to something else.
        Timestamp = other.DateTime.Ticks;
        GPSHours = other.GPSHours;
        GPSMinutes = other.GPSMinutes;
        GPSWeekSeconds = other.GPSWeekSeconds;
        GPSWeek = other.GPSWeek;
        Day = other.Day;
        Month = other.Month;
        Year = other.Year;
        Latitude = other.Latitude;
        Longitude = other.Longitude;
        Altitude = other.Altitude;
        Pitch = other.Pitch;
        Roll = other.Roll;
        Yaw = other.Yaw;
        PairedCapture = other.PairedCapture;
        IgiRawEventId = other.IgiRawEventId;
        IgiLineNumber = other.IgiLineNumber;
        IgiNumberInLine = other.IgiNumberInLine;
        CameraPositionLetter = other.CameraPositionLetter;
        CameraOrientationType = other.CameraOrientationType;
        // Reading other.GeoLocation computes and caches the value on the source if it was not yet
        // set, then fills this instance's cache, so a later change of Latitude here does not
        // refresh it.
        _geoLocation = other.GeoLocation;
    }

    public string LogEntryTime { get; set; }

    public uint EventId { get; set; }

    public int ImageID { get; set; }

    public int? CameraId { get; set; }

    public string CameraSerialNo { get; set; }

    public string CameraModel { get; set; }

    public CameraOrientationType CameraOrientationType { get; set; }

    public double VerticalSpeed { get; set; }

    public double GroundSpeed { get; set; }

    public double ShutterSpeed { get; set; }

    public long ISO { get; set; }

    public double Aperture { get; set; }

    public long CameraConfigId { get; set; }

    public string CameraConfigName { get; set; }

    public string CameraConfigPosition { get; set; }

    public string CameraConfigColorType { get; set; }

    public string CameraConfigOrientation { get; set; }
    public double CameraConfigYaw { get; set; }
    public double CameraConfigPitch { get; set; }
    public double CameraConfigRoll { get; set; }

    public string HwCameraConfigCameraId { get; set; }

    public string HwCameraConfigCameraModel { get; set; }

    public long HwCameraConfigOrientation { get; set; }

    public double HwCameraConfigFocalLength { get; set; }

    public long HwCameraConfigShutterSpeedBias { get; set; }

    public double FovWidthDegree { get; set; }

    public double FovHeightDegree { get; set; }

    public double FovDiagonalDegree { get; set; }

    public double SensorPixelSizeUm { get; set; }

    public double SensorWidthMm { get; set; }

    public double SensorHeightMm { get; set; }

    public long SensorPixelsWidth { get; set; }

    public long SensorPixelsHeight { get; set; }

    public uint SensorUnitNumber { get; set; }

    public string DualHeadCameraSide { get; set; }

    public string State { get; set; }
    public DateTime DateTime { get; set; }
    /// <summary>
    /// The constructors set it from DateTime.Ticks; the plain setter does not keep the two in step.
    /// </summary>
    public long Timestamp { get; set; }
    public double GPSWeekSeconds { get; set; }
    public ushort GPSWeek { get; set; }
    public long GPSHours { get; set; }
    public long GPSMinutes { get; set; }
    public long GPSSeconds { get; set; }
    public int Day { get; set; }
    public int Month { get; set; }
    public int Year { get; set; }
    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public double Altitude { get; set; }

    public double Pitch { get; set; }

    public double Roll { get; set; }

    public double Yaw { get; set; }
    public string IgiRawEventId { get; set; }
    public string CameraPositionLetter { get; set; }
    public double Omega { get; set; }
    public double Phi { get; set; }
    public double Kappa { get; set; }
    public string ImageStatus { get; set; }

    public CaptureInfo PairedCapture { get; set; }

    public TimestampedImageLogEntry LogEntry { get; set; }

    /// <summary>
    /// The attached log entry's image entry takes priority: the getter prefers its path, and the
    /// setter writes into it when the two differ, logging the old and new paths.
    /// </summary>
    public string RawFilePath
    {
        get
        {
            // A read can change _rawFilePath, so a value set earlier is replaced by the log
            // entry's path once a log entry is attached.
            if ( LogEntry?.ImageLogEntry != null )
            {
                _rawFilePath = LogEntry.ImageLogEntry.RawFilePath;
            }

            return _rawFilePath;
        }
        set
        {
            _rawFilePath = value;
            // The comparison runs after storing, so setting the same path again writes nothing and
            // logs nothing.
            if ( LogEntry?.ImageLogEntry != null && LogEntry.ImageLogEntry.RawFilePath != _rawFilePath )
            {
                Logger.LogInformation( $"LogEntry.ImageLogEntry.RawFilePath {LogEntry.ImageLogEntry.RawFilePath} was different from CaptureInfo.RawFilePath {_rawFilePath}" );
                LogEntry.ImageLogEntry.RawFilePath = _rawFilePath;
            }
        }
    }

    /// <summary>
    /// Computed on first read from Latitude and Longitude and cached; later position changes leave
    /// it unchanged.
    /// </summary>
    public string GeoLocation => _geoLocation ??= GeoLocationConverter.Convert( Latitude, Longitude );

    /// <summary>
    /// Builds a compact, human-readable summary of all field statuses.
    /// Called lazily and cached after first use.
    /// </summary>
    public string GetCaptureInfoStatus()
    {
        return BuildCaptureInfoStatus();
    }

    private string BuildCaptureInfoStatus()
    {
        // Each summary is followed by a comma, the last one included: tags whose ToString gives
        // "Yaw R S" and "Roll R S" produce "Yaw R S,Roll R S,". An empty FieldStatuses gives an
        // empty string.
        _fieldStatusSummaries ??= CreateFieldStatusSummaries();
        string s = "";
        foreach ( string v in _fieldStatusSummaries )
        {
            s += $"{v},";
        }

        return s;
    }

    private List<string> CreateFieldStatusSummaries()
    {
        List<string> ss = new();
        foreach ( CaptureFieldStatus f in FieldStatuses )
        {
            ss.Add( f.ToString() );
        }

        return ss;
    }
}

/// <summary>
/// Plausibility tag for one field of a <see cref="CaptureInfo"/>.
/// Does not replace the value — the consuming application decides what to do.
/// </summary>
/// <remarks>Used in BuildCaptureInfoStatus as info for the application.</remarks>
public class CaptureFieldStatus
{
    public FieldRelevance FieldRelevance;
    public FieldStatus FieldStatus;
    public SourceEntity SourceEntity;
    public FieldSource FieldSource;

    public SourceEntity Entity1;
    public SourceEntity Entity2;
    public bool SourcesAgree;

    public string FieldName = "";
    public string Summary = "";
    public string Notes = "";

    public override string ToString()
    {
        // Joins the field name, relevance and source entity with spaces; Summary, Notes and the
        // other members are left out of the status string.
        return $"{FieldName} {FieldRelevance} {SourceEntity}";
    }
}
