/*
 * Carries the settings and image list of one color balancing run, plus the per-image gains it
 * produces, and is read and written as JSON through its own converter.
 */
#pragma warning disable CS8618
using System.Text.Json.Serialization;
using iXProcess.JsonConverters;
using iXProcess.Project;

namespace iXProcess.ColorBalancing;

[JsonConverter(typeof(ColorBalanceJobJsonConverter))]
internal class ColorBalanceJob {
    /// <summary>
    /// ExposureBalance fills this with one entry per image, keyed by the image's UniqueID.
    /// Dictionary.Add throws if the same image is stored twice in one job.
    /// </summary>
    public Dictionary<string, ColorBalanceImageData> ImageParameters { get; set; } = new();
    public List<ImageData> Images { get; set; }
    public List<string> ImageIds{ get; set; }
    public string Name { get; set; }
    public bool IgnoreBrightPixels { get; set; }
    public bool UseDebug { get; set; }
    public bool UseLeftCameraForCompoundImages { get; set; }
    public bool UseFullBitDepth { get; set; }
    public string PreviewPath { get; set; }

    /// <summary>
    /// Returns a new job carrying the same flags, name, preview path and collections as this one.
    /// </summary>
    public ColorBalanceJob DeepCopy()
    {
        return new ColorBalanceJob
        {
            Name = Name,
            IgnoreBrightPixels = IgnoreBrightPixels,
            UseDebug = UseDebug,
            UseLeftCameraForCompoundImages = UseLeftCameraForCompoundImages,
            ImageIds = ImageIds,
            Images = Images,
            PreviewPath = PreviewPath,
            ImageParameters = ImageParameters,
            UseFullBitDepth = UseFullBitDepth
        };
    }
}
