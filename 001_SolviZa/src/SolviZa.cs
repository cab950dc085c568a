using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


#nullable disable
namespace SolviZa
{
    /// <summary>
    /// A point with latitude, longitude and altitude. Equality compares all three values exactly,
    /// with no tolerance.
    /// </summary>
    public class GeoPoint3D
    {
        internal Angle _latitude;
        internal Angle _longitude;
        internal WorldDistance _altitude;
        public GeoPoint3D(GeoPoint position, WorldDistance altitude)
        {
            this._latitude = position.Latitude;
            this._longitude = position.Longitude;
            this._altitude = altitude;
        }
        public GeoPoint3D(Angle latitude, Angle longitude, WorldDistance altitude)
        {
            this._latitude = latitude;
            this._longitude = longitude;
            this._altitude = altitude;
        }
        public GeoPoint3D()
        {
            this._latitude = new Angle(0.0);
            this._longitude = new Angle(0.0);
            this._altitude = new WorldDistance();
        }
        public Angle Latitude
        {
            get
            {
                return this._latitude;
            }
            set
            {
                this._latitude = value;
            }
        }
        public Angle Longitude
        {
            get
            {
                return this._longitude;
            }
            set
            {
                this._longitude = value;
            }
        }
        public WorldDistance Altitude
        {
            get
            {
                return this._altitude;
            }
            set
            {
                this._altitude = value;
            }
        }
        public GeoPoint GeoPoint2D
        {
            get
            {
                return new LatLongPoint(this._latitude, this._longitude);

            }
        }
        /// <summary>
        /// Returns the horizontal range and bearing to the destination, together with the height
        /// difference. The height difference is destination altitude minus this altitude, so it is
        /// positive when the destination is higher.
        /// </summary>
        public WorldPoint3D getRangeAndBearing(GeoPoint3D destination)
        {
            LatLongPoint latLongPoint = new LatLongPoint(this._latitude, this._longitude);
            WorldPoint rangeAndBearing = latLongPoint.getRangeAndBearing(new LatLongPoint(destination._latitude, destination._longitude));
            WorldDistance worldDistance = new WorldDistance(destination._altitude._meterValue - this._altitude._meterValue);
            var result = new WorldPoint3D(rangeAndBearing, worldDistance);
            // Keeps this wrapper reachable until the calculation finishes. Every later
            // GC.KeepAlive(this) in this file serves the same purpose.
            GC.KeepAlive(this);
            return result;
        }
        /// <summary>
        /// Moves the horizontal position by the offset. Offset Y is also added to the altitude:
        /// moving from 100 m with Y = 20 m gives 120 m.
        /// </summary>
        public GeoPoint3D move(WorldPoint3D offset)
        {
            double meterValue = this._altitude._meterValue;
            double num = offset.Y._meterValue;
            LatLongPoint latLongPoint = new LatLongPoint(this._latitude, this._longitude);
            CartesianPoint point = new CartesianPoint(offset);
            GeoPoint3D result = new GeoPoint3D(latLongPoint.move(point), new WorldDistance(num + meterValue));
            GC.KeepAlive(this);
            return result;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator ==(GeoPoint3D first, GeoPoint3D second)
        {
            if (first is null)
            {
                return second is null;
            }
            if (second is null)
            {
                return false;
            }
            return first._latitude == second._latitude
                && first._longitude == second._longitude
                && first._altitude == second._altitude;
        }
        /// <summary>
        /// Compares latitude and longitude only and ignores altitude. A 3D point therefore equals a
        /// 2D point at the same spot at any height.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator ==(GeoPoint3D first, GeoPoint second)
        {
            Angle latitude = second.Latitude;
            if (first._latitude == latitude)
            {
                Angle longitude = second.Longitude;
                if (first._longitude == longitude)
                {
                    return true;
                }
            }
            return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator !=(GeoPoint3D first, GeoPoint3D second)
        {
            return !(first == second);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator !=(GeoPoint3D first, GeoPoint second)
        {
            return !(first == second);
        }
    }
    /// <summary>
    /// A 2D presentation that holds world groups and primitives.
    /// </summary>
    public class GeoPresentation : Presentation2D
    {
        public unsafe void add(WorldGroup container)
        {
            // The child is first registered with the managed container and then attached to the
            // native presentation, so both sides hold the same children.
            this.addDisplayObject(container);
            Module1.dkq(this.getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }
        public unsafe void add(WorldPrimitive primitive)
        {
            this.addDisplayObject(primitive);
            Module1.dkq(this.getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }
        public unsafe new InterMAPhics.GeoPresentation* getNativeObject()
        {
            return (InterMAPhics.GeoPresentation*)base.getNativeObject();
        }
    }
    /// <summary>
    /// A latitude/longitude point that can be read from and written as text in the form
    /// DDMMSSH/DDDMMSSH, for example "451230N/0753015W".
    /// </summary>
    public class LatLongPoint : GeoPoint
    {
        internal string _latLongString;
        internal unsafe LatLongPoint(InterMAPhics.LatLongPoint* point)
        {
            this._latitude = new Angle(Module1.duu((InterMAPhics.GeoPoint*)point));
            this._longitude = new Angle(Module1.duv((InterMAPhics.GeoPoint*)point));
            GC.KeepAlive(this);
        }
        public LatLongPoint(GeoPoint3D source)
        {
            this._latitude = source.Latitude;
            this._longitude = source.Longitude;
            GC.KeepAlive(this);
        }
        public LatLongPoint(GeoPoint source)
        {
            this._latitude = source.Latitude;
            this._longitude = source.Longitude;
            GC.KeepAlive(this);
        }
        public LatLongPoint(Angle latitude, Angle longitude)
        {
            this._latitude = latitude;
            this._longitude = longitude;
        }
        public LatLongPoint()
        {
            this._latitude = new Angle(0.0);
            this._longitude = new Angle(0.0);
        }
        /// <summary>
        /// Setting a latitude past a pole folds it back onto the globe and moves the longitude to
        /// the opposite side. For example, 100° becomes 180° − 100° = 80°, and the longitude gains
        /// 180°. The same rule applies past the south pole: −100° becomes −80°.
        /// </summary>
        public new Angle Latitude
        {
            set
            {
                this._latitude = value;
                normalize(value);
                if (this._latitude.Radians < -1.5707963267948966)
                {
                    Angle latitude = this._latitude;
                    Angle longitude = new Angle(-3.141592653589793);
                    this._latitude = longitude - latitude;
                    Angle value2 = new Angle(3.141592653589793);
                    longitude = this._longitude + value2;
                    this._longitude = longitude;
                    normalize(longitude);
                }
                else if (this._latitude.Radians > 1.5707963267948966)
                {
                    Angle latitude = this._latitude;
                    Angle longitude = new Angle(3.141592653589793);
                    this._latitude = longitude - latitude;
                    Angle value2 = new Angle(3.141592653589793);
                    longitude = this._longitude + value2;
                    this._longitude = longitude;
                    normalize(longitude);
                }
                GC.KeepAlive(this);
            }
            get
            {
                return this._latitude;
            }
        }
        public new Angle Longitude
        {
            get
            {
                return this._longitude;
            }
            set
            {
                this._longitude = value;
                normalize(value);
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Parses text such as "451230N/0753015W". Spaces are removed first. A missing '/', a
        /// missing hemisphere letter, or an empty part leaves the point unchanged. Latitude and
        /// longitude are stored together only after both parts have been read.
        /// </summary>
        public string StringValue
        {
            set
            {
                value = value.Replace(" ", "");
                int num = value.IndexOf("/");
                if (num != -1)
                {
                    string text = value.Substring(0, num);
                    if (!string.IsNullOrEmpty(text))
                    {
                        bool isNorth;
                        if (text.EndsWith("N") || text.EndsWith("n"))
                        {
                            isNorth = true;
                        }
                        else if (text.EndsWith("S") || text.EndsWith("s"))
                        {
                            isNorth = false;
                        }
                        else
                        {
                            GC.KeepAlive(this);
                            return;
                        }
                        // The index of '/' is the length of the latitude text, so this drops only
                        // the hemisphere letter.
                        text = text.Substring(0, num - 1);
                        if (!string.IsNullOrEmpty(text))
                        {
                            if (text.Length == 1)
                            {
                                text = text.PadLeft(6, '0');
                            }
                            // Short latitude text is padded on the right with zeros, so "45" reads
                            // as 450000, which is 45°00'00".
                            text = text.PadRight(6, '0');
                            double num2 = LatLongPoint.convertStrFormatToRadians(text);
                            // The latitude is clamped to ±90° in radians before the hemisphere
                            // sign is applied.
                            if (num2 > 1.5707963267948966)
                            {
                                num2 = 1.5707963267948966;
                            }
                            else if (num2 < -1.5707963267948966)
                            {
                                num2 = -1.5707963267948966;
                            }
                            if (!isNorth)
                            {
                                num2 *= -1.0;
                            }
                            text = value.Substring(num + 1);
                            bool isWest;
                            if (text.EndsWith("W") || text.EndsWith("w"))
                            {
                                isWest = true;
                            }
                            else if (text.EndsWith("E") || text.EndsWith("e"))
                            {
                                isWest = false;
                            }
                            else
                            {
                                GC.KeepAlive(this);
                                return;
                            }
                            text = text.Substring(0, text.Length - 1);
                            if (!string.IsNullOrEmpty(text))
                            {
                                // Longitude degrees take three digits. "75" becomes "075" and then
                                // "0750000", which is read as 75°00'00".
                                if (text.Length < 3)
                                {
                                    text = text.PadLeft(3, '0');
                                    text = text.PadRight(7, '0');
                                }
                                else
                                {
                                    text = text.PadRight(6, '0');
                                }
                                double num3 = LatLongPoint.convertStrFormatToRadians(text);
                                // The longitude is clamped to ±180° before the sign is applied.
                                // West is negative.
                                if (num3 > 3.141592653589793)
                                {
                                    num3 = 3.141592653589793;
                                }
                                else if (num3 < -3.141592653589793)
                                {
                                    num3 = -3.141592653589793;
                                }
                                if (isWest)
                                {
                                    num3 *= -1.0;
                                }
                                this._longitude = new Angle(num3);
                                this._latitude = new Angle(num2);
                                normalize(this._longitude);
                                normalize(this._latitude);
                            }
                        }
                    }
                }
                GC.KeepAlive(this);
            }
            // Formats the point as DDMMSSH/DDDMMSSH. Seconds are rounded to the nearest whole
            // second, and any overflow carries upward. For example, 45.99999° gives 59.96"
            // seconds, which rounds to 60. That becomes 46°00'00"N.
            get
            {
                double degrees = this._latitude.Degrees;
                double longitudeDegrees = this._longitude.Degrees;
                string latitudeHemisphere;
                string longitudeHemisphere;
                if (degrees < 0.0)
                {
                    latitudeHemisphere = "S";
                    degrees = -degrees;
                }
                else
                {
                    latitudeHemisphere = "N";
                }
                if (longitudeDegrees < 0.0)
                {
                    longitudeHemisphere = "W";
                    longitudeDegrees = -longitudeDegrees;
                }
                else
                {
                    longitudeHemisphere = "E";
                }
                int num = (int)System.Math.Floor(degrees);
                // Fractional degrees are converted to minutes, and the remaining fraction is
                // converted to seconds. The intermediate values are held at float precision.
                degrees = (float)((degrees - num) * 60.0);
                int num2 = (int)System.Math.Floor(degrees);
                degrees = (float)((degrees - num2) * 60.0);
                // Adds half a second so that the integer cast rounds to the nearest value instead
                // of truncating.
                if (degrees < 0.0)
                {
                    degrees -= 0.5;
                }
                else
                {
                    degrees += 0.5;
                }
                int num3 = (int)degrees;
                // A rounded value of 60 seconds becomes 0 and adds one minute. A value of 60
                // minutes then adds one degree in the same way.
                if (num3 > 59)
                {
                    num3 = 0;
                    num2++;
                }
                if (num2 > 59)
                {
                    num2 = 0;
                    num++;
                }
                // The carry can push the degrees one past the limit, so they are capped at 90 here
                // and at 180 for longitude.
                num = ((num > 90) ? 90 : num);
                int num4 = (int)System.Math.Floor(longitudeDegrees);
                longitudeDegrees = (float)((longitudeDegrees - num4) * 60.0);
                int num5 = (int)System.Math.Floor(longitudeDegrees);
                longitudeDegrees = (float)((longitudeDegrees - num5) * 60.0);
                if (longitudeDegrees < 0.0)
                {
                    longitudeDegrees -= 0.5;
                }
                else
                {
                    longitudeDegrees += 0.5;
                }
                int num6 = (int)longitudeDegrees;
                if (num6 > 59)
                {
                    num6 = 0;
                    num5++;
                }
                if (num5 > 59)
                {
                    num5 = 0;
                    num4++;
                }
                num4 = ((num4 > 180) ? 180 : num4);
                string text2 = String.Format("{0:G}", num2);
                text2 = text2.PadLeft(2, '0');
                string text3 = String.Format("{0:G}", num3);
                text3 = text3.PadLeft(2, '0');
                string text4 = String.Format("{0:G}", num);
                text4 = text4.PadLeft(2, '0');
                string text5 = String.Format("{0:G}", num5);
                text5 = text5.PadLeft(2, '0');
                string text6 = String.Format("{0:G}", num6);
                text6 = text6.PadLeft(2, '0');
                string text7 = String.Format("{0:G}", num4);
                // Longitude degrees are padded to three digits and latitude degrees to two, which
                // matches the width the parser expects.
                text7 = text7.PadLeft(3, '0');
                this._latLongString = string.Format("{0,2:G}{1:2}{2:2}{3:1}/{4:3}{5:2}{6:2}{7:1}", new object[]
                {
            text4,
            text2,
            text3,
            latitudeHemisphere,
            text7,
            text5,
            text6,
            longitudeHemisphere
                });
                GC.KeepAlive(this);
                return this._latLongString;
            }
        }
        public override string ToString()
        {
            return this.StringValue;
        }
        /// <summary>
        /// Brings an angle into the range −π to π. The % operator keeps the sign of its input, so
        /// either end can need wrapping. For example, 4 rad becomes 4 − 2π ≈ −2.283 rad. Values
        /// that lie within rounding error of ±π are clamped to ±π instead of being wrapped.
        /// </summary>
        internal static void normalize(Angle angleValue)
        {
            double num = angleValue.Radians % 6.283185307179586;
            if (num < -3.141592653589794)
            {
                num += 6.283185307179586;
            }
            else if (num > 3.141592653589794)
            {
                num -= 6.283185307179586;
            }
            else if (num < -3.141592653589793)
            {
                num = -3.141592653589793;
            }
            else if (num > 3.141592653589793)
            {
                num = 3.141592653589793;
            }
            angleValue.Radians = num;
        }
        /// <summary>
        /// Converts an integer in DDDMMSS form to radians. For example, "451230" gives 45 + 12/60 +
        /// 30/3600 = 45.2083°, which is about 0.7890 rad. A null string gives 0. Non-digit text
        /// makes int.Parse throw.
        /// </summary>
        internal static double convertStrFormatToRadians(string @string)
        {
            double result = 0.0;
            if (@string != null)
            {
                int num = int.Parse(@string);
                // The last two digits are the seconds, the next two are the minutes, and the
                // remaining digits are the degrees.
                int num2 = num - num / 100 * 100;
                num = (num - num2) / 100;
                int num3 = num - num / 100 * 100;
                result = ((num - num3) / 100 + num3 / 60.0 + num2 / 3600.0) * 3.141592653589793 / 180.0;
            }
            return result;
        }
    }
    /// <summary>
    /// A 3D presentation that exposes terrain-relative placement and the billboard mode of screen
    /// objects.
    /// </summary>
    public class GeoPresentation3D : Presentation3D
    {
        public unsafe new bool TerrainRelative
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = Module1.dkx(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Module1.dkw(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        public unsafe new InterMAPhics.ScreenObjectBillboardMode ScreenBillboardMode
        {
            get
            {
                InterMAPhics.ScreenObjectBillboardMode result = Module1.dkz(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.dky(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        public unsafe new InterMAPhics.GeoPresentation3D* getNativeObject()
        {
            return (InterMAPhics.GeoPresentation3D*)base.getNativeObject();
        }
    }
    /// <summary>
    /// Raster colour remapping. There are 216 slots, indexed 0 to 215. Each slot holds a cube
    /// colour and the transform colour that replaces it.
    /// </summary>
    public class RasterColorList : DisplayObject
    {
        internal uint[] rgbCubeColor;
        internal uint[] rgbTransformColor;
        /// <summary>
        /// The unsigned cast makes negative indices fail the range test as well, so any index
        /// outside 0 to 215 is silently ignored.
        /// </summary>
        public void setRasterColor(int rgbCubeEntry, Color transformColor)
        {
            checked
            {
                uint num = transformColor.RGBA;
                if ((uint)rgbCubeEntry <= 215u)
                {
                    this.rgbTransformColor[rgbCubeEntry] = num;
                }
            }
        }
        /// <summary>
        /// For an index outside 0 to 215, returns transparent black (all components 0).
        /// </summary>
        public Color getRasterCubeColor(int rgbCubeEntry)
        {
            Color color = new Color(0, 0, 0, 0);
            if ((uint)rgbCubeEntry <= 215u)
            {
                color.RGBA = this.rgbCubeColor[rgbCubeEntry];
            }
            GC.KeepAlive(this);
            return color;
        }
        public Color getRasterTransformColor(int rgbCubeEntry)
        {
            Color color = new Color(0, 0, 0, 0);
            if ((uint)rgbCubeEntry <= 215u)
            {
                color.RGBA = this.rgbTransformColor[rgbCubeEntry];
            }
            GC.KeepAlive(this);
            return color;
        }
        /// <summary>
        /// Returns the internal array itself, not a copy, so any change to it alters this list.
        /// </summary>
        public uint[] getRasterTransformColors()
        {
            return this.rgbTransformColor;
        }
    }
    public partial class Map : DisplayObject
    {
        internal MapSource currentMapSource;
        internal MapSet parentMapSet;
        internal RasterColorList colorListInternal;
        public MapSource Source
        {
            get
            {
                return this.currentMapSource;
            }
        }

        public unsafe void clear()
        {
            Module1.eax(this.getNativeObject());
            GC.KeepAlive(this);
        }
        /// <summary>
        /// The value is converted between uint and int without a range check, so large values keep
        /// their bit pattern.
        /// </summary>
        public unsafe uint Intensity
        {
            get
            {
                int result = Module1.ebc(this.getNativeObject());
                GC.KeepAlive(this);
                return (uint)result;
            }
            set
            {
                Module1.eay(this.getNativeObject(), (int)value);
                GC.KeepAlive(this);
            }
        }

        public unsafe byte Alpha
        {
            get
            {
                byte result = Module1.ebd(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.eaz(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe void restoreColor()
        {
            Module1.ebb(this.getNativeObject());
            GC.KeepAlive(this);
        }

        public RasterColorList RasterColors
        {
            get
            {
                return this.colorListInternal;
            }
        }

        public unsafe float Saturation
        {
            get
            {
                float result = Module1.ebi(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.ebh(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe float Brightness
        {
            get
            {
                float result = Module1.ebk(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.ebj(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe float Contrast
        {
            get
            {
                float result = Module1.ebm(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.ebl(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe bool RasterCompression
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = Module1.ebo(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Module1.ebn(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe bool Pickability
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = Module1.ebq(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Module1.ebp(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe int Priority
        {
            get
            {
                int result = Module1.ebs(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.ebr(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public new unsafe InterMAPhics.Map* getNativeObject()
        {
            return (InterMAPhics.Map*)base.getNativeObject();
        }
        /// <summary>
        /// Detaches the map source before the base class releases the native object.
        /// </summary>
        protected override void cleanUp()
        {
            this.Source = null;
            base.cleanUp();
        }
    }
    /// <summary>
    /// Terrain built from a map source.
    /// </summary>
    public class Terrain : DisplayObject
    {
        internal MapSource currentMapSource;
        /// <summary>
        /// The managed reference is kept together with the native setting. A null source passes a
        /// null native pointer.
        /// </summary>
        public unsafe MapSource Source
        {
            set
            {
                this.currentMapSource = value;
                Module1.efj(this.getNativeObject(), (value != null) ? value.getNativeObject() : null);
                GC.KeepAlive(this);
            }
            get
            {
                return this.currentMapSource;
            }
        }
        public new unsafe InterMAPhics.Terrain* getNativeObject()
        {
            return (InterMAPhics.Terrain*)base.getNativeObject();
        }
        internal unsafe void setNativeTerrainObject(InterMAPhics.Object* obj)
        {
            base.setNativeObject(obj);
        }
    }
    /// <summary>
    /// A group of maps, terrains and nested groups. Each child is registered on the managed side
    /// before it is attached natively.
    /// </summary>
    public class MapGroup : Container
    {
        public unsafe void add(MapGroup group)
        {
            this.addDisplayObject(group);
            Module1.dlb(this.getNativeObject(), group.getNativeObject());
            GC.KeepAlive(this);
        }
        public unsafe void add(Terrain terrain)
        {
            this.addDisplayObject(terrain);
            Module1.dlb(this.getNativeObject(), terrain.getNativeObject());
            GC.KeepAlive(this);
        }
        public unsafe void add(Map map)
        {
            this.addDisplayObject(map);
            Module1.dlb(this.getNativeObject(), map.getNativeObject());
            GC.KeepAlive(this);
        }
        public new unsafe InterMAPhics.MapGroup* getNativeObject()
        {
            return (InterMAPhics.MapGroup*)base.getNativeObject();
        }
    }
    public class MapPresentation : Container
    {
        internal MapSource currentMapSource;
        public MapSource Source
        {
            get
            {
                return this.currentMapSource;
            }
        }
        /// <summary>
        /// A null group or map is ignored, and nothing is added on either side.
        /// </summary>
        public unsafe new void add(MapGroup group)
        {
            if (group != null)
            {
                this.addDisplayObject(group);
                Module1.dli(this.getNativeObject(), group.getNativeObject());
            }
            GC.KeepAlive(this);
        }
        public unsafe new void add(Map map)
        {
            if (map != null)
            {
                this.addDisplayObject(map);
                Module1.dli(this.getNativeObject(), map.getNativeObject());
            }
            GC.KeepAlive(this);
        }
        public new unsafe InterMAPhics.MapPresentation* getNativeObject()
        {
            return (InterMAPhics.MapPresentation*)base.getNativeObject();
        }
    }
    /// <summary>
    /// A layer that holds presentations, terrain, maps, tiles and nested layers. Every add overload
    /// ignores null.
    /// </summary>
    public class MapLayer : Container
    {
        public enum CacheMode
        {
            None,
            TileCache,
            LayerCache
        }
        internal MapSource currentMapSource;
        public unsafe new void add(MapLayer layer)
        {
            if (layer != null)
            {
                this.addDisplayObject(layer);
                Module1.dld(this.getNativeObject(), layer.getNativeObject());
            }
            GC.KeepAlive(this);
        }
        public unsafe void add(MapPresentation presentation)
        {
            if (presentation != null)
            {
                this.addDisplayObject(presentation);
                Module1.dld(this.getNativeObject(), presentation.getNativeObject());
            }
            GC.KeepAlive(this);
        }
        [Obsolete("Please use add(MapPresentation^ presentation)")]
        public unsafe void add(MapGroup group)
        {
            if (group != null)
            {
                this.addDisplayObject(group);
                Module1.dld(this.getNativeObject(), group.getNativeObject());
            }
            GC.KeepAlive(this);
        }

        public unsafe void add(OGC3DTile tile)
        {
            if (tile != null)
            {
                this.addDisplayObject(tile);
                Module1.dld(this.getNativeObject(), tile.getNativeObject());
            }
            GC.KeepAlive(this);
        }

        public unsafe void add(Terrain terrain)
        {
            if (terrain != null)
            {
                this.addDisplayObject(terrain);
                Module1.dld(this.getNativeObject(), terrain.getNativeObject());
            }
            GC.KeepAlive(this);
        }
        public unsafe void add(Map map)
        {
            if (map != null)
            {
                this.addDisplayObject(map);
                Module1.dld(this.getNativeObject(), map.getNativeObject());
            }
            GC.KeepAlive(this);
        }
        public unsafe void update()
        {
            Module1.dle(this.getNativeObject());
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Calls to lockData and unlockData are expected to be used in pairs around data changes.
        /// </summary>
        public unsafe void lockData()
        {
            Module1.dlf(this.getNativeObject());
            GC.KeepAlive(this);
        }
        public unsafe void unlockData()
        {
            Module1.dlg(this.getNativeObject());
            GC.KeepAlive(this);
        }
        public new unsafe InterMAPhics.MapLayer* getNativeObject()
        {
            return (InterMAPhics.MapLayer*)base.getNativeObject();
        }
    }

    /// <summary>
    /// A typed attribute value of a map data record.
    /// </summary>
    public class Field : BaseObject
    {
        public enum DataType
        {
            Empty,
            Numeric,
            String
        }

        public enum FormatType
        {
            FormatNull,
            FormatInt32,
            FormatFloat64,
            FormatUTF8
        }

        public unsafe DataType Type
        {
            get
            {
                // Any native type other than string or numeric is reported as Empty.
                switch (Module1.eab(this.getNativeObject()))
                {
                    case InterMAPhics.Field.Type.stringType:
                        return DataType.String;
                    case InterMAPhics.Field.Type.numericType:
                        return DataType.Numeric;
                    default:
                        return DataType.Empty;
                }
            }
        }
        public unsafe FormatType Format
        {
            get
            {
                // Any native format not listed here is reported as FormatNull.
                switch (Module1.eac(this.getNativeObject()))
                {
                    case InterMAPhics.Field.Format.FormatInt32:
                        return FormatType.FormatInt32;
                    case InterMAPhics.Field.Format.FormatFloat64:
                        return FormatType.FormatFloat64;
                    case InterMAPhics.Field.Format.FormatUTF8:
                        return FormatType.FormatUTF8;
                    default:
                        return FormatType.FormatNull;
                }
            }
        }
        /// <summary>
        /// Copies the native string into a new managed string. A null native pointer gives null
        /// rather than an empty string. The same holds for Description, AsString and
        /// getFeatureName.
        /// </summary>
        public unsafe string Name
        {
            get
            {
                sbyte* ptr = Module1.ead(this.getNativeObject());
                GC.KeepAlive(this);
                if (ptr != null)
                {
                    return new string(ptr);
                }
                return null;
            }
        }
        public unsafe string Description
        {
            get
            {
                sbyte* ptr = Module1.eae(this.getNativeObject());
                GC.KeepAlive(this);
                if (ptr != null)
                {
                    return new string(ptr);
                }
                return null;
            }
        }
        public unsafe string AsString()
        {
            sbyte* ptr = Module1.eaf(this.getNativeObject());
            GC.KeepAlive(this);
            if (ptr != null)
            {
                return new string(ptr);
            }
            return null;
        }
        public unsafe int AsInt()
        {
            int result = Module1.eah(this.getNativeObject());
            GC.KeepAlive(this);
            return result;
        }
        public unsafe double AsDouble()
        {
            double result = Module1.eag(this.getNativeObject());
            GC.KeepAlive(this);
            return result;
        }
        internal unsafe InterMAPhics.Field* getNativeObject()
        {
            return (InterMAPhics.Field*)base.getNativeObject();
        }
    }

    public partial class MapDataRecord : BaseObject
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool setID(int recordID)
        {
            bool result = Module1.eby(this.getNativeObject(), recordID);
            GC.KeepAlive(this);
            return result;
        }
        /// <summary>
        /// The name is copied into a temporary ANSI buffer that is freed as soon as the call
        /// returns. The buffer is valid only for the duration of that call. A null name is passed
        /// through as a null pointer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool setFeatureName(string name)
        {
            bool result2;
            if (name != null)
            {
                IntPtr intPtr = Marshal.StringToHGlobalAnsi(name);
                sbyte* nativeName = (sbyte*)(void*)intPtr;
                bool result = Module1.ebz(this.getNativeObject(), nativeName);
                Marshal.FreeHGlobal(intPtr);
                result2 = result;
            }
            else
            {
                bool result = Module1.ebz(this.getNativeObject(), null);
                result2 = result;
            }
            GC.KeepAlive(this);
            return result2;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool setFeatureID(uint featureID)
        {
            bool result = Module1.eca(this.getNativeObject(), featureID);
            GC.KeepAlive(this);
            return result;
        }
        /// <summary>
        /// Adds the positions, passing false for the second argument of the two-argument overload.
        /// </summary>
        public int addPrimitives(List<GeoPoint> positions)
        {
            return this.addPrimitives(positions, false);
        }
        public unsafe int clearPrimitives()
        {
            int result = Module1.ece(this.getNativeObject());
            GC.KeepAlive(this);
            return result;
        }
        public unsafe int clearAttributes()
        {
            int result = Module1.ecf(this.getNativeObject());
            GC.KeepAlive(this);
            return result;
        }
        public unsafe string getFeatureName()
        {
            sbyte* ptr = Module1.ecg(this.getNativeObject());
            GC.KeepAlive(this);
            if (ptr != null)
            {
                return new string(ptr);
            }
            return null;
        }
        public unsafe int getFeatureID()
        {
            int result = Module1.ech(this.getNativeObject());
            GC.KeepAlive(this);
            return result;
        }
        public unsafe int getID()
        {
            int result = Module1.eci(this.getNativeObject());
            GC.KeepAlive(this);
            return result;
        }
        /// <summary>
        /// Wraps an existing native record. If attaching the native object throws, the finally
        /// block disposes the partially built wrapper, so it is never left half-initialised.
        /// </summary>
        internal unsafe MapDataRecord(InterMAPhics.MapDataRecord* native)
        {
            bool flag = false;
            try
            {
                this.setNativeObject((InterMAPhics.Object*)native);
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }
        internal unsafe InterMAPhics.MapDataRecord* getNativeObject()
        {
            return (InterMAPhics.MapDataRecord*)base.getNativeObject();
        }
    }
}
