/*
 * Builds range rings as world groups that hold one WorldCircle and any number of RingLabelString
 * children. A RingGroup keeps a list of label angles parallel to its label children. placeLabels
 * walks the children in order, puts the n-th label on the circle at the n-th angle and has it
 * regenerate its text. Setting Radius or calling update triggers that placement, and clone copies
 * a ring through the copy constructor. RingLabelString formats a radius with a numeric format and
 * unit factor and can choose its own anchor from its position around the centre.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class RingGroup : WorldGroup
    {
        /// <summary>
        /// Label angles, in the same order as the label children. placeLabels pairs them one to
        /// one, so any addition must keep both sequences in step.
        /// </summary>
        private List<Angle> labelLocationSet = new List<Angle>();
        private WorldCircle ring;
        /// <summary>
        /// Applied to every label in placeLabels and through the LabelVisibility setter.
        /// </summary>
        private bool _labelVisibility;

        public RingGroup(RingGroup rhs)
        {
            _labelVisibility = false;
            try
            {
                ring = new WorldCircle();
                // The colour is rebuilt from its RGBA value, while the line style below is
                // assigned by reference.
                Color c = rhs.GroupColor;
                if (c != null)
                    ring.PrimitiveColor = new Color(c.RGBA);
                else
                    ring.PrimitiveColor = new Color(255, 255, 255);

                LineStyle s = rhs.GroupLineStyle;
                if (s != null)
                    ring.EdgeStyle = s;
                else
                    ring.EdgeStyle = new BasicLine();
                ring.EdgeWidth = rhs.LineWidth;
                IEnumerator iter = rhs.enumerator();
                if (iter.MoveNext() == true)
                {
                    do
                    {
                        // Only children of exactly type RingLabelString are cloned across. The
                        // circle of rhs is not copied; this ring uses its own new circle.
                        if (iter.Current.GetType().Equals(typeof(RingLabelString)))
                        {
                            RingLabelString l = (RingLabelString)iter.Current;
                            if (l != null)
                                this.add(l.clone());
                        }
                    }
                    while (iter.MoveNext() == true);
                }
                // Copies the angle list from rhs, so each ring keeps its own label angles.
                labelLocationSet = new List<Angle>(rhs.getLabelLocations());
                _labelVisibility = rhs.LabelVisibility;
                // Unlike in the default constructor, the circle is added after the cloned labels.
                // placeLabels copes with either order because it first skips ahead to the first
                // label.
                this.add(ring);
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }
        public RingGroup()
        {
            _labelVisibility = false;
            try
            {
                this.add(ring = new WorldCircle());
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        public bool LabelVisibility
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Acts only on a real change. Every child, including the circle, gets the new
                // value, and then the circle's earlier visibility is restored, so only the labels
                // are affected.
                if (_labelVisibility != value)
                {
                    bool isVisible = ring.Visibility;
                    _labelVisibility = value;
                    var iter = this.enumerator();
                    while (iter.MoveNext()) iter.Current.Visibility = value;
                    ring.Visibility = isVisible;
                }
                GC.KeepAlive(this);
            }
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _labelVisibility;
            }
        }

        public void addLabelLocation(RingLabelString labelPrototype, Angle labelLocation)
        {
            // The angle and one clone of the prototype are appended together, which keeps the two
            // sequences aligned. The label is positioned only at the next Radius set or update
            // call.
            labelLocationSet.Add(labelLocation);
            this.add(labelPrototype.clone());
            GC.KeepAlive(this);
        }
        public void addLabelLocations(RingLabelString labelPrototype, List<Angle> labelLocation)
        {
            labelLocationSet.AddRange(labelLocation);
            // Adds one clone per angle, so three angles add three labels. An empty list adds
            // nothing.
            for (int j = labelLocation.Count; j > 0; j--)
            {
                this.add(labelPrototype.clone());
            }
            GC.KeepAlive(this);
        }
        public List<Angle> getLabelLocations()
        {
            // Returns the list itself, not a copy, so changes made through it alter the angles
            // that placeLabels uses.
            return labelLocationSet;
        }

        public void removeAllLabels()
        {
            // The circle is detached before clear and added back after it, so the circle survives
            // while every label and angle is removed.
            this.remove(ring);
            labelLocationSet.Clear();
            this.clear();
            this.add(ring);
        }

        public WorldDistance Radius 
        {
            set 
            {
                ring.Radius = value;
                // Labels move with each radius change. placeLabels reads the radius back from the
                // circle.
                placeLabels(value);
            }
            get 
            {
                WorldDistance dist = ring.Radius;
                GC.KeepAlive(this);
                return dist;
            }
        }
        public Color GroupColor
        {
            set
            {
                ring.PrimitiveColor = value;
                GC.KeepAlive(this);
            }
            get
            {
                Color tmp = (Color)ring.PrimitiveColor;
                GC.KeepAlive(this);
                return tmp;
            }
        }
        public LineStyle GroupLineStyle
        {
            get
            {
                LineStyle tmp = ring.EdgeStyle;
                GC.KeepAlive(this);
                return tmp;
            }
            set
            {
                ring.EdgeStyle = value;
                GC.KeepAlive(this);
            }
        }
        public uint LineWidth
        {
            get
            {
                uint tmp = ring.EdgeWidth;
                GC.KeepAlive(this);
                return tmp;
            }
            set
            {
                ring.EdgeWidth = value;
                GC.KeepAlive(this);
            }
        }

        public void update()
        {
            placeLabels(ring.Radius);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Virtual so a derived type can return a copy of its own type. RangeRingPresentation calls
        /// it for each ring it adds.
        /// </summary>
        public virtual RingGroup clone() //overridden in subclass
        {
            return new RingGroup(this);
        }

        private void placeLabels(WorldDistance radius)
        {
            // Advances to the first RingLabelString child, skipping the circle and any other type.
            // If there is no label, the iterator runs to the end of the children.
            var iter = this.enumerator();
            if (iter.MoveNext() == true)
            {
                while (!iter.Current.GetType().Equals(typeof(RingLabelString))
                        && iter.MoveNext() == true) ;
            }

            foreach (Angle a in labelLocationSet)
            {
                // An angle is used up even when the current child is not a label, and the iterator
                // moves only after a label is placed.
                if (iter.Current.GetType().Equals(typeof(RingLabelString)))
                {

                    RingLabelString l = (RingLabelString)iter.Current;
                    // Angles are measured clockwise from the +y axis. For a radius of 1000 m, 90
                    // degrees gives theta 0 and the position (1000, 0), and 0 degrees gives (0,
                    // 1000).
                    var theta = Math.PI / 2.0 - a.Radians;
                    double x = Radius.MeterValue * Math.Cos(theta);
                    double y = Radius.MeterValue * Math.Sin(theta);
                    l.Position = new CartesianPoint(new Meter(x), new Meter(y));
                    // Text is generated after Position is set because automatic alignment reads
                    // the label's position.
                    l.generateLabelText(Radius);
                    l.Visibility = _labelVisibility;
                    iter.MoveNext();
                }
            }
            GC.KeepAlive(this);
        }
    }


    public class RingLabelString : WorldString
    {
        /// <summary>
        /// A .NET numeric format applied to the radius in metres times unitType. With the default
        /// factor of 1.0, 1500 m becomes 1500.00 M in a culture that uses a dot as the decimal
        /// separator.
        /// </summary>
        protected string formatString = "0.00 M";
        /// <summary>
        /// Multiplier from metres to the displayed unit. For example, 0.001 with the format 0.00 km
        /// turns 1500 m into 1.50 km.
        /// </summary>
        protected double unitType = 1.0;

        public enum LabelAlignment
        {
            NoAutomaticAlignment = 0,
            AutoAlignmentOutside = 1,
            AutoAlignmentInside = 2
        };
        protected LabelAlignment labelAlignment = LabelAlignment.NoAutomaticAlignment;

        public RingLabelString(RingLabelString rhs)
        {
            try
            {
                // Font and colour are shared with rhs by reference. A missing font falls back to
                // Courier, and a missing colour to Color(255, 255, 255).
                FontStyle f = rhs.Font;
                if (f != null)
                    this.Font = f;
                else
                    this.Font = new BasicFont("Courier");
                this.FontSize = rhs.FontSize;
                Color c = rhs.PrimitiveColor;
                if (c != null)
                    this.PrimitiveColor = c;
                else
                    this.PrimitiveColor = new Color(255, 255, 255);
                this.HAlignment = rhs.HAlignment;
                this.VAlignment = rhs.VAlignment;
                this.Visibility = rhs.Visibility;
                formatString = rhs.formatString;
                unitType = rhs.unitType;
                labelAlignment = rhs.labelAlignment;
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }
        /// <summary>
        /// Only the field initialisers run here: format 0.00 M, factor 1.0 and no automatic
        /// alignment.
        /// </summary>
        public RingLabelString()
        {
        }

        public virtual void generateLabelText(WorldDistance radius)
        {
            // An empty format string clears the text instead of formatting the distance.
            if (formatString.Length > 0)
            {
                double dist = radius.MeterValue * unitType;
                var tmp = dist.ToString(formatString);
                this.Text = tmp;
            }
            else
            {
                this.Text = "";
            }

            if (labelAlignment != LabelAlignment.NoAutomaticAlignment)
            {

                double x = this.Position.X.MeterValue;
                double y = this.Position.Y.MeterValue;
                // Turns the position into a clockwise angle from +y in whole degrees, truncated
                // toward zero. (0, r) gives 0, (r, 0) gives 90 and (0, -r) gives 180. (-r, 0)
                // gives -90, which the next line wraps to 270.
                int labelQuadrant = (int)((Math.PI / 2.0 - Math.Atan2(y, x)) * 180 / Math.PI) % 360;
                if (labelQuadrant < 0)
                    labelQuadrant = labelQuadrant + 360;

                // Each quadrant picks a horizontal and vertical anchor pair. For example, a label
                // at 45 degrees gets Left and Top when aligned outside, and Right and Bottom when
                // aligned inside.
                switch (labelAlignment)
                {
                    case LabelAlignment.AutoAlignmentOutside:
                        {
                            if (labelQuadrant <= 90)
                            {
                                this.HAlignment = WorldString.HorizontalAlignment.Left;
                                this.VAlignment = WorldString.VerticalAlignment.Top;
                            }
                            else if (labelQuadrant <= 180)
                            {
                                this.HAlignment = WorldString.HorizontalAlignment.Left;
                                this.VAlignment = WorldString.VerticalAlignment.Bottom;
                            }
                            else if (labelQuadrant <= 270)
                            {
                                this.HAlignment = WorldString.HorizontalAlignment.Right;
                                this.VAlignment = WorldString.VerticalAlignment.Top;
                            }
                            else
                            {
                                this.HAlignment = WorldString.HorizontalAlignment.Right;
                                this.VAlignment = WorldString.VerticalAlignment.Bottom;
                            }
                            break;
                        }
                    case LabelAlignment.AutoAlignmentInside:
                        {
                            if (labelQuadrant <= 90)
                            {
                                this.HAlignment = WorldString.HorizontalAlignment.Right;
                                this.VAlignment = WorldString.VerticalAlignment.Bottom;
                            }
                            else if (labelQuadrant <= 180)
                            {
                                this.HAlignment = WorldString.HorizontalAlignment.Right;
                                this.VAlignment = WorldString.VerticalAlignment.Top;
                            }
                            else if (labelQuadrant <= 270)
                            {
                                this.HAlignment = WorldString.HorizontalAlignment.Left;
                                this.VAlignment = WorldString.VerticalAlignment.Top;
                            }
                            else
                            {
                                this.HAlignment = WorldString.HorizontalAlignment.Left;
                                this.VAlignment = WorldString.VerticalAlignment.Bottom;
                            }
                            break;
                        }
                }
                // On an exact axis one direction is overridden: 0 and 180 centre the text
                // horizontally, and 90 and 270 put it on the baseline. Because of truncation, 0.9
                // degrees also counts as 0.
                if ((labelQuadrant == 0) || (labelQuadrant == 180))
                {
                    this.HAlignment = WorldString.HorizontalAlignment.Center;
                }
                else if ((labelQuadrant == 90) || (labelQuadrant == 270))
                {
                    this.VAlignment = WorldString.VerticalAlignment.Baseline;
                }
            }
        }

        public string LabelFormatString
        {
            set
            {
                formatString = value;
            }
            get
            {

                return formatString;

            }

        }

        public double LabelUnitFactor
        {
            set
            {
                unitType = value;
            }
            get
            {
                return unitType;
            }
        }

        public LabelAlignment AutoAlignment
        {
            get
            {
                return labelAlignment;
            }
            set
            {
                labelAlignment = value;
            }
        }



        /// <summary>
        /// Copies through the copy constructor, so the clone shares its font and colour objects
        /// with this label.
        /// </summary>
        public virtual RingLabelString clone() //overridden in subclass
        {
            return new RingLabelString(this);
        }
    
    };

}
