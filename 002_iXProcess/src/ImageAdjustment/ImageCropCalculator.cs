using iXProcess.IIQViewer;
using P1.ImageSdk;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace iXProcess.ImageAdjustment
{
    /// <summary>
    /// Calculates the amount to crop from the raw image source based on the rendering of the thumbnail in ImageDetailView.
    /// </summary>
    internal class ImageCropCalculator
    {
        #region Private Fields

        /// <summary>
        /// Turns the view size, zoom and relative center into a crop rectangle in raw image pixels
        /// and an output size.
        /// </summary>
        private Rotation _imageRotation;
        private int _imageWidth;
        private int _imageHeight;
        private int _viewWidth;
        private int _viewHeight;
        /// <summary>
        /// Relative to the rotated image size: 0.5 is the middle and 0 to 1 spans the image.
        /// </summary>
        private Point _center = new Point(0.5, 0.5);
        private double _zoom = 1.0;
        #endregion

        #region Constructors

        public ImageCropCalculator(int imageWidth, int imageHeight, int viewWidth, int viewHeight, Rotation rotation = Rotation.Rotate0)
        {
            _imageWidth = imageWidth;
            _imageHeight = imageHeight;
            _viewWidth = viewWidth;
            _viewHeight = viewHeight;
            // Set through the property, so that RotatedImageSize is computed before any other use.
            ImageRotation = rotation;
        }
        #endregion

        /// <summary>
        /// The algorithm is to fit the given view dimension into the source image dimension starting from
        /// the current center-zoom value.
        /// </summary>
        /// <param name="config">ConvertConfig as an in-out parameter.</param>
        /// <param name="viewWidth">Optional width of updated view box.</param>
        /// <param name="viewHeight">Optional height of updated view box.</param>
        public void CalculateCrop(ref ConvertConfig config, int? viewWidth = null, int? viewHeight = null)
        {
            if (viewWidth.HasValue)
            {
                _viewWidth = viewWidth.Value;
            }

            if (viewHeight.HasValue)
            {
                _viewHeight = viewHeight.Value;
            }

            var rotatedImageWidth = RotatedImageSize.Width;
            var rotatedImageHeight = RotatedImageSize.Height;

            // portion of raw image to crop
            var absView = new Size<double>(_viewWidth / _zoom, _viewHeight / _zoom);
            // The crop never exceeds the image. For example, a 1000 px view at zoom 0.5 covers
            // 2000 raw pixels, and on a 1500 px wide image the crop is limited to 1500.
            var absCrop = new Size<int>(Math.Min(rotatedImageWidth, (int)absView.Width), Math.Min(rotatedImageHeight, (int)absView.Height));

            // whole image at the current zoom, and how much of the view it leaves empty
            var absTotal = new Size<double>(rotatedImageWidth * _zoom, rotatedImageHeight * _zoom);
            // Counts the view pixels left empty when the whole zoomed image is narrower or shorter
            // than the view; this is later subtracted from the output size.
            var viewVsImageDelta = new Size<int>(
                Math.Max(0, _viewWidth - (int)absTotal.Width),
                Math.Max(0, _viewHeight - (int)absTotal.Height));

            // center of the cropped region
            var absCenter = new Size<int>(
                (int)(rotatedImageWidth * Center.X),
                (int)(rotatedImageHeight * Center.Y));

            // boundary of the cropped region
            var x0 = absCenter.Width - (absCrop.Width / 2);
            var y0 = absCenter.Height - (absCrop.Height / 2);
            var x1 = absCenter.Width + (absCrop.Width / 2);
            var y1 = absCenter.Height + (absCrop.Height / 2);

            // when the image is smaller than the view, fit it properly

            if (!Clamp(rotatedImageWidth, rotatedImageHeight, ref x0, ref y0, ref x1, ref y1))
            {
                return;
            }

            int x = 0;
            int y = 0;
            int width = 0;
            int height = 0;
            // Maps the rectangle from rotated view coordinates back to unrotated raw coordinates.
            // For a 90 degree rotation, raw x is the rotated y and raw y is measured back from the
            // rotated right edge.
            switch (ImageRotation)
            {
                case Rotation.Rotate0:
                    x = x0;
                    y = y0;
                    width = absCrop.Width;
                    height = absCrop.Height;
                    break;

                case Rotation.Rotate90:
                    x = y0;
                    y = rotatedImageWidth - x1;
                    width = absCrop.Height;
                    height = absCrop.Width;
                    break;

                case Rotation.Rotate180:
                    x = rotatedImageWidth - x1;
                    y = rotatedImageHeight - y1;
                    width = absCrop.Width;
                    height = absCrop.Height;
                    break;

                case Rotation.Rotate270:
                    x = rotatedImageHeight - y1;
                    y = x0;
                    width = absCrop.Height;
                    height = absCrop.Width;
                    break;
            }

            int x3 = x;
            int y3 = y;

            // Keeps the origin inside the raw image, so that the origin plus the crop size never
            // runs past its edge.
            x3 = Math.Max(x3, 0);
            y3 = Math.Max(y3, 0);
            switch (ImageRotation)
            {
                case Rotation.Rotate0:
                case Rotation.Rotate180:
                    {
                        x3 = Math.Min(x3, rotatedImageWidth - absCrop.Width);
                        y3 = Math.Min(y3, rotatedImageHeight - absCrop.Height);
                        break;
                    }

                case Rotation.Rotate90:
                case Rotation.Rotate270:
                    {
                        x3 = Math.Min(x3, rotatedImageHeight - absCrop.Height);
                        y3 = Math.Min(y3, rotatedImageWidth - absCrop.Width);
                        break;
                    }
            }

            int x2 = x3;
            int y2 = y3;

            config.SetCrop(x2, y2, width, height);

            // for UI zoom-fit we ensure that the side to fit is not over-cropped

            var aspectCrop = (double)absCrop.Width / (double)absCrop.Height;
            var aspectView = (double)_viewWidth / (double)_viewHeight;
            // Only the limiting side is set, which leaves the engine to keep the aspect ratio for
            // the other side.
            if (aspectCrop > aspectView)
            {
                config.SetOutputWidth(_viewWidth - viewVsImageDelta.Width);
            }
            else
            {
                config.SetOutputHeight(_viewHeight - viewVsImageDelta.Height);
            }

            // adjust the center position such that the current zoom-fit is a tight fit

            var absCenterCrop = new Size<double>(absCrop.Width * 0.5, absCrop.Height * 0.5);

            // Each Max is overwritten by the Min that follows, because both compare against
            // Center, so only the upper bound actually holds.
            _center.X = Math.Max(absCenterCrop.Width / rotatedImageWidth, Center.X);
            _center.X = Math.Min((rotatedImageWidth - absCenterCrop.Width) / rotatedImageWidth, Center.X);

            _center.Y = Math.Max(absCenterCrop.Height / rotatedImageHeight, Center.Y);
            _center.Y = Math.Min((rotatedImageHeight - absCenterCrop.Height) / rotatedImageHeight, Center.Y);
        }

        #region Mouse Behaviors

        /// <summary>
        /// Drag the current central spot. This is actually a shift in the center value with bounds checking.
        /// </summary>
        /// <param name="viewPixels">View offsets in WPF units.</param>
        public void Move(Point viewPixels)
        {
            // The drag offset is turned into a fraction of the view, then into raw pixels at the
            // current zoom, then into a fraction of the image. The center moves against the drag,
            // so content follows the pointer.
            var offsetRelativeX = viewPixels.X / _viewWidth;
            var offsetRelativeY = viewPixels.Y / _viewHeight;
            var absView = new Size<int>((int)(_viewWidth / _zoom), (int)(_viewHeight / _zoom));
            _center.X -= (offsetRelativeX * absView.Width) / RotatedImageSize.Width;
            _center.Y -= (offsetRelativeY * absView.Height) / RotatedImageSize.Height;
        }

        /// <summary>
        /// Move the anchor click-point to a new point. This is different from Move.
        /// </summary>
        /// <param name="viewPixels">View pixels in WPF.</param>
        public void MoveToPoint(Point viewPixels)
        {
            // The point is stored as the relative center as given; callers must pass relative
            // values, not pixels.
            _center.X = viewPixels.X;
            _center.Y = viewPixels.Y;
        }

        public void ZoomToFit()
        {
            _zoom = ZoomToFitLevel;
            _center.X = 0.5;
            _center.Y = 0.5;
        }

        public bool IsZoomToFit()
        {
            // A tolerance is used because ZoomToFitLevel is recomputed by division.
            return Math.Abs(_zoom - ZoomToFitLevel) < 1e-7;
        }

        /// <summary>
        /// Important! Zoom function zooms around the anchor point, at the absolute position in
        /// unrotated image dimension.
        /// </summary>
        /// <param name="zoom">Zoom level, 1.0 meaning 100%.</param>
        /// <param name="rawCenter">The anchor position.</param>
        public void ZoomTo(double zoom, Point rawCenter)
        {
            // rawCenter is divided by the rotated size, so despite the summary it has to be in
            // rotated coordinates.
            _center = RawImageAbsoluteToRelative(rawCenter);
            Zoom = zoom;
        }

        /// <summary>
        /// Zoom around the center of the current view. This is different from ZoomTo because it does
        /// not have an anchor.
        /// </summary>
        /// <param name="zoom">Zoom level, 1.0 meaning 100%.</param>
        public void ZoomAroundCenter(double zoom)
        {
            Zoom = zoom;
        }

        public void ZoomAroundAbsolutePosition(double zoom, Point rawPosition)
        {
            var absoluteCenter = RawImageRelativeToAbsolute(Center);
            var oldZoom = Zoom;
            Zoom = zoom;
            double newZoom = Zoom;
            // The point under the cursor stays fixed while zooming: its distance to the center is
            // scaled by the old zoom over the new zoom. For example, going from 1 to 2 halves that
            // distance.
            double scale = oldZoom / newZoom;

            Point offsetToCenter = default(Point);
            // For the rotated cases the x or y position is first mirrored against the rotated
            // size, then mirrored back when the new center is formed.
            switch (ImageRotation)
            {
                case Rotation.Rotate0:
                    offsetToCenter.X = ((rawPosition.X - absoluteCenter.X) * scale) + absoluteCenter.X;
                    offsetToCenter.Y = ((rawPosition.Y - absoluteCenter.Y) * scale) + absoluteCenter.Y;
                    break;

                case Rotation.Rotate90:
                    offsetToCenter.X = ((RotatedImageSize.Width - rawPosition.X - absoluteCenter.X) * scale) + absoluteCenter.X;
                    offsetToCenter.Y = ((rawPosition.Y - absoluteCenter.Y) * scale) + absoluteCenter.Y;
                    break;

                case Rotation.Rotate180:
                    offsetToCenter.X = ((RotatedImageSize.Width - rawPosition.X - absoluteCenter.X) * scale) + absoluteCenter.X;
                    offsetToCenter.Y = ((RotatedImageSize.Height - rawPosition.Y - absoluteCenter.Y) * scale) + absoluteCenter.Y;
                    break;

                case Rotation.Rotate270:
                    offsetToCenter.X = ((rawPosition.X - absoluteCenter.X) * scale) + absoluteCenter.X;
                    offsetToCenter.Y = ((RotatedImageSize.Height - rawPosition.Y - absoluteCenter.Y) * scale) + absoluteCenter.Y;
                    break;
            }

            Point newCenter = default(Point);
            switch (ImageRotation)
            {
                case Rotation.Rotate0:
                    newCenter.X = absoluteCenter.X + (rawPosition.X - offsetToCenter.X);
                    newCenter.Y = absoluteCenter.Y + (rawPosition.Y - offsetToCenter.Y);
                    break;

                case Rotation.Rotate90:
                    newCenter.X = absoluteCenter.X - (RotatedImageSize.Width - rawPosition.X - offsetToCenter.X);
                    newCenter.Y = absoluteCenter.Y + (rawPosition.Y - offsetToCenter.Y);
                    break;

                case Rotation.Rotate180:
                    newCenter.X = absoluteCenter.X - (RotatedImageSize.Width - rawPosition.X - offsetToCenter.X);
                    newCenter.Y = absoluteCenter.Y - (RotatedImageSize.Height - rawPosition.Y - offsetToCenter.Y);
                    break;

                case Rotation.Rotate270:
                    newCenter.X = absoluteCenter.X + (rawPosition.X - offsetToCenter.X);
                    newCenter.Y = absoluteCenter.Y - (RotatedImageSize.Height - rawPosition.Y - offsetToCenter.Y);
                    break;
            }

            _center = RawImageAbsoluteToRelative(newCenter);
        }

        #endregion Mouse Behaviors

        public Point RawImageAbsoluteToRelative(Point coordinates)
        {
            return new Point(coordinates.X / RotatedImageSize.Width, coordinates.Y / RotatedImageSize.Height);
        }

        /// <summary>
        /// Converts a relative position into absolute position based on the current raw image size.
        /// </summary>
        /// <param name="relativePosition">How far is the requested position compared to the raw image bounds. Values
        /// that are between [0, 1] are within the image. Values outside [0, 1] are outside the image.</param>
        /// <returns>The requested absolute position.</returns>
        public Point RawImageRelativeToAbsolute(Point relativePosition)
        {
            return new Point(relativePosition.X * RotatedImageSize.Width, relativePosition.Y * RotatedImageSize.Height);
        }

        /// <summary>
        /// Adjust the center-zoom relative point after user has done zoom or shift (page resize) to fit the image
        /// in view available.
        /// </summary>
        /// <remarks>
        /// The rule is to keep the image fit into the current view-size. If the raw image is smaller than the
        /// view-size, then the crop amount is zero and the image on view will be stretched to fit it.
        /// </remarks>
        private void MakeFitView()
        {
            // amount of raw image visible at this zoom
            var absCrop = new Size<int>((int)(_viewWidth / _zoom), (int)(_viewHeight / _zoom));

            // amount of image data missing at the image level
            var missWidth = Math.Max(0, absCrop.Width - RotatedImageSize.Width);
            var missHeight = Math.Max(0, absCrop.Height - RotatedImageSize.Height);

            // The zoom is reset only when both sides run past the image; with one side over, that
            // axis is centred instead.
            if (missWidth > 0 && missHeight > 0)
            {
                _zoom = ZoomToFitLevel;

                absCrop = new Size<int>((int)(_viewWidth / _zoom), (int)(_viewHeight / _zoom));
            }

            // for the missing portion we center the image as zero output

            if (missWidth > 0)
            {
                _center.X = 0.5;
            }
            else
            {
                _center.X = Math.Max(_center.X, absCrop.Width / 2.0 / RotatedImageSize.Width);
                _center.X = Math.Min(_center.X, 1.0 - (absCrop.Width / 2.0 / RotatedImageSize.Width));
            }

            if (missHeight > 0)
            {
                _center.Y = 0.5;
            }
            else
            {
                _center.Y = Math.Max(_center.Y, absCrop.Height / 2.0 / RotatedImageSize.Height);
                _center.Y = Math.Min(_center.Y, 1.0 - (absCrop.Height / 2.0 / RotatedImageSize.Height));
            }
        }

        private void CalculateRotatedImageSize()
        {
            int width = 0;
            int height = 0;

            switch (ImageRotation)
            {
                case Rotation.Rotate0:
                case Rotation.Rotate180:
                    width = _imageWidth;
                    height = _imageHeight;
                    break;

                case Rotation.Rotate90:
                case Rotation.Rotate270:
                    width = _imageHeight;
                    height = _imageWidth;
                    break;
            }

            RotatedImageSize = new Size<int>(width, height);
        }

        /// <summary>
        /// Clamp x0,y0, and x1,y1 inside [0,width), [0,height). Given an interval starting from outside the range,
        /// tries to fit it.
        /// </summary>
        /// <param name="width">Exclusive upper bound of x-axis.</param>
        /// <param name="height">Exclusive upper bound of y-axis.</param>
        /// <param name="x0">Lower bound x.</param>
        /// <param name="y0">Lower bound y.</param>
        /// <param name="x1">Upper bound x.</param>
        /// <param name="y1">Upper bound y.</param>
        private bool Clamp(int width, int height, ref int x0, ref int y0, ref int x1, ref int y1)
        {
            // fit the starting point

            if (x0 >= width)
            {
                var shift = x1 - x0;
                x1 = Math.Min(x1, width);
                x0 = x1 - shift;
            }

            if (y0 >= height)
            {
                var shift = y1 - y0;
                y1 = Math.Min(y1, height);
                y0 = y1 - shift;
            }

            // fit the ending point

            if (y1 <= 0)
            {
                var shift = y1 - y0;
                y0 = 0;
                y1 = shift;
            }

            if (x1 <= 0)
            {
                var shift = x1 - x0;
                x0 = 0;
                x1 = shift;
            }

            // invalid crop region?

            if ((x0 >= width || x1 <= 0 || x0 >= x1) || (y0 >= height || y1 <= 0 || y0 >= y1))
            {
                return false;
            }

            // clamp to range

            x0 = Math.Max(x0, 0);
            y0 = Math.Max(y0, 0);
            x1 = Math.Min(x1, width);
            y1 = Math.Min(y1, height);

            return true;
        }

        /// <summary>
        /// Gets the image rotation value.
        /// </summary>
        public Rotation ImageRotation
        {
            get => _imageRotation;
            set
            {
                // The rotated size must be recalculated whenever the rotation changes, because
                // every coordinate calculation depends on it.
                _imageRotation = value;
                CalculateRotatedImageSize();
            }
        }

        /// <summary>
        /// Gets the rotated image size.
        /// </summary>
        public Size<int> RotatedImageSize { get; private set; }

        /// <summary>
        /// Gets the zoom level.
        /// </summary>
        public double Zoom
        {
            get
            {
                return _zoom;
            }
            private set
            {
                _zoom = value;
                // Never below fit-to-view and never above 4.0, that is 400 percent. The lower
                // bound depends on the current view size.
                _zoom = Math.Max(_zoom, ZoomToFitLevel);
                _zoom = Math.Min(_zoom, 4.0);
            }
        }

        /// <summary>
        /// Gets the zoom value such that the whole image fits in the region.
        /// </summary>
        public double ZoomToFitLevel
        {
            get
            {
                // The smaller of the two ratios makes the whole image fit. For example, a 1000x800
                // view on a 4000x2000 image gives min(0.25, 0.4) = 0.25.
                return Math.Min((double)_viewWidth / RotatedImageSize.Width, (double)_viewHeight / RotatedImageSize.Height);
            }
        }

        /// <summary>
        /// Gets the center value.
        /// </summary>
        /// <remarks>
        /// This is a relative point based on the rotated raw image dimensions.
        /// </remarks>
        public Point Center
        {
            get
            {
                return _center;
            }
        }
    }
}
