using System;

namespace SolviZa
{
    /// <summary>
    /// Where a 2D camera looks: the centre of the view, the distance the view spans and its
    /// rotation; kept on the native camera.
    /// </summary>
    public partial class Camera2D
    {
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
    }
}
