/*
 * Produces the same degree:minute:second label as GridLabelString, but on a 3D group and from a
 * GeoPoint3D. It owns one WorldString child that all properties forward to. The text fields are
 * not zero-padded.
 */
using System;
using SolviZa.model3d;

namespace SolviZa
{
    public partial class GridLabelString3D : GeoGroup3D
    {
        protected WorldString @string;

        public GridLabelString3D()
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
        /// Latitude gives N/S and longitude gives E/W. Zero counts as N or E, and negative values
        /// are made positive after the letter is chosen.
        /// </summary>
        public virtual void generateLabelText(GeoPoint3D labelPoint, bool isLat)
        {
            double latlon;
            if (isLat)
                latlon = labelPoint.Latitude.Degrees;
            else
                latlon = labelPoint.Longitude.Degrees;
            char hemisphere;
            if (latlon >= 0.0)
                hemisphere = isLat ? 'N' : 'E';
            else
            {
                hemisphere = isLat ? 'S' : 'W';
                latlon = latlon * -1d;
            }
            // Adds the same small constant as the 2D label before truncating. For example,
            // longitude 5.5 becomes 5.500138…, giving degree 5, minutes 30.0083 so minute 30, and
            // seconds 0.
            latlon += 0.0001388888888888889;
            int degree = (int)latlon;
            latlon = (latlon - degree) * 60.0;
            int minute = (int)latlon;
            int sec = (int)((latlon - minute) * 60.0);
            // Fields are joined without padding, so that example gives "5:30:0E" where
            // GridLabelString would write "05:30:00E".
            string lonstr = degree + ":" + minute + ":" + sec + hemisphere;
            @string.Text = lonstr;
            @string.Length = (uint)lonstr.Length;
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
                WorldString.VerticalAlignment alignment = @string.VAlignment;
                GC.KeepAlive(this);
                return alignment;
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
                Color labelColor = @string.PrimitiveColor;
                GC.KeepAlive(this);
                return labelColor;
            }
        }
        public virtual GridLabelString3D clone()
        {
            // Builds the copy through a constructor that takes this instance.
            return new GridLabelString3D(this);
        }
    }
}
