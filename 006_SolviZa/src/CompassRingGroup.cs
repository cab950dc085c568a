/*
 * Draws a compass ring as a group of display children: one ScreenCircle, one
 * ScreenDisjointPolyline holding every tick segment, and any number of CompassRingLabelString
 * labels. Label bearings live in labelLocationSet and are matched by order to the label children,
 * so labels and locations must be added together through addLabelLocation or addLabelLocations.
 * Setting Radius or calling update runs placeLabels. placeLabels positions each label, regenerates
 * its text and rebuilds every tick segment from the current intervals and tick sizes. Changing
 * intervals, tick sizes or label locations redraws nothing until one of those two runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolviZa;

namespace SolviZa
{
    public class CompassRingGroup : ScreenGroup
    {
        bool _labelVisibility;
        ScreenCircle ring;
        /// <summary>
        /// Entry n belongs to the n-th CompassRingLabelString child in enumeration order, and
        /// placeLabels relies on that pairing.
        /// </summary>
        List<Angle> labelLocationSet;
        /// <summary>
        /// Spacing between ticks. The setters replace values outside 0 to 2π, and a spacing that is
        /// not positive draws no ticks of that kind.
        /// </summary>
        Angle _majorInterval;
        Angle _minorInterval;
        ScreenDisjointPolyline tickLines;
        /// <summary>
        /// Tick sizes are half-lengths in pixels. A tick runs from radius minus size to radius plus
        /// size, and a size of zero draws none.
        /// </summary>
        uint _majorTickSize;
        uint _minorTickSize;
        /// <summary>
        /// Builds an independent copy with its own circle and tick polyline, copies of the labels
        /// from rhs, and a separate location list. Tick segments and label positions are not
        /// computed here. They appear once Radius is set or update runs, as
        /// CompassRosePresentation.setRingLocation does right after cloning.
        /// </summary>
        public CompassRingGroup(CompassRingGroup rhs)
        {
            ring = new ScreenCircle();
            tickLines = new ScreenDisjointPolyline();

            try
            {
                // add objects it owns
                add(ring);
                add(tickLines);

                // Copy attributes
                if (rhs.GroupColor != null)
                {
                    ring.PrimitiveColor = rhs.GroupColor;
                    tickLines.setColor(rhs.GroupColor);
                }
                else
                {
                    // When rhs has a null group color, both ring and ticks fall back to white
                    // (255, 255, 255).
                    Color color = new Color(255, 255, 255);
                    ring.PrimitiveColor = color;
                    tickLines.setColor(color);
                }

                // The line style goes to the ring only; tickLines gets no style, so its segments
                // keep the ScreenPolyline default.
                if (rhs.GroupLineStyle != null)
                    ring.EdgeStyle = rhs.GroupLineStyle;
                else
                {

                    // basic line
                    BasicLine basicLine = new BasicLine();
                    ring.EdgeStyle = basicLine;
                }
                ring.EdgeWidth = rhs.LineWidth;
                tickLines.setLineWidth(rhs.LineWidth);
                // labels
                IEnumerator<DisplayObject> iterator = rhs.enumerator();
                if (iterator.MoveNext())
                {
                    do
                    {
                        DisplayObject next = iterator.Current;
                        Type rhsType = next.GetType();
                        // Compares exact runtime types, so children of a subclass of
                        // CompassRingLabelString are not copied, and neither are the ring and tick
                        // polyline of rhs.
                        if (rhsType.Equals(typeof(CompassRingLabelString)))
                        {
                            CompassRingLabelString s = (CompassRingLabelString)next;
                            this.add(s.clone());
                        }
                    } while (iterator.MoveNext());
                }


                // Copies the location list from rhs, so each group keeps its own label locations.
                labelLocationSet = new List<Angle>(rhs.getLabelLocations());
                // Goes through the setter. Because _labelVisibility is still false here, the
                // setter only acts when the labels of rhs are visible.
                LabelVisibility = rhs.LabelVisibility;
                _minorInterval = rhs.MinorTickInterval;
                _majorInterval = rhs.MajorTickInterval;
                _minorTickSize = rhs.MinorTickSize;
                _majorTickSize = rhs.MajorTickSize;
                tickLines.Visibility = true;
                // GC.KeepAlive(this), used throughout these classes, keeps this object from being
                // collected before that point while its children are still being changed.
                GC.KeepAlive(this);
            }
            catch
            {
                // If any step throws, the partly built object is disposed before the exception is
                // rethrown.
                Dispose(true);
                throw;
            }
        }
        /// <summary>
        /// Defaults are labels hidden, major ticks every 90° (π/2), minor ticks every 45° (π/4),
        /// tick sizes from Module1, and no label locations. With these values, the ticks at 0°,
        /// 90°, 180° and 270° are drawn twice, once as minor and once as major.
        /// </summary>
        public CompassRingGroup()
        {
            _labelVisibility = false;
            ring = new ScreenCircle();
            _majorInterval = new Angle(Math.PI / 2.0);
            _minorInterval = new Angle(Math.PI / 4.0);
            tickLines = new ScreenDisjointPolyline();
            _majorTickSize = Module1.MajorTickWidth;
            _minorTickSize = Module1.MinorTickWidth;
            try
            {
                labelLocationSet = new List<Angle>();
                // add objects it owns
                this.add(ring);
                this.add(tickLines);
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }
        public bool LabelVisibility
        {
            set
            {
                // Only a real change does anything. Ring visibility is read before the call over
                // every child and written back to both ring and tickLines afterwards. Those two
                // therefore end up showing as the ring did before, and tickLines matches the ring
                // even if it differed.
                if (_labelVisibility != value)
                {
                    bool ringVisibility = ring.Visibility;
                    _labelVisibility = value;
                    Module1.uw(enumerator(), value);
                    ring.Visibility = ringVisibility;
                    tickLines.Visibility = ringVisibility;
                }
                GC.KeepAlive(this);
            }
            get { return _labelVisibility; }
        }
        public Angle MajorTickInterval
        {
            set
            {
                // Accepts 0 through 2π inclusive; anything else becomes a default Angle rather
                // than being clamped. An interval of 2π yields a single tick at bearing 0.
                if (value.Radians >= 0.0 && value.Radians <= Math.PI * 2.0)
                    _majorInterval = value;
                else
                {
                    _majorInterval = new Angle();
                }
            }
            get { return this._majorInterval; }
        }
        public uint MajorTickSize
        {
            get { return this._majorTickSize; }
            set { this._majorTickSize = value; }
        }
        public Angle MinorTickInterval
        {
            set
            {
                if (value.Radians >= 0.0 && value.Radians <= Math.PI * 2.0)
                    _minorInterval = value;
                else
                {
                    _minorInterval = new Angle();
                }
            }
            get { return this._minorInterval; }
        }
        public uint MinorTickSize
        {
            get { return this._minorTickSize; }
            set { this._minorTickSize = value; }
        }
        public ScreenDistance Radius
        {
            set
            {
                ring.Radius = value;
                placeLabels(value);
            }
            get
            {
                ScreenDistance dist = ring.Radius;
                GC.KeepAlive(this);
                return dist;
            }
        }
        /// <summary>
        /// Adds one bearing and one clone of the prototype together, which keeps the list entry and
        /// the label child in step for placeLabels. The new label is not positioned until Radius is
        /// set or update runs.
        /// </summary>
        public void addLabelLocation(CompassRingLabelString labelPrototype, Angle interval)
        {
            labelLocationSet.Add(interval);
            this.add(labelPrototype.clone());
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Appends one prototype clone per angle in list order, so three angles add three labels.
        /// </summary>
        public void addLabelLocations(CompassRingLabelString labelPrototype, List<Angle> labelLocation)
        {
            labelLocationSet.AddRange(labelLocation);
            foreach (Angle angle in labelLocation)
                this.add(labelPrototype.clone());
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Returns the internal list itself, not a copy. Changing it changes which bearings
        /// placeLabels uses and can break the pairing with label children.
        /// </summary>
        public List<Angle> getLabelLocations()
        {
            return labelLocationSet;
        }
        public void removeAllLabels()
        {
            // Ring and tickLines are taken out before clear() and added back afterwards, so only
            // the labels are dropped. They come back in the order tickLines, then ring, and the
            // location list is emptied too.
            this.remove(ring);
            this.remove(tickLines);

            labelLocationSet.Clear();
            this.clear();
            this.add(tickLines);
            this.add(ring);
        }
        public Color GroupColor
        {
            set
            {
                ring.PrimitiveColor = value;
                tickLines.setColor(value);
                GC.KeepAlive(this);
            }
            get
            {
                Color col = ring.PrimitiveColor;
                GC.KeepAlive(this);
                return col;
            }
        }
        public LineStyle GroupLineStyle
        {
            get
            {
                LineStyle style = ring.EdgeStyle;
                GC.KeepAlive(this);
                return style;
            }
            set
            {
                // Only the ring's style is set; tick segments are unaffected.
                ring.EdgeStyle = value;
                GC.KeepAlive(this);
            }
        }
        public uint LineWidth
        {
            set
            {
                ring.EdgeWidth = value;
                tickLines.setLineWidth(value);
                GC.KeepAlive(this);
            }
            get
            {
                uint width = ring.EdgeWidth;
                GC.KeepAlive(this);
                return width;
            }
        }
        public void update()
        {
            // Redraws from the current ring radius. Call it after changing intervals, tick sizes
            // or label locations.
            placeLabels(ring.Radius);
            GC.KeepAlive(this);
        }
        public virtual CompassRingGroup clone()
        {
            return new CompassRingGroup(this);
        }
        /// <summary>
        /// Walks the children once and gives each exact-type CompassRingLabelString the next
        /// bearing from labelLocationSet, skipping all other children. It stops when either the
        /// bearings or the children run out, so extra labels keep their old position and extra
        /// bearings are ignored. It then builds one two-point segment per tick and hands the full
        /// list to tickLines.
        /// </summary>
        void placeLabels(ScreenDistance radius)
        {
            double angle;
            IEnumerator<DisplayObject> groupIterator = this.enumerator();
            int corsor = 0;
            if (groupIterator.MoveNext())
            {
                while (corsor < labelLocationSet.Count)
                {
                    DisplayObject next = groupIterator.Current;
                    Type nextType = next.GetType();
                    if (nextType.Equals(typeof(CompassRingLabelString)))
                    {
                        Angle labelLocation = labelLocationSet[corsor++];
                        CompassRingLabelString nextLabel = (CompassRingLabelString)next;
                        // Labels sit half a major tick beyond the ring, at x = d·sin(bearing), y =
                        // −d·cos(bearing), with d = radius + MajorTickSize / 2, truncated to int.
                        // Radius 100, major size 10 and bearing π/2 give d = 105 and the point
                        // (105, 0), while bearing 0 gives (0, −105).
                        double radiusPixel = Radius.PixelValue;
                        var _positionX = Math.Cos(Math.PI / 2.0 - labelLocation.Radians) * (MajorTickSize / 2.0 + radiusPixel);
                        var _positionY = -Math.Sin(Math.PI / 2.0 - labelLocation.Radians);
                        var _position = (MajorTickSize / 2.0 + radiusPixel) * _positionY;
                        nextLabel.Position = new ScreenPoint((int)_positionX, (int)_position);
                        nextLabel.generateLabelText(labelLocation);
                    }
                    if (!groupIterator.MoveNext())
                        break;
                }
            }
            // ticks
            List<ScreenPoint[]> pointList = new List<ScreenPoint[]>();
            // Minor ticks use the same sin/cos mapping as the labels. With radius 100 and size 5,
            // each tick runs from 95 to 105 pixels along its bearing.
            if (_minorTickSize > 0)
            {
                int r1 = Radius.PixelValue - (int)_minorTickSize;
                int r2 = Radius.PixelValue + (int)_minorTickSize;
                angle = 0.0;
                // Angles start at 0 and grow by the interval until they reach 2π, so π/4 gives
                // ticks at 0, π/4, … 7π/4. The loop condition stops an interval that is not
                // positive from looping without ever advancing.
                while (_minorInterval.Radians > 0.0)
                {
                    ScreenPoint[] points = new ScreenPoint[2];
                    double dcos = Math.Cos(Math.PI / 2.0 - angle);
                    double dsin = Math.Sin(Math.PI / 2.0 - angle);
                    double dr1 = r1;
                    points[0] = new ScreenPoint((int)(dr1 * dcos), (int)(dr1 * -dsin));
                    double dr2 = r2;
                    points[1] = new ScreenPoint((int)(dr2 * dcos), (int)(dr2 * -dsin));
                    pointList.Add(points);
                    angle += _minorInterval.Radians;
                    if (!(angle < Math.PI * 2.0))
                        break;
                }
            }
            // Major ticks follow the same steps with their own size and interval and are appended
            // after the minor ones.
            if (_majorTickSize > 0)
            {
                int r1 = Radius.PixelValue - (int)_majorTickSize;
                int r2 = Radius.PixelValue + (int)_majorTickSize;
                angle = 0.0;
                while (_majorInterval.Radians > 0.0)
                {
                    ScreenPoint[] points = new ScreenPoint[2];
                    double dcos = Math.Cos(Math.PI / 2.0 - angle);
                    double dsin = Math.Sin(Math.PI / 2.0 - angle);
                    double dr1 = r1;
                    points[0] = new ScreenPoint((int)(dr1 * dcos), (int)(dr1 * -dsin));
                    double dr2 = r2;
                    points[1] = new ScreenPoint((int)(dr2 * dcos), (int)(dr2 * -dsin));
                    pointList.Add(points);
                    angle += _majorInterval.Radians;
                    if (!(angle < Math.PI * 2.0))
                        break;
                }
            }
            // Replaces every existing tick segment with this list.
            tickLines.set(pointList);
            GC.KeepAlive(this);
        }
    }
}
