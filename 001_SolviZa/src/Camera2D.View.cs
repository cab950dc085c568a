using System;

namespace SolviZa
{
    /// <summary>
    /// Where a 2D camera looks: the centre of the view, the distance the view spans and its
    /// rotation; kept on the native camera.
    /// </summary>
    public partial class Camera2D
    {
        public unsafe Camera2D()
        {
            setNativeObject(InterMAPhics.Native.Create());
        }

        public unsafe GeoPoint Center
        {
            get
            {
                double[] radians = InterMAPhics.Native.Get<double[]>(getNativeObject(), "Center") ?? new double[2];
                GC.KeepAlive(this);
                return new LatLongPoint(new Angle(radians[0]), new Angle(radians[1]));
            }
            set
            {
                InterMAPhics.Native.Set(getNativeObject(), "Center", new double[] { value.Latitude.Radians, value.Longitude.Radians });
                GC.KeepAlive(this);
            }
        }

        public unsafe WorldDistance Range
        {
            get
            {
                double meters = InterMAPhics.Native.Get<double>(getNativeObject(), "Range");
                GC.KeepAlive(this);
                return new WorldDistance(meters);
            }
            set
            {
                InterMAPhics.Native.Set(getNativeObject(), "Range", value.MeterValue);
                GC.KeepAlive(this);
            }
        }

        public unsafe Angle Orientation
        {
            get
            {
                double radians = InterMAPhics.Native.Get<double>(getNativeObject(), "Orientation");
                GC.KeepAlive(this);
                return new Angle(radians);
            }
            set
            {
                InterMAPhics.Native.Set(getNativeObject(), "Orientation", value.Radians);
                GC.KeepAlive(this);
            }
        }
            /// <summary>
        /// Moves the centre of the view by the distances east (x) and north (y).
        /// </summary>
        public void panViewCenter(WorldDistance x, WorldDistance y)
        {
            Center = Center.move(new CartesianPoint(x, y));
        }

        /// <summary>
        /// Moves the centre of the view by pixels of the viewport the camera is set on (x to the
        /// right, y downwards); a camera on no viewport stays.
        /// </summary>
        public unsafe void panViewCenter(ScreenDistance x, ScreenDistance y)
        {
            InterMAPhics.Viewport* view = (InterMAPhics.Viewport*)InterMAPhics.Native.Get<IntPtr>(getNativeObject(), "Viewport");
            GC.KeepAlive(this);
            if (view != null)
                Center = Center.move(screenOffsetToWorld(x.PixelValue, y.PixelValue, view->getHeight()));
        }

        /// <summary>
        /// The east/north offset seen at a pixel offset from the middle of a view of the given
        /// height: the view's height spans the range, and the bearing of the orientation points
        /// up the screen.
        /// </summary>
        internal WorldPoint screenOffsetToWorld(double x, double y, int height)
        {
            double metersPerPixel = height > 0 ? Range.MeterValue / height : 0.0;
            double right = x * metersPerPixel;
            double up = -y * metersPerPixel;
            double rotation = Orientation.Radians;
            return new CartesianPoint(new WorldDistance(right * Math.Cos(rotation) + up * Math.Sin(rotation)),
                new WorldDistance(up * Math.Cos(rotation) - right * Math.Sin(rotation)));
        }
    }
}
