/*
 * Wraps one image's record as a map thumbnail placed by its four geo-corners. The constructor
 * takes its orientation from the image data, and every load path turns the bitmap to that
 * orientation before handing it to the base class's LoadGeoImage. TryLoadImage prefers an
 * in-memory Preview bitmap and otherwise reads the preview file from PreviewPath.
 * TryLoadImageToggle always reads from disk, trying the low-resolution logged preview first.
 * Preview owns its bitmap: setting it disposes the previous one and stores a new copy.
 */
using SolviZa;
using iXProcess.Project;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Models.ImageModel;
using DalveRix.Logging;
using System;
using System.Drawing;
using System.IO;

namespace iXProcess.MapManagement.MapThumbnails
{
    /// <summary>
    /// This is a geothumbnail (MAPhics IconByGeo2D) designed to hold a roll/flight line mission 
    /// thumbnail image and present itself on screen as an icon positioned by its geo-corner coordinates. 
    /// It has a specialized constructor that takes the 4 geo-corner coordinates as input.
    /// </summary>
    class DynamicGeoThumbnailPresentation : BaseGeoThumbnailPresentation
    {
        // Project manager interface - the project to add the presentation to.
        ProjectManager _projectManager;

        // Constructor
        public DynamicGeoThumbnailPresentation(ImageData imageData, GeoPoint imageUpperLeft, GeoPoint imageUpperRight,
            GeoPoint imageLowerRight, GeoPoint imageLowerLeft, ProjectManager projectManager)
            : base(imageUpperLeft, imageUpperRight, imageLowerRight, imageLowerLeft)
        {
            // The orientation is read once here, so a later change to the image data's Rotation
            // only shows up if Orientation is set again.
            _imageData = imageData;
            Orientation = _imageData.Rotation;
            _projectManager = projectManager;
        }

        //---------------------------------------------------------------------
        // Public properties
        //---------------------------------------------------------------------
        /// <summary>
        /// Loads an image geo thumbnail, based on log file parameters
        /// </summary>
        public override bool TryLoadImage(out GeoImage geoImage)
        {
            geoImage = null;
            try
            {
                string path = PreviewPath;
                // A Preview held in memory wins over the file on disk; if it is set, the file path
                // is never tried, even when rotating or loading the preview fails.
                if (Preview != null)
                {
                    bool loaded = false;
                    try
                    {

                        // The preview is copied before rotating, so the stored Preview keeps its
                        // unrotated pixels and can be rotated again on the next load.
                        var clone = new Bitmap(Preview);
                        Rotate(ref clone, Orientation);
                        loaded = LoadGeoImage(clone, out geoImage, false);
                        clone.Dispose();
                    }
                    catch (Exception e)
                    {
                        // Failures on the in-memory path are only logged; loaded stays false, so
                        // the caller gets false and a null geoImage.
                        Logger.LogDebug($"TryLoadImage: {e.Message}", Array.Empty<object>());
                    }
                    return loaded;
                }

                // A missing file falls through to the final return false.
                if (File.Exists(path))
                {
                    string extension = Path.GetExtension(path);
                    bool loaded = false;
                    // The extension check is exact and case-sensitive, so a file ending in .JPG or
                    // .png returns false without being opened.
                    if (extension == ".jpeg" || extension == ".jpg")
                    {
                        Bitmap b = new Bitmap(path);
                        Rotate(ref b, Orientation);
                        loaded = LoadGeoImage(b, out geoImage, false);
                        b.Dispose();
                    }

                    return loaded;
                }
            }
            catch (Exception exc)
            {
                // Any exception from reading or rotating the file lands here and is reported as a
                // false result, not rethrown.
                Logger.LogDebug("DynamicGeoThumbnailPresentation: can't create image geo thumbnail", Array.Empty<object>());
                return false;
            }
            return false;
        }

        /// <summary>
        /// Loads an image geo thumbnail, based on log file parameters
        /// </summary>
        public bool TryLoadImageToggle(out GeoImage geoImage)
        {
            geoImage = null;
            try
            {
                // The low-resolution preview is tried first, and the original preview file only if
                // the first does not exist; Preview and PreviewPath are not used to pick the file.
                string path = _imageData.LoggedImage.LowResPreviewPath;
                if(!File.Exists(path))
                    path = _imageData.OriginalPreviewFilePath;
                if (File.Exists(path))
                {
                    string extension = Path.GetExtension(path);
                    bool loaded = false;
                    if (extension == ".jpeg" || extension == ".jpg")
                    {
                        Bitmap b = new Bitmap(path);
                        Rotate(ref b, Orientation);
                        loaded = LoadGeoImage(b, out geoImage, false);
                        b.Dispose();
                    }

                    return loaded;
                }
            }
            catch (Exception exc)
            {
                Logger.LogDebug("DynamicGeoThumbnailPresentation: can't create image geo thumbnail " + PreviewPath, Array.Empty<object>());
                return false;
            }
            return false;
        }

        /// <summary>
        /// Unload the thumbnail 
        /// </summary>
        public override void UnloadImage()
        {
            base.UnloadImage();
        }

        /// <summary>
        /// Rotation is applied in place through RotateFlip: CJ turns the bitmap 90 degrees
        /// clockwise, FJ 180 and FCJ 270. Any other orientation leaves the pixels unchanged.
        /// </summary>
        public void Rotate(ref Bitmap bitmap, CameraOrientation orientation)
        {
            switch (orientation)
            {
                case CameraOrientation.CJ:
                    bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case CameraOrientation.FJ:
                    bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case CameraOrientation.FCJ:
                    bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
                default:
                    bitmap.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                    break;
            }
        }

        //---------------------------------------------------------------------
        // Private properties
        //---------------------------------------------------------------------
        private readonly ImageData _imageData;

        /// <summary>
        /// Thumbnail preview image
        /// </summary>
        private Bitmap _preview = null;
        public Bitmap Preview
        {
            get => _preview;
            set
            {
                // The old bitmap is disposed before it is replaced, so a caller must not keep
                // using a bitmap it got earlier from this getter.
                _preview?.Dispose();
                if (value != null)
                {
                    // The layer stores its own copy, so the caller keeps ownership of value and
                    // may dispose it.
                    _preview = new Bitmap(value);
                }
                else
                {
                    _preview = null;
                }
            }
        }

        public string PreviewPath
        {
            get
            {
                // The path is asked for afresh on every read, with false passed to the image
                // data's GetPreviewPath.
                return _imageData.GetPreviewPath(false);
            }
        }

        public CameraOrientation Orientation { get; set; }

    }
}
