/*
 * Holds one image record of a flight log and the wrapper that pairs it with its timestamp text.
 * `ImageLogSerializer` writes and reads these records one per line, and `ImageLogEntryComparer`
 * checks them field by field.
 */
using System.Collections.Generic;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;

namespace ObvoNo.Model.ImageLog;

public class TimestampedImageLogEntry
{
    public string?        TimeString      { get; set; }
    public ImageLogEntry? ImageLogEntry   { get; set; }
}

public class ImageLogEntry
{
    public int NumInLine {get; set;} 
    public int LineNum {get; set;} 
    public Position? Position {get; set;} 
    public int ImageID {get; set;}
    public string? State {get; set;}
    public BasicLogLineParser.Time Time {get; set;} 
    public int EventId {get; set;}
    public string? RawFilePath {get; set;}
    public string? PreviewPath {get; set;}
    public VelvaTo.CameraSystem.CameraConfiguration? CameraConfiguration {get; set;}
    public string? CameraModel {get; set;}
    public string? CameraSerialNo {get; set;}
    public string? MissionFolder {get; set;}
    public double GroundSpeed {get; set;}
    public bool GsEst {get; set;}
    public double VerticalSpeed {get; set;}
    public bool VsEst {get; set;}
    public GeoCoordinate? FootprintCenter {get; set;}
    public double ShutterSpeed {get; set;}
    public long ISO {get; set;}
    public double Aperture {get; set;}
    
    /// <summary>
    /// New entries start with collection index 1, an unset ground track and an empty corner list,
    /// unless deserialized JSON sets other values.
    /// </summary>
    public long ImageCollectionIndex {get; set;} = 1L;
    public double GroundTrack {get; set;} = LogPropertyDefaults.GroundTrackUnset;
    /// <summary>
    /// JSON that carries an explicit null replaces this empty list; the deserializer then puts an
    /// empty list back.
    /// </summary>
    public List<GeoCoordinate>? FootprintCorners {get; set;} = new();
} 

public class GeoCoordinate {
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}

/// <summary>
/// Sentinel values for properties that were never filled in. Readers detect "not set" by comparing
/// against these constants, not against zero.
/// </summary>
public class LogPropertyDefaults
{
    public const double   GroundTrackUnset    = 1000000.0;
    public const double   YawPitchRollUnset   = 1000000.0;
    public const string TextUnknown = "Unknown";
}
