/*
 * Bundles an image, a set id and an extract-original flag for one preview job, keeping the
 * optional conversion config in serialized form, or as an empty string when absent.
 */
using P1.ImageSdk;
using iXProcess.Project;

namespace iXProcess.ThumbnailBatchEngine;

class PreviewJobDescriptor
{
    public PreviewJobDescriptor(ImageData imageData, string setId, 
        ConvertConfig? convertConfig = null, bool extractOriginal = false)
    {
        ImageData = imageData;
        SetId = setId;
        ConvertConfig = convertConfig != null ? convertConfig.Serialize() : "";
        ExtractOriginal = extractOriginal;
    }
    
    public ImageData ImageData { get; }
    public string ConvertConfig { get; }
    public string SetId { get; }
    public bool ExtractOriginal { get; }
}
