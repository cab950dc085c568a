/*
 * Represents a set of separate line segments as a group of two-point ScreenPolyline children, one
 * per segment. A color, style and width are stored on the group, and children created by set or
 * append take them. A null color or style leaves the polyline's default. The setters also push a
 * new value onto every existing child. set replaces the whole set, append adds one segment, and
 * get reads them back as point pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolviZa;

namespace SolviZa
{
    public class ScreenDisjointPolyline : ScreenGroup
    {
        /// <summary>
        /// Null means not set, and only non-null values are applied to new children. Width starts
        /// at 1.
        /// </summary>
        private Color _color;
        private LineStyle _lineStyle;
        private uint _lineWidth;

        /// <summary>
        /// Builds the segments at once; if set throws, the object is disposed and the exception
        /// rethrown.
        /// </summary>
        public ScreenDisjointPolyline(List<ScreenPoint[]> points)
        {
            _color = null;
            _lineStyle = null;
            _lineWidth = 1;
            try
            {
                set(points);
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        public ScreenDisjointPolyline()
        {
            _color = null;
            _lineStyle = null;
            _lineWidth = 1;

        }

        /// <summary>
        /// Replaces the children with one per entry, then appends each pair of points.
        /// Each entry must hold at least two points.
        /// </summary>
        public void set(List<ScreenPoint[]> points)
        {

            this.clear();
            uint c = (uint)points.Count;
            // Compares the child count after clear() with the entry count. Missing children are
            // created with the stored color, style and width, and surplus children are removed
            // from the front until the counts match.
            uint d = (uint)this.getNumberOfObjects();
            if (d < c)
            {
                uint addCount = (c - d);
                while (addCount > 0)
                {
                    ScreenPolyline polyline = new ScreenPolyline();
                    Color _color = this._color;
                    if (_color != null)
                        polyline.PrimitiveColor = _color;
                    LineStyle lineStyle = this._lineStyle;
                    if (lineStyle != null)
                        polyline.Style = lineStyle;
                    polyline.LineWidth = this._lineWidth;
                    this.add(polyline);
                    addCount--;
                }
            }
            else if (c < d)
            {
                IEnumerator<DisplayObject> iterator = this.enumerator();
                iterator.MoveNext();
                if (this.getNumberOfObjects() > c)
                {
                    do
                    {
                        this.remove(iterator.Current);
                        iterator.MoveNext();
                    } while (this.getNumberOfObjects() > c);
                }
            }
            // Each entry then fills the next child in order with its first two points; points
            // beyond index 1 are ignored. Three entries give three two-point children, and an
            // empty list adds nothing.
            if (points.Count <= this.getNumberOfObjects())
            {
                IEnumerator<DisplayObject> iter = this.enumerator();
                List<ScreenPoint[]>.Enumerator i = points.GetEnumerator();
                if (i.MoveNext())
                {
                    do
                    {
                        ScreenPoint[] doubles = i.Current;
                        iter.MoveNext();
                        ScreenPolyline polyline = (ScreenPolyline)iter.Current;
                        // Each child was created fresh above, so it holds only these points.
                        polyline.append(doubles[0]);
                        polyline.append(doubles[1]);
                    } while (i.MoveNext());
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns a new list holding a new two-element array per child, taken from each polyline's
        /// first two points. Every child must therefore be a ScreenPolyline with at least two
        /// points.
        /// </summary>
        public List<ScreenPoint[]> get()
        {

            List<ScreenPoint[]> v1 = new List<ScreenPoint[]>();
            IEnumerator<DisplayObject> iter = this.enumerator();
            if (iter.MoveNext())
            {
                do
                {
                    List<ScreenPoint> v2 = ((ScreenPolyline)iter.Current).getPoints();
                    ScreenPoint u = v2[0];
                    ScreenPoint v = v2[1];
                    ScreenPoint[] k = new ScreenPoint[2];
                    k[0] = u;
                    k[1] = v;
                    v1.Add(k);
                } while (iter.MoveNext());
            }
            GC.KeepAlive(this);
            return v1;
        }
        /// <summary>
        /// Adds one segment styled like the others, using line[0] and line[1] only.
        /// </summary>
        public void append(ScreenPoint[] line)
        {
            ScreenPolyline polyline = new ScreenPolyline();
            Color color = this._color;
            if (color != null)
                polyline.PrimitiveColor = color;
            LineStyle lineStyle = this._lineStyle;
            if (lineStyle != null)
                polyline.Style = lineStyle;
            polyline.LineWidth = this._lineWidth;
            polyline.append(line[0]);
            polyline.append(line[1]);
            this.add(polyline);
            // Then moves whatever getFront() reports to the back, which changes drawing order; set
            // keeps entry order instead.
            this.sendToBack(this.getFront());
        }
        /// <summary>
        /// Stores the color for children created later and assigns it to each existing child.
        /// Existing children receive the value even when it is null, unlike at creation.
        /// </summary>
        public void setColor(Color color)
        {
            this._color = color;
            IEnumerator<DisplayObject> iter = this.enumerator();
            if (iter.MoveNext())
            {
                do
                {
                    ((ScreenPolyline)iter.Current).PrimitiveColor = color;
                } while (iter.MoveNext());
            }
            GC.KeepAlive(this);
        }
        public Color getColor()
        {
            return _color;
        }
        /// <summary>
        /// Follows the same pattern as setColor, for the line style.
        /// </summary>
        public void setLineStyle(LineStyle LineStyle)
        {
            this._lineStyle = LineStyle;
            IEnumerator<DisplayObject> iter = this.enumerator();
            if (iter.MoveNext())
            {
                do
                {
                    ((ScreenPolyline)iter.Current).Style = LineStyle;
                } while (iter.MoveNext());
            }
            GC.KeepAlive(this);
        }
        public LineStyle getLineStyle()
        {

            LineStyle style = this._lineStyle;
            return style;
        }
        /// <summary>
        /// Follows the same pattern, for width. CompassRingGroup calls this together with setting
        /// the ring's edge width.
        /// </summary>
        public void setLineWidth(uint LineWidth)
        {
            this._lineWidth = LineWidth;
            IEnumerator<DisplayObject> iter = this.enumerator();
            if (iter.MoveNext())
            {
                do
                {
                    ((ScreenPolyline)iter.Current).LineWidth = LineWidth;
                } while (iter.MoveNext());
            }
            GC.KeepAlive(this);
        }
        public uint getLineWidth()
        {
            uint width = this._lineWidth;
            return width;
        }
    }
}
