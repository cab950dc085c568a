/*
 * Holds a latitude/longitude point as two Angle objects in radians and converts it to and from a
 * compact text form such as 453000N/1223045W. The Latitude and Longitude setters bring values into
 * range with normalize, which changes the given Angle in place, and Latitude also folds values
 * past a pole back over it. The text setter parses degrees, minutes and seconds through
 * convertStrFormatToRadians, and the getter rounds and pads them back into text. The constructors
 * only store references and do not normalize.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


#nullable disable
namespace SolviZa
{
    public class LatLongPoint : GeoPoint
    {
        internal string _latLongString;
        /// <summary>
        /// Reads both angles from the native point through Module1.duu and duv and takes each value
        /// as radians.
        /// </summary>
        internal unsafe LatLongPoint(InterMAPhics.LatLongPoint* point)
        {
            this._latitude = new Angle(Module1.duu((InterMAPhics.GeoPoint*)point));
            this._longitude = new Angle(Module1.duv((InterMAPhics.GeoPoint*)point));
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Shares the source's Angle objects instead of copying them, and does not normalize them.
        /// </summary>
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
        /// Declared with new, so it hides GeoPoint's Latitude; the wrapping below runs only when
        /// the value is set through a LatLongPoint reference.
        /// </summary>
        public new Angle Latitude
        {
            set
            {
                // normalize changes value in place, and because the field now holds that same
                // object, the field is wrapped too; the caller's Angle object is changed as well.
                this._latitude = value;
                normalize(value);
                // A latitude past a pole is folded back over it: 100° becomes 180° − 100° = 80°
                // and the longitude turns by 180°, for example from 10° to 190°, which normalize
                // wraps to −170°. On the south side, −100° becomes −80°.
                if (this._latitude.Radians < -1.5707963267948966)
                {
                    Angle latitude = this._latitude;
                    Angle longitude = new Angle(-System.Math.PI);
                    this._latitude = longitude - latitude;
                    Angle value2 = new Angle(System.Math.PI);
                    longitude = this._longitude + value2;
                    this._longitude = longitude;
                    normalize(longitude);
                }
                else if (this._latitude.Radians > 1.5707963267948966)
                {
                    Angle latitude = this._latitude;
                    Angle longitude = new Angle(System.Math.PI);
                    this._latitude = longitude - latitude;
                    Angle value2 = new Angle(System.Math.PI);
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
                // normalize wraps the given object in place, as it does for Latitude, but there is
                // no folding here.
                this._longitude = value;
                normalize(value);
                GC.KeepAlive(this);
            }
        }
        public string StringValue
        {
            set
            {
                // Spaces are removed first, so "45 30 N/122 30 45 W" parses like the compact form;
                // a null value throws here. Each failed check below returns with both angles
                // unchanged, so the point changes only when both halves parse.
                value = value.Replace(" ", "");
                int slashIndex = value.IndexOf("/");
                if (slashIndex != -1)
                {
                    string text = value.Substring(0, slashIndex);
                    if (!string.IsNullOrEmpty(text))
                    {
                        bool isNorth;
                        // The last character before the slash picks the hemisphere; any other
                        // character leaves the point unchanged.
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
                        // Removes the hemisphere letter, since text is exactly slashIndex
                        // characters long at this point.
                        text = text.Substring(0, slashIndex - 1);
                        if (!string.IsNullOrEmpty(text))
                        {
                            // The latitude is read as DDMMSS, so "4530" is right-padded to
                            // "453000", which is 45°30'00". A single digit is left-padded instead,
                            // so "5" becomes "000005" and is read as seconds.
                            if (text.Length == 1)
                            {
                                text = text.PadLeft(6, '0');
                            }
                            text = text.PadRight(6, '0');
                            double latitudeRadians = LatLongPoint.convertStrFormatToRadians(text);
                            // Clamped to ±π/2 before the hemisphere sets the sign.
                            if (latitudeRadians > 1.5707963267948966)
                            {
                                latitudeRadians = 1.5707963267948966;
                            }
                            else if (latitudeRadians < -1.5707963267948966)
                            {
                                latitudeRadians = -1.5707963267948966;
                            }
                            if (!isNorth)
                            {
                                latitudeRadians *= -1.0;
                            }
                            // The longitude half is everything after the slash and must end in W,
                            // w, E or e; W makes the value negative.
                            text = value.Substring(slashIndex + 1);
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
                                // Longitudes are read as DDDMMSS. One or two digits count as whole
                                // degrees, so "5" becomes "0050000", which is 5°. Longer text is
                                // right-padded to at least six digits, so "1223045" stays as it is
                                // and is read as 122°30'45".
                                if (text.Length < 3)
                                {
                                    text = text.PadLeft(3, '0');
                                    text = text.PadRight(7, '0');
                                }
                                else
                                {
                                    text = text.PadRight(6, '0');
                                }
                                // Clamped to ±π, then the west sign is applied.
                                double longitudeRadians = LatLongPoint.convertStrFormatToRadians(text);
                                if (longitudeRadians > System.Math.PI)
                                {
                                    longitudeRadians = System.Math.PI;
                                }
                                else if (longitudeRadians < -System.Math.PI)
                                {
                                    longitudeRadians = -System.Math.PI;
                                }
                                if (isWest)
                                {
                                    longitudeRadians *= -1.0;
                                }
                                // Both angles are replaced together and then wrapped, and only
                                // after both halves have parsed.
                                this._longitude = new Angle(longitudeRadians);
                                this._latitude = new Angle(latitudeRadians);
                                normalize(this._longitude);
                                normalize(this._latitude);
                            }
                        }
                    }
                }
                GC.KeepAlive(this);
            }
            get
            {
                // Works on absolute values and puts the sign into the hemisphere letter;
                // −122.5125° gives W, then 122 degrees, 30.75 minutes and 45 seconds.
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
                int latDegrees = (int)System.Math.Floor(degrees);
                // Minutes and seconds pass through float, so their fractions keep only float
                // precision; seconds are rounded half up by adding 0.5 before the int cast.
                degrees = (float)((degrees - latDegrees) * 60.0);
                int latMinutes = (int)System.Math.Floor(degrees);
                degrees = (float)((degrees - latMinutes) * 60.0);
                if (degrees < 0.0)
                {
                    degrees -= 0.5;
                }
                else
                {
                    degrees += 0.5;
                }
                int latSeconds = (int)degrees;
                // Rounding can give 60 seconds, which carries into the minutes, and 60 minutes
                // carry into the degrees: 45°59'59.6" prints as 460000N.
                if (latSeconds > 59)
                {
                    latSeconds = 0;
                    latMinutes++;
                }
                if (latMinutes > 59)
                {
                    latMinutes = 0;
                    latDegrees++;
                }
                // After a carry, degrees are capped at 90 here and at 180 for longitude below.
                latDegrees = ((latDegrees > 90) ? 90 : latDegrees);
                int lonDegrees = (int)System.Math.Floor(longitudeDegrees);
                longitudeDegrees = (float)((longitudeDegrees - lonDegrees) * 60.0);
                int lonMinutes = (int)System.Math.Floor(longitudeDegrees);
                longitudeDegrees = (float)((longitudeDegrees - lonMinutes) * 60.0);
                if (longitudeDegrees < 0.0)
                {
                    longitudeDegrees -= 0.5;
                }
                else
                {
                    longitudeDegrees += 0.5;
                }
                int lonSeconds = (int)longitudeDegrees;
                if (lonSeconds > 59)
                {
                    lonSeconds = 0;
                    lonMinutes++;
                }
                if (lonMinutes > 59)
                {
                    lonMinutes = 0;
                    lonDegrees++;
                }
                lonDegrees = ((lonDegrees > 180) ? 180 : lonDegrees);
                // Each field is zero-padded, with two digits for minutes, seconds and latitude
                // degrees and three for longitude degrees, so 45.5° N, 122.5125° W gives
                // 453000N/1223045W, which the setter reads back to the same point.
                string latMinutesText = String.Format("{0:G}", latMinutes);
                latMinutesText = latMinutesText.PadLeft(2, '0');
                string latSecondsText = String.Format("{0:G}", latSeconds);
                latSecondsText = latSecondsText.PadLeft(2, '0');
                string latDegreesText = String.Format("{0:G}", latDegrees);
                latDegreesText = latDegreesText.PadLeft(2, '0');
                string lonMinutesText = String.Format("{0:G}", lonMinutes);
                lonMinutesText = lonMinutesText.PadLeft(2, '0');
                string lonSecondsText = String.Format("{0:G}", lonSeconds);
                lonSecondsText = lonSecondsText.PadLeft(2, '0');
                string lonDegreesText = String.Format("{0:G}", lonDegrees);
                lonDegreesText = lonDegreesText.PadLeft(3, '0');
                // The arguments are strings, so the ":2" style format parts have no effect and
                // ",2" only sets a minimum width that is already met; the text is also kept in
                // _latLongString.
                this._latLongString = string.Format("{0,2:G}{1:2}{2:2}{3:1}/{4:3}{5:2}{6:2}{7:1}", new object[]
                {
            latDegreesText,
            latMinutesText,
            latSecondsText,
            latitudeHemisphere,
            lonDegreesText,
            lonMinutesText,
            lonSecondsText,
            longitudeHemisphere
                });
                GC.KeepAlive(this);
                return this._latLongString;
            }
        }
        /// <summary>
        /// Returns the same text as StringValue.
        /// </summary>
        public override string ToString()
        {
            return this.StringValue;
        }
        /// <summary>
        /// Changes the passed Angle in place and returns nothing. The remainder by Math.Tau lies
        /// between −2π and 2π, and a value beyond the half-turn bound is moved by one full turn, so
        /// 190° becomes −170° and −200° becomes 160°. The last two branches clamp anything still
        /// past ±π.
        /// </summary>
        internal static void normalize(Angle angleValue)
        {
            double radians = angleValue.Radians % System.Math.Tau;
            if (radians < -3.141592653589794)
            {
                radians += System.Math.Tau;
            }
            else if (radians > 3.141592653589794)
            {
                radians -= System.Math.Tau;
            }
            else if (radians < -System.Math.PI)
            {
                radians = -System.Math.PI;
            }
            else if (radians > System.Math.PI)
            {
                radians = System.Math.PI;
            }
            angleValue.Radians = radians;
        }
        /// <summary>
        /// Parses the digits as one integer in DDDMMSS form: the last two digits are seconds, the
        /// two before them are minutes and the rest are degrees. For example, 1223045 gives 45 s,
        /// 30 min and 122°, which is 122.5125° or about 2.1382 rad. Null gives 0, and non-digit
        /// text makes int.Parse throw.
        /// </summary>
        internal static double convertStrFormatToRadians(string @string)
        {
            double result = 0.0;
            if (@string != null)
            {
                int digits = int.Parse(@string);
                int seconds = digits - digits / 100 * 100;
                digits = (digits - seconds) / 100;
                int minutes = digits - digits / 100 * 100;
                result = ((digits - minutes) / 100 + minutes / 60.0 + seconds / 3600.0) * System.Math.PI / 180.0;
            }
            return result;
        }
    }
}
