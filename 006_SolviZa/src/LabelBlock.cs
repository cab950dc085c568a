/*
 * Places a label group at a polar offset from the group's origin, the anchor at (0, 0), and can
 * draw a two-point leader line from near that anchor to the label's outline. The offset is held as
 * an azimuth plus a non-negative pixel distance. XOffset and YOffset turn it back into rounded
 * screen coordinates, and setPolarCoordinates turns coordinates given through LabelBlockPosition
 * into it. Most setters store their value and then call updateLayout, which moves impl1 and
 * recomputes the line. MyAutoPositionedGroup feeds positions chosen by auto-positioning back
 * through LabelBlockPosition.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolviZa
{
  public class LabelBlock : ScreenGroup
  {
    // public enum
    public enum LeaderLineMode
    {
        Continuous = 0, // both anchor points slide continuously
        Fixed = 1  // one anchor point slides along with outline, and another remains fixed
    };

    // private attributes
    private Color _leaderLineColor;
    private BasicLine _leaderLineStyle;
    private Boolean _isLeaderLineVisible;
    private LeaderLineMode _mode;
    /// <summary>
    /// Both anchor counts stay at least 2, because Fixed-mode snapping divides by the count minus
    /// one.
    /// </summary>
    private uint _anchorsAlongWidth;
    private uint _anchorsAlongHeight;
    /// <summary>
    /// Gap in pixels kept around the anchor; the line starts where it leaves a square of this
    /// half-width centred on the anchor.
    /// </summary>
    private Int32 _clientOffset;
    /// <summary>
    /// Gap in pixels added on every side of the label extent; the line ends on this enlarged
    /// outline.
    /// </summary>
    private Int32 _labelOffset;

    private Azimuth _offsetAzimuth;
    private ScreenDistance _offsetDistance;
    /// <summary>
    /// Label outline relative to the label position, normalised by LabelExtent so that _upperLeft
    /// holds the smaller X and Y.
    /// </summary>
    private ScreenPoint _upperLeft;
    private ScreenPoint _lowerRight;

    private AutoPositionedScreenGroup impl1;  // auto-positioned group holding the label content
    private ScreenPolyline impl2;             // connecting line in implementation

    // constructor
    public LabelBlock()
    {
        _isLeaderLineVisible = false;
        _mode = LeaderLineMode.Continuous;
        _anchorsAlongWidth = 2;
        _anchorsAlongHeight = 2;
        _clientOffset = 0;
        _labelOffset = 0;
        _offsetDistance = new ScreenDistance();

        // The leader line is created only when LeaderLineVisibility is first set to true.
        impl2 = null;

        _offsetAzimuth = new Azimuth(new Angle());
        AutoPositionedScreenGroup temp= new MyAutoPositionedGroup();
  
        // impl1 becomes a child before any layout runs; MyAutoPositionedGroup relies on its Parent
        // being this LabelBlock.
        base.add(temp);
        impl1 = temp;
  
        _upperLeft = new ScreenPoint();
        _lowerRight = new ScreenPoint();

        _leaderLineColor = new Color();
        _leaderLineStyle = new BasicLine();
  }

    // public properties

    public Color LeaderLineColor
    {
        set 
        {
            // The colour is kept even when no line exists, so a line created later starts with it.
            _leaderLineColor = value;
            if (impl2 != null)
                impl2.PrimitiveColor = value;
            // GC.KeepAlive keeps this instance reachable up to this point, as in the other members
            // that call it.
            GC.KeepAlive(this);
        }

        get
        {
            return _leaderLineColor;
        }
    }

    public BasicLine LeaderLineStyle
    {
        get { return _leaderLineStyle; }
        set 
        { 
            _leaderLineStyle = value;
            if (impl2 != null)
                impl2.Style = value;
            GC.KeepAlive(this);
        }
    }

    public Boolean LeaderLineVisibility
    {
        set 
        {
            _isLeaderLineVisible = value;
            // Turning the line on creates it once with the stored style and colour, then lets
            // updateLayout decide whether it is actually shown.
            if (value == true)
            {
                if (impl2 == null)
                {
                    ScreenPolyline temp = new ScreenPolyline();
                    temp.Style = _leaderLineStyle;
                    temp.PrimitiveColor = _leaderLineColor;
                    this.add(temp);
                    impl2 = temp;
                }

                if (impl2 != null)
                    impl2.Visibility = _isLeaderLineVisible;

                updateLayout();
            }
            else
            {
                // Turning it off only hides the line; updateLayout skips all line work while the
                // flag is false, so the line keeps its last points.
                if (impl2 != null)
                    impl2.Visibility = false;
            }
        
        }

        // Marshals the Boolean as a single byte for native callers.
        [return: MarshalAs(UnmanagedType.U1)]
        get { return _isLeaderLineVisible; }
    }

    public ScreenDistance LeaderLineOffsetFromClient
    {
        set 
        {
            _clientOffset = value.PixelValue;
            updateLayout();
        }

        get
        {
            return new ScreenDistance(_clientOffset);
        }
    }

    public ScreenDistance LeaderLineOffsetFromBlock
    {
        set 
        {
            _labelOffset = value.PixelValue;
            updateLayout();
        }

        get
        {
            return new ScreenDistance(_labelOffset);
        }
    }

    public LeaderLineMode LineMode
    {
        set 
        {
            _mode = value;
            updateLayout();
        }

        get
        {
            return _mode;
        }
    }

    public uint AnchorPointsAlongWidth
    {
        set 
        {
            // Values below 2 are raised to 2, so 0 or 1 anchors act like 2, the two ends of the
            // edge.
            if (value >= 2)
                _anchorsAlongWidth = value;
            else
                _anchorsAlongWidth = 2;
            updateLayout();
        }

        get
        {
            return _anchorsAlongWidth;
        }
    }

    public uint AnchorPointsAlongHeight
    {
        set
        {
            if (value >= 2)
                _anchorsAlongHeight = value;
            else
                _anchorsAlongHeight = 2;
            updateLayout();
        }

        get
        {
            return _anchorsAlongHeight;
        }
    }

    public override ScreenPoint Position
    {
        // Assignments to Position are ignored; the label moves only through LabelBlockPosition,
        // the offset properties or auto-positioning.
        set {}
    }

    public ScreenPoint LabelBlockPosition
    {
        set
        {
            ScreenDistance temp_y = value.Y;
            ScreenDistance temp_x = value.X;
            setPolarCoordinates(temp_x, temp_y);
            updateLayout();
        }

        get
        {
            return new ScreenPoint(XOffset, YOffset);
        }
    }

    public ScreenDistance XOffset  // offset with respect to the anchor point
    {
        set 
        {
            // Keeps the current Y and derives the polar offset again from the new pair.
            LabelBlockPosition = new ScreenPoint(value, YOffset);
            updateLayout();
        }

        get
        {

            // Azimuth 0 points up and grows clockwise: x = sin(az) * d and YOffset uses y =
            // -cos(az) * d, so azimuth π/2 with distance 10 gives (10, 0).
            double offset = (Math.Sin(_offsetAzimuth.AngleValue.Radians) * _offsetDistance.PixelValue);

            double a;
            // Rounds half away from zero: 3.5 becomes 4 and -3.5 becomes -4 before the cast
            // truncates toward zero.
            if (offset < 0)
                a = (offset - 0.5);
            else
                a = (offset + 0.5);
            GC.KeepAlive(this);

            return new ScreenDistance((int)(a));
        
        }
     }

    public ScreenDistance YOffset  // offset with respect to the anchor point
    {
        set 
        {
            LabelBlockPosition = new ScreenPoint(XOffset, value);
            updateLayout();
        }
        
        get
        {

            // Negated so that a positive distance at azimuth 0 lands at negative Y, above the
            // anchor; rounding is the same as in XOffset.
            double offset = (Math.Cos(_offsetAzimuth.AngleValue.Radians) * -_offsetDistance.PixelValue);

            double a;
            if (offset < 0)
                a = (offset - 0.5);
            else
                a = (offset + 0.5);
            GC.KeepAlive(this);

            return new ScreenDistance((int)(a));
   
        }
    }
  
    public void setPolarOffset(Azimuth azimuth, ScreenDistance distance)
    {
        // Both values go through their property setters, so the distance is clamped at 0, and
        // updateLayout runs three times in total.
        AzimuthOffset = azimuth;
        DistanceOffset = distance;

        updateLayout();
    }
    
    public Azimuth AzimuthOffset 
    {
        get 
        {
            return _offsetAzimuth;
        }

        set 
        {
            _offsetAzimuth = value;
            updateLayout();
        }
    }

    public ScreenDistance DistanceOffset
    {
        set 
        {
            // Negative distances are stored as 0; at distance 0 the label sits on the anchor
            // whatever the azimuth.
            int dist = (value.PixelValue < 0) ? 0 : value.PixelValue;
 
            _offsetDistance = new ScreenDistance(dist);
            updateLayout();
        }

        get 
        {
            return _offsetDistance;
        }
    }

    public ScreenGroup LabelContent
    {
        set 
        {
            // impl1 is cleared first, so the group set here becomes its only child; the getter
            // casts impl1's front element back to ScreenGroup.
            impl1.clear();
            impl1.add(value);
            GC.KeepAlive(this);
        }

        get
        {
            ScreenGroup temp = (ScreenGroup)impl1.getFront();
            GC.KeepAlive(this);
            return temp;
        }
    }

    public ScreenExtent LabelExtent
    {
        set 
        {
            ScreenPoint p1 = value.FirstCorner;
            ScreenPoint p2 = value.SecondCorner;

            // Sorts the corners on each axis: corners (10,5) and (2,8) give an upper-left of (2,5)
            // and a lower-right of (10,8).
            if (p1.X > p2.X)
            {
                _upperLeft.X = p2.X;
                _lowerRight.X = p1.X;
            }
            else
            {
                _upperLeft.X = p1.X;
                _lowerRight.X = p2.X;
            }

            if (p1.Y > p2.Y)
            {
                _upperLeft.Y = p2.Y;
                _lowerRight.Y = p1.Y;
            }
            else
            {
                _upperLeft.Y = p1.Y;
                _lowerRight.Y = p2.Y;
            }
            updateLayout();
        }

        get
        {
            return new ScreenExtent(_upperLeft, _lowerRight);
        }
    }

    public ScreenExtent AutoPositionExtent
    {
        set 
        {
            impl1.Extent = value;
            GC.KeepAlive(this);
        }

        get
        {
            ScreenExtent extent = impl1.Extent;
            GC.KeepAlive(this);
            return extent;
        }

    }

    public PositionConstraint LabelConstraint
    {   
        set 
        {
            impl1.GroupConstraint = value;
            updateLayout();
        }

        get 
        {
            PositionConstraint temp = impl1.GroupConstraint;
            GC.KeepAlive(this);
            return temp;
        }
    }

    public Boolean AutoPositioningEnabled
    {
        set 
        {
            impl1.AutoPositioningEnabled = value;
            updateLayout();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        get 
        {
            Boolean temp = impl1.AutoPositioningEnabled;
            GC.KeepAlive(this);
            return temp;
        }
    }

    // updateLayout
    private void updateLayout()
    {
        // x1 and y1 are reused with swapped meanings: after the quadrant code, y1 holds the X and
        // x1 the Y of the line's end on the label outline, while (x, y) is its start near the
        // anchor.
        int curX, curY, x1 = 0, x2, x = 0, y = 0, x_diff;
        int y1 = 0, y2;

        ScreenDistance temp_os_x = XOffset;
        ScreenDistance temp_os_y = YOffset;
        ScreenPoint os_point = new ScreenPoint(temp_os_x, temp_os_y);  // (offset_x, offset_y);
        // impl1 is moved first, and its position is read back, so all later math uses what impl1
        // reports.
        impl1.Position = os_point;
        ScreenPoint os = impl1.Position;

        if (_isLeaderLineVisible == true)
        {
            int monvointi = _labelOffset;
            ScreenPoint addedOffs = new ScreenPoint(monvointi, monvointi);

            int clnt_offs = _clientOffset;
            ScreenPoint clientOffs = new ScreenPoint(clnt_offs, clnt_offs);

            // The outline is shifted by the label position and grown on each side by the label
            // offset plus the client offset; if that box covers the anchor, for example an outline
            // of (-5,-5)-(5,5) at (0,0), no line is drawn.
            if (new ScreenExtent(_upperLeft + os - addedOffs - clientOffs,
                                 _lowerRight + os + addedOffs + clientOffs).isPointContained(new ScreenPoint(0, 0)))
            {
                impl2.Visibility = false;
            }
            else
            {
                // Halving uses integer division, so a width of 9 adds 4 to the centre.
                int the_width = (_lowerRight.X.PixelValue - _upperLeft.X.PixelValue);
                int the_height = (_lowerRight.Y.PixelValue - _upperLeft.Y.PixelValue);

                double block_center_x = _upperLeft.X.PixelValue + os.X.PixelValue +
                    the_width / 2;
                double block_center_y = _upperLeft.Y.PixelValue + os.Y.PixelValue +
                    the_height / 2;

                double xdenom, ydenom;
                // A centre coordinate of 0 is replaced by 0.001 so that slope and the later
                // divisions by slope never divide by zero; a centre Y of 0 therefore takes the
                // ydenom >= 0 branches.
                if (block_center_x == 0)
                    xdenom = 0.001;
                else
                    xdenom = block_center_x;

                if (block_center_y == 0)
                    ydenom = 0.001;
                else
                    ydenom = block_center_y;

                ////////////////////////////////////////////////////////////////////////////
                x1 = (int)(_upperLeft.X.PixelValue) -
                    _labelOffset;
                // curX and x2 are the left and right edges, and labelY1 and y2 the top and bottom
                // edges, of the outline in anchor coordinates, each pushed out by _labelOffset.
                curX = (int)(os.X.PixelValue) + x1; // left
                x2 = _labelOffset + _lowerRight.X.PixelValue + os.X.PixelValue; // right

                int currentY1 = _upperLeft.Y.PixelValue - _labelOffset;
                int labelY1 = os.Y.PixelValue + currentY1; // upper

                int currentY2 = _lowerRight.Y.PixelValue + os.Y.PixelValue;
                y2 = _labelOffset + currentY2; // lower

                curY = labelY1;
                // The line runs from the anchor toward the label centre; slope is centre Y over
                // centre X, so every point on it satisfies y = x * slope.
                double slope = ydenom / xdenom;

                // For each quadrant of the label centre, the start is where the line leaves the
                // square of half-width _clientOffset, and the end is where it meets the top or
                // bottom edge facing the anchor, clamped to a side edge.
                if (xdenom >= 0)
                {
                    // Label up and right, with Y growing downward. Example: centre (10,-20) gives
                    // slope -2, and a client offset of 4 gives a start of (2,-4); with a left edge
                    // of 5 and a bottom of -15 the end is x = -15 / -2 = 7 (truncated) at y = -15,
                    // because 7 lies right of the left edge.
                    if (ydenom < 0)
                    {
                        y1 = _clientOffset;
                        y = -y1;
                        x = (int)(y / slope);
                        if (x > y1)
                        {
                            x = y1;
                            y = (int)(x * slope);
                        }

                        x1 = y2;
                        y1 = (int)(y2 / slope);
                        // If the bottom-edge crossing falls at or left of the left edge, the end
                        // moves to the left edge at y = left * slope.
                        if (y1 <= curX)
                        {
                            y1 = curX;
                            x1 = (int)(curX * slope);
                        }
                    }

                    // Label down and right: the start is at y = +_clientOffset, and the end is on
                    // the top edge, clamped to the left edge.
                    if (ydenom >= 0)
                    {
                        y1 = _clientOffset;
                        y = y1;
                        x = (int)(y / slope);
                        if (x > y1)
                        {
                            x = y1;
                            y = (int)(x * slope);
                        }

                        x1 = labelY1;
                        y1 = (int)(labelY1 / slope);
                        if (y1 <= curX)
                        {
                            y1 = curX;
                            x1 = (int)(curX * slope);
                        }

                    }
                }

                // Label to the left: the same steps mirrored, with the start clamped at x =
                // -_clientOffset and the end clamped to the right edge.
                if (xdenom < 0)
                {
                    if (ydenom >= 0)
                    {
                        y1 = _clientOffset;
                        y = y1;
                        x = (int)(y / slope);
                        if (x < -y1)
                        {
                            x = -y1;
                            y = (int)(x * slope);
                        }

                        x1 = labelY1;
                        y1 = (int)(labelY1 / slope);
                        if (y1 >= x2)
                        {
                            y1 = x2;
                            x1 = (int)(x2 * slope);
                        }

                    }

                    if (ydenom < 0)
                    {
                        x_diff = -_clientOffset;
                        y = x_diff;
                        x = (int)(y / slope);
                        if (x < x_diff)
                        {
                            x = x_diff;
                            y = (int)(x * slope);
                        }

                        x1 = y2;
                        y1 = (int)(y2 / slope);
                        if (y1 >= x2)
                        {
                            y1 = x2;
                            x1 = (int)(x2 * slope);
                        }
                    }
                }

                // Fixed mode snaps the end to one of several evenly spaced points on its edge: an
                // end on a side edge, whose Y is neither top nor bottom, snaps its Y among
                // _anchorsAlongHeight positions; otherwise its X snaps among _anchorsAlongWidth
                // positions.
                if (_mode == LeaderLineMode.Fixed)
                {
                    if (x1 != curY && x1 != y2)
                    {
                        // snap to the nearest anchor point along the height
                        uint anchors = _anchorsAlongHeight;
                        // The step is truncated: a top of -25, a bottom of -15 and 3 anchors give
                        // step 5 and candidates -25, -20 and -15, so an end Y of -22 snaps to -20.
                        int eachHeight = (int)((uint)(y2 - curY) / (anchors - 1));
                        int y_coord = curY;

                        x_diff = eachHeight + curY;
                        while (1 < anchors)
                        {
                            // The strict comparison keeps the earlier candidate on ties, so a
                            // point midway between two candidates snaps toward the top.
                            y_coord = Math.Abs(y_coord - x1) > Math.Abs(-x1 + x_diff) ? x_diff : y_coord;
                            x_diff += eachHeight;
                            --anchors;
                        }

                        x1 = y_coord;
                    }
                    else
                    {
                        uint anchors = _anchorsAlongWidth;
                        int eachWidth = ((int)((uint)(x2 - curX) / (anchors - 1)));

                        int x_coord = curX;
                        // y2 is reused here as the running candidate X; the bottom edge is not
                        // needed after this point.
                        y2 = eachWidth + curX;
                        while (1 < anchors)
                        {
                            // Ties keep the earlier candidate, the one nearer the left edge.
                            x_coord = Math.Abs(x_coord - y1) > Math.Abs(-y1 + y2) ? y2 : x_coord;
                            y2 += eachWidth;
                            --anchors;
                        }
                        y1 = x_coord;
                    }
                }

                ////////////////////////////////////////////////////////////////////////////
                List<ScreenPoint> points = new List<ScreenPoint>();
                points.Add(new ScreenPoint(x, y));
                points.Add(new ScreenPoint(y1, x1));
                impl2.setPoints(points);
                ////////////////////////////////////////////////////////////////////////////

                impl2.Visibility = true;
            }
        } // if (isLeaderLineVisible == true)

        GC.KeepAlive(this);
    } // void updateLayout() 

    /// <summary>
    /// Stores a Cartesian (x, y) as distance and azimuth: (3, 4) gives distance 5 and azimuth
    /// atan2(4, 3) + π/2, normalised into [0, 2π).
    /// </summary>
    private void setPolarCoordinates(ScreenDistance offsetX, ScreenDistance offsetY)
    {
        // this function sets the internal variables' values
        double angle_rad;
        ScreenDistance tempSD = new ScreenDistance();
        double tempA;

        double s = offsetX.PixelValue * offsetX.PixelValue;
        tempA = (Math.Sqrt(offsetY.PixelValue * offsetY.PixelValue + s));

        if (tempA < 0)
            tempSD = new ScreenDistance((int)(tempA - 0.5));
        else
            tempSD = new ScreenDistance((int)(tempA + 0.5));
        _offsetDistance = tempSD;

        ///////////////////////////////////////////////////////////
        if (tempSD.PixelValue != 0)
        {
            double x, y;
            x = offsetX.PixelValue;
            y = offsetY.PixelValue;
            // Adding π/2 maps straight up, (0, -10), to azimuth 0, matching the sin/cos convention
            // of XOffset and YOffset.
            angle_rad = Math.Atan2(y, x) + (Math.PI / 2);

            if (angle_rad < 0)
                do
                {
                    x = 2 * Math.PI;
                    angle_rad += x;
                }
                while (angle_rad < 0);

            if (angle_rad >= 2 * Math.PI)
                do
                {
                    angle_rad -= 2 * Math.PI;
                }
                while (angle_rad >= 2 * Math.PI);

            _offsetAzimuth.AngleValue = new Angle(angle_rad);
        }
        GC.KeepAlive(this);

    } // void setPolarCoordinates(int, int) 

  } // class LabelBlock 

} // namespace SolviZa

// MyAutoPositionedGroup
internal class MyAutoPositionedGroup : SolviZa.AutoPositionedScreenGroup
{
    public override void onAutoPositionNotify(SolviZa.ScreenPoint position)
    {
        // The cast fails if this group's parent is not a LabelBlock; the LabelBlock constructor is
        // what adds it.
        SolviZa.LabelBlock parent = (SolviZa.LabelBlock)Parent;

        SolviZa.ScreenPoint point = new SolviZa.ScreenPoint(position.X, position.Y);
        // Feeding the position through LabelBlockPosition stores it as the polar offset and runs
        // updateLayout again, which keeps the leader line in step with auto-positioning.
        parent.LabelBlockPosition = point;

        GC.KeepAlive(this);
    }

} // MyAutoPositionedGroup
