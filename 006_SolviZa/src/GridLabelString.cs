/*
 * Shows a latitude or longitude as degree:minute:second text in a single owned WorldString child.
 * generateLabelText picks the hemisphere letter from the sign, splits the absolute value into
 * two-digit-padded fields, and writes the text and its length into the child. The font, size,
 * alignment and color properties just forward to that child.
 */
using SolviZa;
using System;

namespace SolviZa
{
    public partial class GridLabelString : GeoGroup
    {
        /// <summary>
        /// Created once in the constructor and added as the group's child; every property reads or
        /// writes it.
        /// </summary>
        protected WorldString @string;

        public GridLabelString()
        {
            try
            {
                WorldString str = new WorldString();
                @string = str;
                this.add(str);
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }
        /// <summary>
        /// isLat selects latitude with N/S; otherwise longitude with E/W.
        /// </summary>
        public virtual void generateLabelText(GeoPoint labelPoint, bool isLat)
        {
            double latlon;
            if (isLat)
                latlon = labelPoint.Latitude.Degrees;
            else
                latlon = labelPoint.Longitude.Degrees;
            string str;
            string lonpos;

            // Zero counts as positive, so 0 gives N or E. Negative values are made positive after
            // S or W is chosen.
            if (latlon >= 0.0)
                lonpos = isLat? "N" : "E";
            else
            {
                lonpos = isLat? "S" : "W";
                latlon = latlon * -1d;
            }
            // A small constant is added before each field is truncated. For example, latitude
            // −12.25 becomes 12.25 with S, then 12.250138…, giving degree 12, minutes 15.0083 so
            // minute 15, and seconds 0.0083·60 truncated to 0. The result is "12:15:00S".
            latlon = latlon + 0.0001388888888888889;
            int degree = (int)latlon;
            latlon = (latlon - degree) * 60.0;
            int minute = (int)latlon;
            int patlon = (int)((latlon - minute) * 60.0);
            // Each field is padded to at least two digits; longitudes of 100° or more keep three
            // digits, as in "120:05:30E".
            str = (degree.ToString().PadLeft(2, '0')) +
                ":" + (minute.ToString().PadLeft(2, '0')) +
                ":" + patlon.ToString().PadLeft(2, '0') + lonpos;
            @string.Text = str;
            // The child's Length is set to the character count of the text just written.
            uint length = (uint)str.Length;
            @string.Length = length;
            GC.KeepAlive(this);
        }
        public FontStyle Font
        {
            set
            {
                @string.Font = value;
                GC.KeepAlive(this);
            }
            get
            {
                FontStyle Font = @string.Font;
                GC.KeepAlive(this);
                return Font;
            }
        }
        public uint FontSize
        {
            set
            {
                @string.FontSize = value;
                GC.KeepAlive(this);
            }
            get
            {
                uint FontSize = @string.FontSize;
                GC.KeepAlive(this);
                return FontSize;
            }
        }
        public WorldString.HorizontalAlignment HAlignment
        {
            set
            {
                @string.HAlignment = value;
                GC.KeepAlive(this);
            }
            get
            {
                WorldString.HorizontalAlignment alignment = @string.HAlignment;
                GC.KeepAlive(this);
                return alignment;
            }
        }
        public WorldString.VerticalAlignment VAlignment
        {
            set
            {
                @string.VAlignment = value;
                GC.KeepAlive(this);
            }
            get
            {
                WorldString.VerticalAlignment vAlignment = @string.VAlignment;
                GC.KeepAlive(this);
                return vAlignment;
            }
        }
        public Color LabelColor
        {
            set
            {
                @string.PrimitiveColor = value;
                GC.KeepAlive(this);
            }
            get
            {
                Color lc = @string.PrimitiveColor;
                GC.KeepAlive(this);
                return lc;
            }
        }
        /// <summary>
        /// Builds the copy through a constructor that takes this instance.
        /// </summary>
        public virtual GridLabelString clone()
        {
            return new GridLabelString(this);
        }
    }
}
