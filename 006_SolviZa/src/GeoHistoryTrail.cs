/*
 * Keeps a marker's point list as a bounded history that holds only the newest maximumHistories
 * points. Lowering MaximumHistory trims the oldest points at once, and setPoints drops the oldest
 * surplus before storing. append reads the list, adds a point and writes it back through that same
 * setPoints, so the limit applies there too. With a limit of 0, append and the Point setter do
 * nothing.
 */
using System.Collections.Generic;

namespace SolviZa
{
  public class GeoHistoryTrail : GeoMarker
  {
    /// <summary>
    /// Stays 0 until MaximumHistory is set, so a new trail stores no points.
    /// </summary>
    protected uint maximumHistories;

    public GeoHistoryTrail()
    {
        maximumHistories = 0;
    }

    public uint MaximumHistory
    {
        get { return  maximumHistories;}
        set 
        {
            if (maximumHistories > value)
            {
                int i;
                List<GeoPoint> temp = getPoints();
                // Example: 5 stored points and a new limit of 2 give i = 3, so indices 3 and 4 are
                // kept; if no more points are stored than the new limit, the list is left as it
                // is.
                i = temp.Count - (int)value;
                if (i > 0)
                {
                    List<GeoPoint> points = new List<GeoPoint>();
                    for (uint n = value; n > 0; --n)
                    {
                        points.Add(temp[i]);
                        ++i;
                    }
                    base.setPoints(points);
                }
            }
            maximumHistories = value; 
        }
    }

    public new GeoPoint Point
    {
        set { if (maximumHistories > 0) base.Point = value; }
    }

    public new void setPoints(List<GeoPoint> points)
    {
        uint pointCnt = (uint)points.Count;
        if (maximumHistories >= pointCnt)
            base.setPoints(points);
        else
        {
            List<GeoPoint> historyPoints = new List<GeoPoint>();

            uint maximum = maximumHistories;
            // Keeps the tail: 5 points with a limit of 3 start at index 2 and copy indices 2 to 4.
            int i = (int)(pointCnt - maximum);
            for (uint n = 0; n < maximum; ++n)
            {
                historyPoints.Add(points[i]);
                i++;
            }
            base.setPoints(historyPoints);
        }
    }

    // getPoints
    public new List<GeoPoint> getPoints()
    {
        return base.getPoints();
    }

    // append
    public void append(GeoPoint point)
    {
        if (maximumHistories > 0)
        {
            List<GeoPoint> points = getPoints();
            points.Add(point);
            setPoints(points);
        }
    }
  } // class GeoHistoryTrail : GeoMarker
} // namespace SolviZa
