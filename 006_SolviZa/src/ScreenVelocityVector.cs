/*
 * Draws a two-point line from the origin whose direction is a heading and whose length grows with
 * speed: _unitDistance pixels stand for _unitSpeed, scaled by _timeInterval. update recomputes
 * only the end point, and the start stays a default ScreenPoint.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
  public class ScreenVelocityVector : ScreenPolyline
  {
    protected ScreenDistance _unitDistance;
    protected Speed _unitSpeed;
    protected long _timeInterval;

    public ScreenVelocityVector()
    {
        _unitDistance = new ScreenDistance(1);
        _unitSpeed = new MetersPerSecond(1);
        _timeInterval = 1;
        List<ScreenPoint> points = new List<ScreenPoint>();
        points.Add(new ScreenPoint());
        points.Add(new ScreenPoint());
        setPoints(points);

    }

    public Speed RatioSpeed
    {
        set
        {
            _unitSpeed = value;
            // Changing either ratio resets the interval to 1, so TimeInterval has to be set after
            // RatioSpeed and RatioDistance.
            _timeInterval = 1;
        }

        get
        {
            return _unitSpeed;
        }
    }

    public ScreenDistance RatioDistance
    {
        set
        {
            _unitDistance = value;
            _timeInterval = 1;
        }
        get
        {
            return _unitDistance;
        }
    }

    public long TimeInterval
    {
        set
        {
            _timeInterval = value;
        }
        get
        {
            return _timeInterval;
        }
    }

    public void update(Azimuth heading, Speed speed)
    {
        List<ScreenPoint> newPoints;

        double velo_val = speed.MetersPerSecondValue * _timeInterval;
        double velo_to_speed = (velo_val / _unitSpeed.MetersPerSecondValue);
        int length_x, length_y;
        // Example: 10 px per 1 m/s, an interval of 1 and 3 m/s at heading π/2 give 30 px and an
        // end point of (30, 0); heading 0 points up, toward negative Y.
        ScreenDistance pixels = _unitDistance * velo_to_speed;

        length_x = (int)(Math.Sin(heading.AngleValue.Radians) * pixels.PixelValue);
        length_y = (int)(Math.Cos(heading.AngleValue.Radians) * -pixels.PixelValue);

        newPoints = new List<ScreenPoint>();
        newPoints.Add(new ScreenPoint());
        newPoints.Add(new ScreenPoint(length_x, length_y));
        setPoints(newPoints);
    }

  } // class ScreenVelocityVector : ScreenPolyline
} // namespace
