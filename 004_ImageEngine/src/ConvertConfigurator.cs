/*
 * Maps a crop rectangle given in canvas coordinates onto the conversion settings and chooses how
 * the output is sized. The constructor records the canvas and sensor bounds, a canvas-to-raw
 * rotation and two scale ratios, and takes a Clone of the prototype configuration. The
 * SetCanvasCrop and SetConvertOutput interface methods then write into that clone, which callers
 * read through Configuration. SetCanvasCrop passes the rectangle through CanvasToRaw, which clips
 * it to the canvas before it is stored.
 */
using P1.ImageSdk;
using System;
using System.Drawing;
using ImageEngine.Contract;

namespace ImageEngine
{
    internal class ConvertConfigurator : IConvertConfigurator
    {
        private readonly Rectangle _canvas;
        private readonly Rectangle _sensor;
        private readonly RawRotationAngle _canvasToRawAngle;
        private readonly double _canvasToRawWidth;
        private readonly double _canvasToRawHeight;

        public ConvertConfigurator(int canvasWidth,
                                    int canvasHeight,
                                    int sensorWidth,
                                    int sensorHeight,
                                    RawRotationAngle sensorRotationAngle,
                                    ConvertConfig configPrototype)
        {
            
            _canvas = new Rectangle (0, 0, canvasWidth, canvasHeight);
            _sensor = new Rectangle (0, 0, sensorWidth, sensorHeight);
            // Subtracts the enum's integer value from 360 and reduces modulo 360, so a value of 0
            // maps to 0 rather than 360; the result is cast back to RawRotationAngle.
            _canvasToRawAngle = (RawRotationAngle)(( (360 - (int)sensorRotationAngle) % 360));
            // For quarter-turn orientations each sensor side is divided by the opposite canvas
            // side. For example, sensor 6000x4000 with canvas 4000x6000 gives 6000/6000 = 1.0 and
            // 4000/4000 = 1.0 here, where the other branch would give 1.5 and about 0.667.
            if (sensorRotationAngle == RawRotationAngle.CW270 || sensorRotationAngle == RawRotationAngle.CW90)
            {
                _canvasToRawWidth = (double)sensorWidth / (double)canvasHeight;
                _canvasToRawHeight = (double)sensorHeight / (double)canvasWidth;
            }
            else
            {
                _canvasToRawWidth = (double)sensorWidth / (double)canvasWidth;
                _canvasToRawHeight = (double)sensorHeight / (double)canvasHeight;
            }
            Configuration = configPrototype.Clone();
        }

        void IConvertConfigurator.SetCanvasCrop(Rectangle cropRect)
        {
            cropRect = CanvasToRaw(cropRect);
            Configuration.SetCrop(cropRect.X, cropRect.Y, cropRect.Width, cropRect.Height);
        }

        void IConvertConfigurator.SetConvertOutput(ConvertOutput output)
        {
            // A scale that differs from zero takes precedence, and any width or height in output
            // is then ignored.
            if (Math.Abs(output.Scale - 0d) > double.Epsilon)
            {
                Configuration.SetOutputScale(output.Scale);
                return;
            }

            // With a zero scale at least one dimension must be set, otherwise the call throws.
            if (output.Height == 0 && output.Width == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(output), "Output parameters for image conversion must contain either scale factor or output image size");
            }

            // Only the larger requested dimension is passed on: 800 wide by 600 high sets width
            // 800, and equal values also go to width.
            if (output.Height > output.Width)
            {
                Configuration.SetOutputHeight(output.Height);
            }
            else
            {
                Configuration.SetOutputWidth(output.Width);
            }
        }
        
        public ConvertConfig Configuration { get; }

        private Rectangle CanvasToRaw(Rectangle rect)
        {
            return ClipToCanvas(rect);
        }

        private Rectangle MissingImageSdkConversionToRawMethod(Rectangle rect)
        {
            return rect;
        }


        private Rectangle ClipToCanvas(Rectangle rect)
        {
            // Rectangle.Intersect leaves Rectangle.Empty when there is no overlap, and that clips
            // to (0,0,0,0).
            rect.Intersect (_canvas);

            // The rectangle is kept inside the canvas by clamping its center into the canvas
            // shrunk by half the rectangle's size on each side. For example, canvas 100x100 and
            // rect (80,80,40,40) intersect to (80,80,20,20). Its center (90,90) lies within the
            // movable area (10,10,80,80), whose right edge is 90, so the result stays
            // (80,80,20,20).
            var movablePoint = new Point (rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            var movableArea = Rectangle.Inflate(_canvas, -rect.Width / 2, -rect.Height / 2);

            movablePoint = MovePointInsideRect (movablePoint, movableArea);

            // Integer halving drops odd remainders, so for odd sizes the center is rounded down
            // while Width and Height are kept unchanged.
            return new Rectangle(movablePoint.X - rect.Width/2, movablePoint.Y - rect.Height/2, rect.Width, rect.Height);
        }

        /// <summary>
        /// Rotates a rectangle about the canvas by _canvasToRawAngle: the center is remapped, and
        /// width and height swap for quarter turns. For example, on a 100x50 canvas a center of
        /// (10,20) under CW90 becomes (50-20, 10) = (30,10).
        /// </summary>
        private Rectangle RotateInCanvasToRawAngle(Rectangle rect)
        {
            var point = new Point (rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            var size = new Size (rect.Width, rect.Height);

            switch (_canvasToRawAngle) {
                case RawRotationAngle.CW90:
                    point = new Point (_canvas.Height - point.Y, point.X);
                    size = new Size (rect.Height, rect.Width);
                    break;
                case RawRotationAngle.CW180:
                    point = new Point (_canvas.Width - point.X, _canvas.Height - point.Y);
                    break;
                case RawRotationAngle.CW270:
                    point = new Point (point.Y, _canvas.Width - point.X);
                    size = new Size (rect.Height, rect.Width);
                    break;
                case RawRotationAngle.Zero:
                    break;
                default:
                    // Any angle other than the four quarter turns throws.
                    throw new ArgumentOutOfRangeException (nameof (_canvasToRawAngle), _canvasToRawAngle, "Unsupported sensor orientation");
            }

            return new Rectangle (point.X - size.Width / 2, point.Y - size.Height / 2, size.Width, size.Height);
        }

        private static Point MovePointInsideRect (Point point, Rectangle bounds)
        {
            return new Point (
                Clip (bounds.X, point.X, bounds.X + bounds.Width),
                Clip (bounds.Y, point.Y, bounds.Y + bounds.Height));
        }
        /// <summary>
        /// Applies Math.Max and then Math.Min, so when min exceeds max the result is max.
        /// </summary>
        private static int Clip(int min, int val, int max)
        {
            return Math.Min (Math.Max (min, val), max);
        }
    }
}
