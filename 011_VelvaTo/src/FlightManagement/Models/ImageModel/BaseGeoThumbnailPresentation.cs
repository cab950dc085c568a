/*
 * Base for map thumbnails that place an image on four geographic corners. A subclass implements
 * TryLoadImage and calls one of the LoadGeoImage overloads. That overload builds a GeoImage from
 * the stored corners, attaches a bitmap turned to match the camera orientation, and marks it
 * visible. The bitmap field holds the image from the latest load, and UnloadImage, also run by
 * Dispose, disposes that one.
 */
namespace VelvaTo.FlightManagement.Models.ImageModel;

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media.Imaging;
using SolviZa;
using DalveRix.Logging;

/// <summary>
/// base geo thumbnail presentation
/// </summary>
public abstract class BaseGeoThumbnailPresentation : BasicPresentation
{
    private Bitmap _bitmap;
    /// <summary>
    /// Both LoadGeoImage overloads check this flag. The only constructor sets it after storing the
    /// four corners.
    /// </summary>
    private bool _initCorners = false;

    public ulong ImageID { get; set; }

    /// <summary>
    /// Is the Image in the Region of interest
    /// </summary>
    public bool IsInROI { get; set; }

    public VelvaTo.CameraSystem.CameraConfiguration CameraConfiguration { get; set; }

    /// <summary>
    /// The corners are passed to each new GeoImage in the order upper left, upper right, lower
    /// right, lower left.
    /// </summary>
    protected GeoPoint _imageUpperLeft;

    protected GeoPoint _imageUpperRight;

    protected GeoPoint _imageLowerRight;

    protected GeoPoint _imageLowerLeft;

    public BaseGeoThumbnailPresentation(GeoPoint imageUpperLeft, GeoPoint imageUpperRight, GeoPoint imageLowerRight, GeoPoint imageLowerLeft)
    {
        this._imageUpperLeft = imageUpperLeft;
        this._imageUpperRight = imageUpperRight;
        this._imageLowerRight = imageLowerRight;
        this._imageLowerLeft = imageLowerLeft;

        this._initCorners = true;
    }

    public abstract bool TryLoadImage(out GeoImage geoImage);

    public virtual void UnloadImage()
    {

        // A dispose error is logged at debug level rather than thrown. The null check makes a
        // repeated call do nothing.
        try
        {
            if (this._bitmap != null)
            {
                this._bitmap.Dispose();
                this._bitmap = null;
            }
        }
        catch(Exception e)
        {
            Logger.LogDebug("BaseGeoThumbnailPresentation: failed dispose bitmap " + e.Message);
        }
    }

    protected bool LoadGeoImage(BitmapSource bitmapSource, out GeoImage geoImage)
    {
        geoImage = null;
        if (this._initCorners == false)
        {
            return false;
        }

        try
        {
            GeoImage newGeoImage = new GeoImage(this._imageUpperLeft, this._imageUpperRight, this._imageLowerRight, this._imageLowerLeft);

            // CopyPixels writes Height × Stride bytes straight into the locked buffer. For
            // example, a 100×50 image at 3 bytes per pixel has a stride of 300, so 15000 bytes are
            // copied. Int32Rect.Empty selects the whole source.
            this._bitmap = new Bitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, PixelFormat.Format24bppRgb);
            var data = this._bitmap.LockBits(new Rectangle(System.Drawing.Point.Empty, this._bitmap.Size), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            bitmapSource.CopyPixels(Int32Rect.Empty, data.Scan0, (data.Height * data.Stride), data.Stride);
            this._bitmap.UnlockBits(data);

            this.RotateIfNeeded();

            bitmapSource.Freeze();
            newGeoImage.BitmapFromMemory = this._bitmap;
            newGeoImage.Visibility = true;
            geoImage = newGeoImage;
            return true;
        }
        catch (Exception)
        {
            // Any exception, including one thrown during rotation, is logged and reported as
            // false, with geoImage left null.
            Logger.LogDebug("BaseGeoThumbnailPresentation: failed loading image");
        }

        return false;
    }

    protected bool LoadGeoImage(Bitmap bitmap, out GeoImage geoImage, bool automaticRotation = true)
    {
        geoImage = null;

        if (this._initCorners == false) 
        { 
            return false; 
        }
        try
        {
            GeoImage newGeoImage = new GeoImage(this._imageUpperLeft, this._imageUpperRight, this._imageLowerRight, this._imageLowerLeft);

            // The caller's bitmap is used as given, not copied. Rotation therefore changes it in
            // place, and UnloadImage later disposes it.
            this._bitmap = bitmap;

            if(automaticRotation)
            { 
                this.RotateIfNeeded();
            }

            newGeoImage.BitmapFromMemory = this._bitmap;
            newGeoImage.Visibility = true;
            geoImage = newGeoImage;
            return true;
        }
        catch (Exception)
        {
            Logger.LogDebug("BaseGeoThumbnailPresentation: failed loading image");
        }

        return false;
    }

    /// <summary>
    /// Rotate clockwise if needed based on camera orientation
    /// </summary>
    private void RotateIfNeeded()
    {
        // Rotate0 and any orientation not listed leave the bitmap unchanged. The three listed
        // cases turn it clockwise by 90, 180 or 270 degrees; the 90 and 270 turns swap width and
        // height.
        if (this.CameraConfiguration.Orientation != CameraSystem.CameraOrientation.Rotate0)
        {
            switch (this.CameraConfiguration.Orientation)
            {
                default:
                    return;
                case CameraSystem.CameraOrientation.Rotate90:
                    this._bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case CameraSystem.CameraOrientation.Rotate180:
                    this._bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case CameraSystem.CameraOrientation.Rotate270:
                    this._bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
            }
        }
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        // The bitmap is released before the base class disposes its own resources.
        this.UnloadImage();
        base.Dispose(disposing);
    }
}
