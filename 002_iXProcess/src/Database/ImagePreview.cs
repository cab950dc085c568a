/*
 * Holds one image's preview record: the id that keys it, the set it belongs to, the paths of its
 * high- and low-resolution preview files, its serialized conversion settings and its creation
 * time. ImagePreviewDbContext maps it to the ImagePreviews table, keyed on ImageUniqueId.
 */
using System;

namespace iXProcess.Database
{
    class ImagePreview
    {
        public ImagePreview(string imageUniqueId, string setId, string highResPreviewPath, string lowResPreviewPath,
            string serializedConvertConfig, DateTime creationTime)
        {
            ImageUniqueId = imageUniqueId;
            SetId = setId;
            HighResPreviewPath = highResPreviewPath;
            LowResPreviewPath = lowResPreviewPath;
            SerializedConvertConfig = serializedConvertConfig;
            CreationTime = creationTime;
        }

        public string ImageUniqueId { get; set; }
        public string SetId { get; set; }
        public string HighResPreviewPath { get; set; }
        public string LowResPreviewPath { get; set; }
        public string SerializedConvertConfig { get; set; }
        public DateTime CreationTime { get; set; }
    }
}
