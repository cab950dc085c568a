/*
 * A ScreenString used as a compass ring label. generateLabelText turns a bearing into text with a
 * numeric format string. When auto-alignment is on, it also picks horizontal and vertical
 * anchoring from the bearing's quadrant, with outside and inside variants. CompassRingGroup clones
 * a prototype of this type for each label and calls generateLabelText whenever it repositions
 * labels.
 */
using System;
using SolviZa;

namespace SolviZa
{
    public class CompassRingLabelString : ScreenString
    {
        public enum LabelAlignment
        {
            NoAutomaticAlignment,
            AutoAlignmentOutside,
            AutoAlignmentInside
        }
        /// <summary>
        /// Numeric format applied to the bearing in degrees; an empty string yields empty label
        /// text.
        /// </summary>
        protected string formatString;
        protected LabelAlignment labelAlignment;
        /// <summary>
        /// Copies font, color, size, alignment, visibility, format and auto-alignment from rhs. A
        /// null font on rhs falls back to a normal Courier font, and a null color falls back to
        /// white.
        /// </summary>
        public CompassRingLabelString(CompassRingLabelString rhs)
        {
            formatString = "0.00";

            try
            {
                FontStyle font = rhs.Font;
                if (font != null)
                    this.Font = font;
                else
                    this.Font = new BasicFont("Courier", BasicFont.BasicFontStyle.Normal);
                if (rhs.PrimitiveColor != null)
                    this.PrimitiveColor = rhs.PrimitiveColor;
                else
                    this.PrimitiveColor = new Color(255, 255, 255);
                this.FontSize = rhs.FontSize;
                this.HAlignment = rhs.HAlignment;
                this.VAlignment = rhs.VAlignment;
                this.Visibility = rhs.Visibility;
                formatString = rhs.formatString;
                this.labelAlignment = rhs.labelAlignment;
                return;
            }
            catch
            {
                // On failure, the partly built label is disposed and the exception rethrown.
                Dispose(true);
                throw;
            }
        }
        /// <summary>
        /// Defaults to a two-decimal format and no automatic alignment.
        /// </summary>
        public CompassRingLabelString()
        {
            this.formatString = "0.00";
            this.labelAlignment = LabelAlignment.NoAutomaticAlignment;
        }
        public string LabelFormatString
        {
            get { return this.formatString; }
            set { this.formatString = value; }
        }
        public LabelAlignment AutoAlignment
        {
            get { return this.labelAlignment; }
            set { this.labelAlignment = value; }
        }
        public virtual void generateLabelText(Angle bearing)
        {
            // Formats with the current culture, so with the default "0.00" a bearing of 45° gives
            // "45.00".
            if (this.formatString.Length > 0)
                this.Text = bearing.Degrees.ToString(this.formatString);
            else
                this.Text = "";
            if(this.labelAlignment != LabelAlignment.NoAutomaticAlignment)
            {
                // Converts to whole degrees, truncating toward zero, and wraps into 0–359. For
                // example, −45° becomes −45 and then 315, and 405° becomes 45.
                int angle = (int)(bearing.Radians * 180.0 / Math.PI) % 360;
                if (angle < 0)
                    angle += 360;
                switch(this.labelAlignment)
                {
                    // Quadrant ranges are 0–90, 91–180, 181–270 and 271–359. Under the outside
                    // rule, 45 gives Left/Bottom and 315 gives Right/Bottom.
                    case LabelAlignment.AutoAlignmentOutside:
                    {
                        if (angle <= 90)
                        {
                            HAlignment = HorizontalAlignment.Left;
                            VAlignment = VerticalAlignment.Bottom;
                        }
                        else if (angle <= 180)
                        {
                            HAlignment = HorizontalAlignment.Left;
                            VAlignment = VerticalAlignment.Top;
                        }
                        else if (angle <= 270)
                        {
                            HAlignment = HorizontalAlignment.Right;
                            VAlignment = VerticalAlignment.Top;
                        }
                        else
                        {
                            HAlignment = HorizontalAlignment.Right;
                            VAlignment = VerticalAlignment.Bottom;
                        }
                        break;
                    }
                    // Inside uses the opposite corner of each quadrant from the outside case, so
                    // 45 gives Right/Top.
                    case LabelAlignment.AutoAlignmentInside:
                    {
                        if (angle <= 90)
                        {
                            HAlignment = HorizontalAlignment.Right;
                            VAlignment = VerticalAlignment.Top;
                        }
                        else if (angle <= 180)
                        {
                            HAlignment = HorizontalAlignment.Right;
                            VAlignment = VerticalAlignment.Bottom;
                        }
                        else if (angle <= 270)
                        {
                            HAlignment = HorizontalAlignment.Left;
                            VAlignment = VerticalAlignment.Bottom;
                        }
                        else
                        {
                            HAlignment = HorizontalAlignment.Left;
                            VAlignment = VerticalAlignment.Top;
                        }
                        break;
                    }
                }
                // Exact cardinal bearings override one axis and keep the other from the quadrant:
                // 0 and 180 center horizontally, 90 and 270 center vertically. 359.5° truncates to
                // 359, so it is not centered.
                if (angle == 0 || angle == 180)
                    HAlignment = HorizontalAlignment.Center;
                else if (angle == 90 || angle == 270)
                    VAlignment = VerticalAlignment.Center;
            }
        }
        /// <summary>
        /// Returns a separate copy built by the copy constructor; CompassRingGroup uses it to make
        /// each label from a prototype.
        /// </summary>
        public virtual CompassRingLabelString clone()
        {
            return new CompassRingLabelString(this);
        }
    }
}
