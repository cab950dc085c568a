namespace VelvaTo.FlightManagement.Models.ImageModel;
using System.Collections.Generic;
using FlightManagement.Helpers;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;

/// <summary>
/// flight image
/// </summary>
public class FlightImage
{
    /// <summary>
    /// LineNumber
    /// </summary>
    public int LineNumber { get; }

    /// <summary>
    /// NumberInLine
    /// </summary>
    public int NumberInLine { get; }

    /// <summary>
    /// TriggerPosition
    /// </summary>
    public Position TriggerPosition { get; }

    /// <summary>
    /// RawFilePath
    /// </summary>
    public string RawFilePath { get; }

    /// <summary>
    /// OriginalPreviewFilePath
    /// </summary>
    public virtual string OriginalPreviewFilePath { get; }

    /// <summary>
    /// LowResPreviewFilePath
    /// </summary>
    public string LowResPreviewFilePath { get; }

    /// <summary>
    /// ImageID
    /// </summary>
    public ulong ImageID { get; }

    /// <summary>
    /// Configuration
    /// </summary>
    public virtual CameraConfiguration Configuration { get; }

    /// <summary>
    /// IsInROI
    /// </summary>
    public virtual bool IsInROI { get; set; } = false;

    /// <summary>
    /// LoggedImage 
    /// </summary>
    public BasicLogLineParser.LoggedImage LoggedImage { get; protected set; } = null;

    /// <summary>
    /// Notes
    /// </summary>
    public virtual string Notes { get; set; } = "";

    /// <summary>
    /// Tags
    /// </summary>
    public virtual List<string> Tags { get; set; } = new List<string>();

    /// <summary>
    /// Is this image a duplicate (flightlog/logged images or file loading/times)
    /// </summary>
    public virtual bool IsDuplicate { get; set; } = false;

    /// <summary>
    /// Is this image a duplicate (flightlog/logged images duplicate file (i.e. flight log was updated))
    /// </summary>
    public virtual bool IsDuplicateInWorkingSet { get; set; } = false;

    /// <summary>
    /// Duplicate State for event flip duplicate eids
    /// </summary>
    public virtual int DuplicateState { get; set; } = 0;

    /// <summary>
    ///  Is the current image a place holder 
    /// </summary>
    public bool IsMissed { get; }

    /// <summary>
    /// FlightImage
    /// </summary>
    public FlightImage(
        Position triggerPosition,
        ulong imageID,
        int lineNumber,
        int numberInLine,
        CameraConfiguration configuration)
    {
        // This constructor leaves the file paths, LoggedImage and IsMissed at their defaults.
        this.TriggerPosition = triggerPosition;
        this.ImageID = imageID;
        this.LineNumber = lineNumber;
        this.NumberInLine = numberInLine;
        this.Configuration = configuration;
    }

    /// <summary>
    /// FlightImage for loaded data and reprocessing
    /// </summary>
    public FlightImage(BasicLogLineParser.LoggedImage loggedImage, CameraConfiguration configuration)
        : this(
              loggedImage.Position,
              loggedImage.PreviewPath,
              loggedImage.RawFilePath,
              loggedImage.LineNum,
              loggedImage.NumInLine,
              (ulong)loggedImage.ImageID,
              configuration)
    {
        // PreviewPath is set only after UpdatePreviewPath has run. Otherwise both preview paths
        // are null.
        this.LoggedImage = loggedImage;
        this.LowResPreviewFilePath = loggedImage.LowResPreviewPath;
    }

    /// <summary>
    /// FlightImage
    /// </summary>
    public FlightImage(
        Position triggerPosition,
        ulong imageID,
        int lineNumber,
        int numberInLine,
        CameraConfiguration configuration,
        BasicLogLineParser.LoggedImage loggedImage)
        : this(triggerPosition, imageID, lineNumber, numberInLine, configuration)
    {
        // loggedImage must not be null, because its low-res path is read.
        this.LoggedImage = loggedImage;
        this.LowResPreviewFilePath = loggedImage.LowResPreviewPath;
    }

    /// <summary>
    /// FlightImage
    /// </summary>
    public FlightImage(
        Position triggerPosition,
        string previewFilePath,
        string rawFilePath,
        int lineNumber,
        int numberInLine,
        ulong imageID,
        CameraConfiguration configuration
    )
    {
        this.TriggerPosition = triggerPosition;
        this.OriginalPreviewFilePath = previewFilePath;
        this.RawFilePath = rawFilePath;
        this.LineNumber = lineNumber;
        this.NumberInLine = numberInLine;
        this.ImageID = imageID;
        this.Configuration = configuration;
    }

    /// <summary>
    /// FlightImage missing position
    /// </summary>
    public FlightImage(
        Position triggerPosition,
        int lineNumber,
        int numberInLine
        )
    {
        // Leaves ImageID at zero and Configuration at null.
        this.IsMissed = true;
        this.TriggerPosition = triggerPosition;
        this.LineNumber = lineNumber;
        this.NumberInLine = numberInLine;
    }
}
