/*
 * Builds and queries a latitude/longitude grid held as line objects in a 2D presentation layer.
 * The count-based and point-based createGridLines overloads each reduce their input to lists of
 * distinct radian values. They then call the angle-list overload, which clones a prototype line
 * per value, sets its endpoints from the two corners and adds it to the layer. The query members
 * walk the layer's enumerator and tell the two kinds of line apart only by geometry: equal
 * endpoint latitudes (within 1e-06 radians) mean a latitude line, equal longitudes a longitude
 * line. LongitudesAsSet must be set before creating lines, since it decides longitude ordering and
 * wrapping and is copied into each line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;


using System.Collections.Generic;
using System.Collections;

namespace SolviZa { 
public class GridPresentationLayer : PresentationLayer2D
{
    /// <summary>
    /// Backing flag for LongitudesAsSet, false from construction. When true, latitude lines keep
    /// the corners' longitude order, and the count-based overload may wrap longitude spacing across
    /// 2π.
    /// </summary>
    bool m_longitudesAsSet;
    public GridPresentationLayer() {
    m_longitudesAsSet = false;} 
    /// <summary>
    /// Adds one line per latitude value and one per longitude value without removing anything, so
    /// calling it twice leaves both sets of lines in the layer. The values are used as passed, with
    /// no sorting or duplicate check here.
    /// </summary>
    public  void createGridLines (GridLinePresentation latitudeLinePrototype, GridLinePresentation longitudeLinePrototype, GeoPoint firstCorner, GeoPoint secondCorner, List<Angle> latitudeVector, List<Angle> longitudeVector)
 { 
    LatLongPoint myFirstPoint;
    LatLongPoint mySecondPoint;
     Angle myFirstLatitude; 
     Angle mySecondLatitude; 
     Angle myFirstLongitude; 
     Angle mySecondLongitude;
     {
         // The corner values are split crosswise: mySecondLongitude holds the first corner's
         // longitude and myFirstLongitude the second's. The LongitudesAsSet branch below relies on
         // this to run each latitude line from the first corner's longitude to the second's.
         myFirstLatitude = firstCorner.Latitude;
mySecondLongitude = firstCorner.Longitude;
mySecondLatitude = secondCorner.Latitude;
myFirstLongitude = secondCorner.Longitude;
         // These two points are reassigned on every iteration of both loops and passed to
         // setPoints each time.
         myFirstPoint = new LatLongPoint();
         mySecondPoint = new LatLongPoint();
     }
     foreach( Angle current in latitudeVector)
     {
         Angle myFirst;
         Angle mySecond;
         // Without LongitudesAsSet the corner longitudes are ordered ascending, e.g. corner
         // longitudes 0.4 and 0.1 give a line from 0.1 to 0.4. With it, the order comes from the
         // corners, so a span such as 3.0 to -3.0 radians stays as given instead of being
         // reversed.
         if(!m_longitudesAsSet)
         {
             if (mySecondLongitude.Radians < myFirstLongitude.Radians) 
             myFirst = mySecondLongitude; 
             else
             myFirst = myFirstLongitude; 
             if (mySecondLongitude.Radians > myFirstLongitude.Radians)
             mySecond = mySecondLongitude;
             else
             mySecond = myFirstLongitude;

         }
         else
         {
             myFirst = mySecondLongitude;
             mySecond = myFirstLongitude;
         }
         // Each line is a clone of the prototype, and the prototype itself is never added; a null
         // clone is skipped and produces no line.
         GridLinePresentation p1 = latitudeLinePrototype.clone();
         if (p1 != null)
         {
             // The layer's mode flag is copied into each line when the line is created.
             p1.LongitudesAsSet = m_longitudesAsSet;
             myFirstPoint.Latitude = current;
             myFirstPoint.Longitude = myFirst;
             mySecondPoint.Latitude = current;
             mySecondPoint.Longitude = mySecond;
             p1.setPoints(myFirstPoint,mySecondPoint);
             this.add(p1);
         }
     }
     // Each value here becomes the shared longitude of both endpoints, giving a north-south
     // segment between the corners' latitudes.
     foreach(Angle latitude in longitudeVector)
     {
         Angle myFirst;
         Angle mySecond;
         // Latitude ends are always ordered ascending, whatever LongitudesAsSet says.
         if(myFirstLatitude.Radians < mySecondLatitude.Radians)
             myFirst = myFirstLatitude;
         else
             myFirst = mySecondLatitude;
         if(myFirstLatitude.Radians > mySecondLatitude.Radians)
             mySecond = myFirstLatitude;
         else
             mySecond = mySecondLatitude;
         GridLinePresentation myLongitudeLLP = longitudeLinePrototype.clone();
         if (myLongitudeLLP != null)
         {
             myLongitudeLLP.LongitudesAsSet = m_longitudesAsSet;
             myFirstPoint.Latitude = myFirst;
             myFirstPoint.Longitude = latitude;
             mySecondPoint.Latitude = mySecond;
             mySecondPoint.Longitude = latitude;
             myLongitudeLLP.setPoints(myFirstPoint, mySecondPoint);
             this.add(myLongitudeLLP);
         }
     }
    }
    /// <summary>
    /// Spaces the requested number of lines evenly between the corners, including both corner
    /// values, then delegates to the angle-list overload. A count of zero adds no lines of that
    /// kind, and a count of one places a single line at the midpoint.
    /// </summary>
    public  void createGridLines (GridLinePresentation latitudeLinePrototype, GridLinePresentation longitudeLinePrototype, GeoPoint firstCorner, GeoPoint secondCorner, UInt32 numberOfLatitudeLines, UInt32 numberOfLongitudeLines)
 { 
List<double> myLongitudePrecisionList;
List<double> myLatitudePrecisionList;
myLatitudePrecisionList = new List<double >();
myLongitudePrecisionList = new List<double >();
    double myLongitudeSpacing;
double myLatitudeSpacing;
    uint index;
    Angle firstLat = firstCorner.Latitude;
Angle myFirstLong = firstCorner.Longitude;
Angle  cornerFirstLat = secondCorner.Latitude;
Angle myCornerFirstLong = secondCorner.Longitude;
List<Angle> myLatitudeAngleList;
List<Angle> myLongitudeAngleList;
if (numberOfLatitudeLines > 0)
{
    if (numberOfLatitudeLines > 1)
    {
        // Example: corner latitudes 0 and 1 radian with three lines give spacing 0.5 and values 0,
        // 0.5 and 1.
        myLatitudeSpacing = ( cornerFirstLat.Radians - firstLat.Radians ) / (numberOfLatitudeLines - 1);
        for (index = 0; index < numberOfLatitudeLines; index += 1)
        {
            double currentSpacing = index * myLatitudeSpacing;
            // Only exactly equal doubles are dropped, so identical corner latitudes (spacing 0)
            // collapse all requested lines into one.
            if (!myLatitudePrecisionList.Contains (firstLat.Radians + currentSpacing))
                {
                    myLatitudePrecisionList.Add (firstLat.Radians + currentSpacing);
                }
        }
    }
    else
    {
        if (numberOfLatitudeLines == 1)
        {
            // A single line sits halfway between the corners, e.g. corners 0.2 and 0.6 give 0.4.
            myLatitudeSpacing = ( cornerFirstLat.Radians - firstLat.Radians ) * 0.5;
            if (!myLatitudePrecisionList.Contains (firstLat.Radians + myLatitudeSpacing))
            {
                myLatitudePrecisionList.Add (firstLat.Radians + myLatitudeSpacing);
            }
        }
    }
}
if (numberOfLongitudeLines > 0)
{
    if (numberOfLongitudeLines > 1)
    {
        // In LongitudesAsSet mode, when the Angle comparison puts the first corner's longitude
        // above the second's, the span is taken eastward across the wrap by adding 2π. Example:
        // corners 3.0 and -3.0 radians give a span of about 0.283, so two lines land at 3.0 and
        // about 3.283. The values are not brought back into range here.
        if (m_longitudesAsSet && myFirstLong > myCornerFirstLong)
        {
            myLongitudeSpacing =
                (myCornerFirstLong.Radians + 2*System.Math.PI - myFirstLong.Radians) /
                (numberOfLongitudeLines - 1);
        }
        else
        {
            // Otherwise the span is the plain difference. It is negative when the second corner is
            // smaller, so the values descend from the first corner until the sort below reorders
            // them.
            myLongitudeSpacing =
                (myCornerFirstLong.Radians - myFirstLong.Radians) /
                (numberOfLongitudeLines - 1);
        }
        for (index = 0; index < numberOfLongitudeLines; index += 1)
        {
            double currentLongitudeSpacing = index * myLongitudeSpacing;
            if(!myLongitudePrecisionList.Contains(myFirstLong.Radians + currentLongitudeSpacing))
                {
                    myLongitudePrecisionList.Add(myFirstLong.Radians + currentLongitudeSpacing);
                }
        }
    }
    else
    {
        if (numberOfLongitudeLines == 1)
        {
            // The single-line case takes the midpoint of the same wrapped or plain span.
            if (m_longitudesAsSet && myFirstLong > myCornerFirstLong)
            {
                myLongitudeSpacing =
                    (myCornerFirstLong.Radians + 2*System.Math.PI - myFirstLong.Radians)  * 0.5;
            }
            else
            {
                myLongitudeSpacing =
                    (myCornerFirstLong.Radians - myFirstLong.Radians) * 0.5;
            }
            if (!myLongitudePrecisionList.Contains(myFirstLong.Radians + myLongitudeSpacing))
                {
                    myLongitudePrecisionList.Add(myFirstLong.Radians + myLongitudeSpacing);
                }
        }
    }
}
// Sorting puts both lists in ascending radian order before they are converted to Angle objects.
myLatitudePrecisionList.Sort();
myLongitudePrecisionList.Sort();
myLongitudeAngleList = new List<Angle>();
myLatitudeAngleList = new List<Angle>();
foreach(double d in myLatitudePrecisionList)
{
    myLatitudeAngleList.Add(new Angle(d));
}
foreach(double d in myLongitudePrecisionList)
{
    myLongitudeAngleList.Add(new Angle(d));
}
// The original corners are passed on, so line endpoints still come from them rather than from the
// computed values.
createGridLines(latitudeLinePrototype, longitudeLinePrototype, firstCorner, secondCorner, myLatitudeAngleList, myLongitudeAngleList);
    }
    /// <summary>
    /// Derives grid values from sample points: every distinct latitude and every distinct longitude
    /// among them becomes one line, kept in order of first appearance and not sorted. Example:
    /// points (0.1,0.5), (0.1,0.7) and (0.3,0.5) give latitudes 0.1 and 0.3 and longitudes 0.5 and
    /// 0.7.
    /// </summary>
    public  void createGridLines (GridLinePresentation latitudeLinePrototype, GridLinePresentation longitudeLinePrototype, GeoPoint firstCorner, GeoPoint secondCorner,  List<GeoPoint > gridPoints)
 { 
// An empty point list adds no lines.
if(gridPoints.Count > 0)
{
List<double> myLongitudePrecisionList;
List<double> myLatitudePrecisionList;
myLatitudePrecisionList = new List<double >();
myLongitudePrecisionList = new List<double >();

List<Angle> myLatitudeAngleList;
List<Angle> myLongitudeAngleList;
myLongitudeAngleList = new List<Angle>();
myLatitudeAngleList = new List<Angle>();

GeoPoint currentPoint;
// Each selector returns either the latitude or the longitude of a point, depending on the code it
// was built with.
GeoPointSelector LatSelector = new GeoPointSelector(GeoPointSelector.LatitudeSelect);
GeoPointSelector LongSelector = new GeoPointSelector(GeoPointSelector.LongitudeSelect);
foreach(GeoPoint current in gridPoints)
{
currentPoint = current;
double lat = LatSelector.select(currentPoint).Radians;
// Duplicates are detected by exact double equality on the radian value.
if(!myLatitudePrecisionList.Contains(lat))
    myLatitudePrecisionList.Add(lat);
double longit = LongSelector.select(currentPoint).Radians;
if(!myLongitudePrecisionList.Contains(longit))
    myLongitudePrecisionList.Add(longit);

}

foreach(double d in myLatitudePrecisionList)
{ 
   myLatitudeAngleList.Add(new Angle(d));
}
foreach(double d in myLongitudePrecisionList)
{
    myLongitudeAngleList.Add(new Angle(d));
}
createGridLines(latitudeLinePrototype, longitudeLinePrototype, firstCorner, secondCorner, myLatitudeAngleList, myLongitudeAngleList);
}
else
	 System.GC.KeepAlive(this);
}
    /// <summary>
    /// Reconstructs the grid's bounds from the first latitude line and the first longitude line
    /// found in layer order. Longitudes come from the latitude line's endpoints and latitudes from
    /// the longitude line's. Returns null when the layer is empty or holds no line of one of the
    /// two kinds.
    /// </summary>
    public  GeoExtent Extent  { get  { 
Boolean latFound = false;
Boolean longFound = false;
Angle myFirstLatitude = null;
Angle mySecondLatitude = null;
Angle myFirstLongitude = null;
Angle mySecondLongitude = null;
IEnumerator<DisplayObject> myIter = enumerator();
if (myIter.MoveNext())
{
    // Stops as soon as both kinds have been seen or the enumerator runs out. Each item is cast to
    // GridLinePresentation, so the layer is expected to hold only grid lines; null entries are
    // skipped.
    while(!latFound || !longFound)
    {
        GridLinePresentation current = (GridLinePresentation) myIter.Current;
        if(current != null)
        {
                GeoPoint firstPoint =
                   current.FirstPoint;
                GeoPoint secondPoint =
                   current.SecondPoint;
                // A line whose endpoints have equal latitude within 1e-06 radians supplies the
                // longitude span; a zero-length line can satisfy both tests at once.
                if ((Math.Abs((firstPoint.Latitude.Radians -
                                  secondPoint.Latitude.Radians)) < 1e-06)
                    && !longFound)
                {
                    myFirstLongitude = firstPoint.Longitude;
                    mySecondLongitude = secondPoint.Longitude;
                    longFound = true;
                }
                if ((Math.Abs((firstPoint.Longitude.Radians - secondPoint.Longitude.Radians))
                      < 1e-06) && !latFound)
                {
                    myFirstLatitude = firstPoint.Latitude;
                    mySecondLatitude = secondPoint.Latitude;
                    latFound = true;
                }
        }

        if(!myIter.MoveNext())
            break;

    }
    if (latFound && longFound)
    {
        // The extent's corners follow the endpoint order of the chosen lines, not an ascending
        // order.
        LatLongPoint extent1 = new LatLongPoint(myFirstLatitude, myFirstLongitude);
        LatLongPoint extent2 = new LatLongPoint(mySecondLatitude, mySecondLongitude);
        System.GC.KeepAlive(this);
        return new GeoExtent(extent1, extent2);
       
    }
}
return null; 
} }
    /// <summary>
    /// Builds points by pairing the i-th latitude line with the i-th longitude line in layer order,
    /// rather than forming every crossing. Once the shorter list ends, each remaining value of the
    /// longer list is paired with the last value of the shorter one. Example: two latitudes and
    /// three longitudes yield (lat0,lon0), (lat1,lon1) and (lat1,lon2).
    /// </summary>
    public  List<GeoPoint > getIntersectionPoints ()  { 
    uint myLongitudeLongLength;
    uint myLatitudeLength;
    List<GeoPoint> myPoints = new List<GeoPoint>();
    uint currentIndex;

    List<Angle> myLongitudes;
    List<Angle> myLatitudes;
    myLatitudes = new List<Angle>();
    myLongitudes = new List<Angle>();
    LatLongPoint myPoint;
    LatLongPoint myPoint1;
    LatLongPoint myPoint2;
{
IEnumerator<DisplayObject> myIter = enumerator();
if (myIter.MoveNext())
{
    do
    {
        GridLinePresentation current = (GridLinePresentation) myIter.Current;
        if(current != null)
        {
            GeoPoint firstPoint =
               current.FirstPoint;
            GeoPoint secondPoint =
               current.SecondPoint;
            {
                // A line is tested as a latitude line first, and only if its latitudes differ is
                // it tested as a longitude line. A zero-length line is therefore listed once, as a
                // latitude.
                if (Math.Abs((firstPoint.Latitude.Radians - secondPoint.Latitude.Radians)) <
                    1e-06)
                {
                    Angle myLat = firstPoint.Latitude;
                    myLatitudes.Add(myLat);
                }
                else
                {
                    if (Math.Abs((firstPoint.Longitude.Radians - secondPoint.Longitude.Radians))
                        < 1e-06)
                    {
                        Angle myLong = firstPoint.Longitude;
                        myLongitudes.Add(myLong);
                    }
                }
            }
        }
    } while (myIter.MoveNext());
}
}
myLatitudeLength = (UInt32) myLatitudes.Count;
myLongitudeLongLength = (UInt32)myLongitudes.Count;
for (currentIndex = 0; currentIndex < myLatitudeLength && currentIndex < myLongitudeLongLength; currentIndex += 1)
{
myPoint  = new LatLongPoint ();
myPoint .Latitude = myLatitudes[(int)currentIndex];
myPoint .Longitude = myLongitudes[(int)currentIndex];
myPoints.Add(myPoint);
// Leaves the pairing loop after the last latitude; the loop condition already covers the longitude
// bound.
if(currentIndex+1 >= myLatitudeLength)
break;
}
if(myLatitudeLength < myLongitudeLongLength)
{
    for (uint i = myLatitudeLength; i < myLongitudeLongLength; i += 1)
    {
        myPoint1 = new LatLongPoint();
        // With no latitude lines at all, Latitude is left as the new point's default and only the
        // longitude is set.
        if (myLatitudeLength > 0)
            myPoint1.Latitude = myLatitudes[(int)myLatitudeLength - 1];
        myPoint1.Longitude = myLongitudes[(int)i];
        myPoints.Add(myPoint1);
    }
}
else
{
    if(myLatitudeLength > myLongitudeLongLength)
    {
        for (UInt32 i = myLongitudeLongLength; i < myLatitudeLength; i += 1)
        {
            myPoint2 = new LatLongPoint();
            myPoint2.Latitude = myLatitudes[(int)i];
            // Likewise, with no longitude lines the point keeps its default longitude.
            if (myLongitudeLongLength > 0)
                myPoint2.Longitude = myLongitudes[(int)myLongitudeLongLength - 1];
            myPoints.Add(myPoint2);
        }
    }
}
System.GC.KeepAlive(this);
return myPoints; 
} 
/// <summary>
/// Counts lines whose endpoints share a latitude within 1e-06 radians; the count is zero for an
/// empty layer.
/// </summary>
public  uint NumberOfLatitudeLines { get  { IEnumerator<DisplayObject> myIter = enumerator();
{
    uint myCount = 0;
    if (myIter.MoveNext())
    {
        do
        {
            GridLinePresentation current = (GridLinePresentation) myIter.Current;
            if(current != null)
            {
                {
                    GeoPoint firstPoint = current.FirstPoint;
                    GeoPoint secondPoint = current.SecondPoint;
                    if (Math.Abs((firstPoint.Latitude.Radians - secondPoint.Latitude.Radians)) <
                        1e-06)
                    {
                        myCount += 1;
                    }
                }
            }
        } while (myIter.MoveNext());
    }
    {
	 System.GC.KeepAlive(this);
	 return myCount; 
     }
}
} }
    /// <summary>
    /// Counts lines whose endpoints share a longitude within the same tolerance; a zero-length line
    /// is counted both here and in NumberOfLatitudeLines.
    /// </summary>
    public  uint NumberOfLongitudeLines { get  { IEnumerator<DisplayObject> myIter = enumerator();
{
    uint myCount = 0;
    if (myIter.MoveNext())
    {
        do
        {
            GridLinePresentation current = (GridLinePresentation) myIter.Current;
            if(current != null)
            {
                {
                    GeoPoint firstPoint = current.FirstPoint;
                    GeoPoint secondPoint = current.SecondPoint;
                    if (Math.Abs((firstPoint.Longitude.Radians - secondPoint.Longitude.Radians)) <
                        1e-06)
                    {
                        myCount += 1;
                    }
                }
            }
        } while (myIter.MoveNext());
    }
    {
	System.GC.KeepAlive(this);
	return myCount;
     }
} }
}
    /// <summary>
    /// Returns the latitude of each latitude line in layer order, with duplicates kept and no
    /// sorting.
    /// </summary>
    public  List<Angle> getLatitudes ()  { 
    List<Angle> myLatitudes = new List<Angle>(); 
IEnumerator<DisplayObject> myIter = enumerator();
    if (myIter.MoveNext())
    {
        do
        {
            GridLinePresentation current = (GridLinePresentation)myIter.Current;
            if(current != null)
            {
                GeoPoint firstPoint = current.FirstPoint;
                GeoPoint secondPoint = current.SecondPoint;
                if (Math.Abs((firstPoint.Latitude.Radians - secondPoint.Latitude.Radians)) <
                    1e-06)
                {
                    myLatitudes.Add(firstPoint.Latitude);
                }
            }
        } while (myIter.MoveNext());
    }
	System.GC.KeepAlive(this);
	return myLatitudes; 
}
    /// <summary>
    /// Returns the longitude of each longitude line in layer order, duplicates kept and unsorted.
    /// </summary>
    public  List<Angle > getLongitudes ()  { 
List<Angle> myLongitudes = new List<Angle>();
IEnumerator<DisplayObject> myIter = enumerator();
    if (myIter.MoveNext())
    {
        do
        {
            GridLinePresentation current = (GridLinePresentation) myIter.Current;
            if(current != null)
            {
                {
                    GeoPoint firstPoint = current.FirstPoint;
                    GeoPoint secondPoint = current.SecondPoint;
                    if (Math.Abs((firstPoint.Longitude.Radians - secondPoint.Longitude.Radians)) <
                        1e-06)
                    {
                        myLongitudes.Add(firstPoint.Longitude);
                    }
                }
            }
        } while (myIter.MoveNext());
    }
	System.GC.KeepAlive(this);
	return myLongitudes;
}
    /// <summary>
    /// Hides the base property with new and forwards both accessors to it; MarshalAs U1 makes the
    /// value marshal as a one-byte boolean for interop.
    /// </summary>
    public new Boolean Visibility { [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
           return base.Visibility;
        }
    [param: MarshalAs( UnmanagedType.U1 )]
        set
        {
           base.Visibility = value;
        }
    }
    /// <summary>
    /// Only lines created after a change pick up the new value, because the flag is copied into
    /// lines at creation and updateGrid does not touch it.
    /// </summary>
    public Boolean LongitudesAsSet { [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
           return m_longitudesAsSet;
        }
    [param: MarshalAs( UnmanagedType.U1 )]
        set
        {
           m_longitudesAsSet = value;
        }
    }

    /// <summary>
    /// Asks every non-null line in the layer to refresh its label.
    /// </summary>
    public void updateGrid()
    {
        IEnumerator<DisplayObject> myIter = enumerator();
        if (myIter.MoveNext())
        {
            do
            {
                GridLinePresentation gridLine = (GridLinePresentation)myIter.Current;
                if(gridLine !=null)
                    gridLine.updateLabel();

            } while (myIter.MoveNext());
        }
       System.GC.KeepAlive(this);
    }

    /// <summary>
    /// Empties the layer through the base clear(); the LongitudesAsSet flag is left as it is.
    /// </summary>
    public  void removeAllLines ()  { 
clear(); 
} 
}
}
/// <summary>
/// Picks one coordinate of a GeoPoint according to a code fixed at construction.
/// </summary>
class GeoPointSelector
{
    // Constructor
    public GeoPointSelector(int select)
    {
        _select = select;
    }

    // Methods
    public SolviZa.Angle select(SolviZa.GeoPoint point)
    {
        // Each call also stores both coordinates of the point in the public fields, overwriting
        // the values from the previous call.
        latitude = point.Latitude;
        longitude = point.Longitude;
        // Any code other than LatitudeSelect returns the longitude.
        if (_select == LatitudeSelect)
            return latitude;
        else
            return longitude;
    }

    // Static Fields
    public static int LatitudeSelect = 0;
    public static int LongitudeSelect = 1;

    // Fields
    public int _select;
    public SolviZa.Angle latitude;
    public SolviZa.Angle longitude;
}
