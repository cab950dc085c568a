using System.Text.Json.Serialization;
using VelvaTo.JsonConverters;

namespace VelvaTo.CameraSystem
{
    /// <summary>
    /// Mounting position of a camera in the system. The names are the ones the JSON converter
    /// reads and writes.
    /// </summary>
    [JsonConverter(typeof(CameraPositionJsonConverter))]
    public enum CameraPosition
    {
        Front,
        Left,
        Center,
        Right,
        Back,
        RightFront,
    }

    /// <summary>
    /// Spectral type of a camera.
    /// </summary>
    [JsonConverter(typeof(CameraColorJsonConverter))]
    public enum CameraColor
    {
        RGB,
        NIR,
        // A mono camera, labelled by its own name in 002's summary report.
        Mono,
        // Single-band and four-band (RGB and NIR) cameras 002's overlap panel and compound
        // thumbnails name.
        Red,
        Blue,
        RGBN,
    }

    /// <summary>
    /// Rotation of the sensor in the image.
    /// </summary>
    [JsonConverter(typeof(CameraOrientationJsonConverter))]
    public enum CameraOrientation
    {
        None,
        Rotate0,
        Rotate90,
        Rotate180,
        Rotate270,
        // A mirrored sensor image, as 002's image jobs map it to a flip.
        Mirrored,
        // Orientations 002's map thumbnails rotate by (CJ, FJ, FCJ) and its compound side
        // images are set to (LANDSCAPE).
        CJ,
        FJ,
        FCJ,
        LANDSCAPE,
    }

    /// <summary>
    /// Installed orientation of the camera that took an image, as old image logs stored it.
    /// </summary>
    [JsonConverter(typeof(CameraOrientationTypeJsonConverter))]
    public enum CameraOrientationType
    {
        Center,
        Front,
        Left,
        Right,
        Back,
        NIR,
        Undefined,
        // Names the Time-and-Place readers (007) give: IGI photo-id letters, IIQ placement and
        // the older export names.
        None,
        Nadiral,
        AftNadiral,
        Nadir,
        Other,
        DOWN,
        CALIB,
        AFTSIDE,
        OVERSIDE,
        PORTSIDE,
        STARBOARD,
    }
}
