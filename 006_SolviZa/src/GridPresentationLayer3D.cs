/*
 * Builds and queries a latitude/longitude grid of GridLinePresentation3D objects in a 3D
 * presentation layer. The evenly spaced and point-derived createGridLines overloads turn their
 * input into lists of distinct radian values. They then call the angle-list overload, which clones
 * one prototype per value, gives it endpoints from the two corners and adds it to the layer.
 * Extent, the line counts and the getters classify existing lines by whether their endpoints match
 * in latitude or in longitude within 1e-06 radians. Choose LongitudesAsSet before creating lines,
 * since it steers longitude ordering and wrapping and is stamped onto each line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;


using System.Collections.Generic;
using System.Collections;

namespace SolviZa { 
public class GridPresentationLayer3D : PresentationLayer3D
{
    /// <summary>
    /// Backs LongitudesAsSet and starts false; it is read by the creation overloads and copied into
    /// each line they make.
    /// </summary>
    bool m_longitudesAsSet;
    public GridPresentationLayer3D() {
    m_longitudesAsSet = false;} 
    /// <summary>
    /// Appends one line per supplied latitude and per supplied longitude without clearing existing
    /// lines; the values are used in the order given.
    /// </summary>
    public  void createGridLines (GridLinePresentation3D latitudeLinePrototype, GridLinePresentation3D longitudeLinePrototype, GeoPoint firstCorner, GeoPoint secondCorner, List<Angle> latitudeVector, List<Angle> longitudeVector)
 { 
    LatLongPoint myFirstPoint;
    LatLongPoint mySecondPoint;
     Angle myFirstLatitude; 
     Angle mySecondLatitude; 
     Angle myFirstLongitude; 
     Angle mySecondLongitude;
     {
         // Corner fields are assigned crosswise: mySecondLongitude gets the first corner's
         // longitude and myFirstLongitude the second's. In LongitudesAsSet mode this makes each
         // latitude line start at the first corner.
         myFirstLatitude = firstCorner.Latitude;
mySecondLongitude = firstCorner.Longitude;
mySecondLatitude = secondCorner.Latitude;
myFirstLongitude = secondCorner.Longitude;
         // Both endpoint objects are overwritten and handed to setPoints on every pass of both
         // loops.
         myFirstPoint = new LatLongPoint();
         mySecondPoint = new LatLongPoint();
     }
     foreach( Angle current in latitudeVector)
     {
         Angle myFirst;
         Angle mySecond;
         // Longitudes are put in ascending order, except in LongitudesAsSet mode, where each line
         // runs from the first corner's longitude to the second's so a wrapped span is kept.
         if (m_longitudesAsSet || mySecondLongitude.Radians < myFirstLongitude.Radians)
             myFirst = mySecondLongitude;
         else
             myFirst = myFirstLongitude;
         // Example: with the first corner at longitude 1.2 and the second at 0.5, the ends become
         // 0.5 then 1.2 outside LongitudesAsSet, but stay 1.2 then 0.5 inside it.
         if (!m_longitudesAsSet && mySecondLongitude.Radians > myFirstLongitude.Radians)
             mySecond = mySecondLongitude;
         else
             mySecond = myFirstLongitude;
         // Each added line is a clone; the prototype itself is not added to the layer.
         GridLinePresentation3D p1 = latitudeLinePrototype.clone();
         p1.LongitudesAsSet = m_longitudesAsSet; 
	    myFirstPoint.Latitude = current;
         myFirstPoint.Longitude = myFirst;
         mySecondPoint.Latitude = current;
         mySecondPoint.Longitude = mySecond;
         p1.setPoints(myFirstPoint,mySecondPoint);
         this.add(p1);
     }
     // Each value becomes the longitude of both endpoints, so the line runs north-south between
     // the two corner latitudes, lower one first whatever the mode flag says.
     foreach(Angle latitude in longitudeVector)
     {
         Angle myFirst;
         Angle mySecond;
         if(myFirstLatitude.Radians < mySecondLatitude.Radians)
             myFirst = myFirstLatitude;
         else
             myFirst = mySecondLatitude;
         if(myFirstLatitude.Radians > mySecondLatitude.Radians)
             mySecond = myFirstLatitude;
         else
             mySecond = mySecondLatitude;
         GridLinePresentation3D myLongitudeLLP = longitudeLinePrototype.clone();
         myLongitudeLLP.LongitudesAsSet = m_longitudesAsSet; 
	    myFirstPoint.Latitude = myFirst;
         myFirstPoint.Longitude = latitude;
         mySecondPoint.Latitude = mySecond;
         mySecondPoint.Longitude = latitude;
         myLongitudeLLP.setPoints(myFirstPoint, mySecondPoint);
         this.add(myLongitudeLLP);
     }
    }
    /// <summary>
    /// Lays out the requested counts evenly from the first corner's value to the second's, both
    /// ends included, and passes the results to the angle-list overload. Zero lines of a kind adds
    /// none, and one line goes to the midpoint.
    /// </summary>
    public  void createGridLines (GridLinePresentation3D latitudeLinePrototype, GridLinePresentation3D longitudeLinePrototype, GeoPoint firstCorner, GeoPoint secondCorner, UInt32 numberOfLatitudeLines, UInt32 numberOfLongitudeLines)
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
        // Example: corner latitudes -0.4 and 0.4 with five lines give spacing 0.2 and values -0.4,
        // -0.2, 0, 0.2 and 0.4, up to floating-point rounding.
        myLatitudeSpacing = ( cornerFirstLat.Radians - firstLat.Radians ) / (numberOfLatitudeLines - 1);
        for (index = 0; index < numberOfLatitudeLines; index += 1)
        {
            double currentSpacing = index * myLatitudeSpacing;
            // Because the check uses exact equality, equal corner latitudes give spacing 0 and a
            // single line however many were requested, while near-equal values from rounding are
            // all kept.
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
            // Midpoint case, e.g. corners 0 and 1 radian give one line at 0.5.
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
        // When LongitudesAsSet is on and the Angle comparison finds the first corner's longitude
        // above the second's, 2π is added so the span crosses the wrap eastward. Example: corners
        // 2.8 and -2.8 radians with three lines give a span near 0.683 and spacing near 0.342. The
        // values run up to about 3.483 and are not normalized here.
        if (m_longitudesAsSet && myFirstLong > myCornerFirstLong)
        {
            myLongitudeSpacing =
                (myCornerFirstLong.Radians + 2*System.Math.PI - myFirstLong.Radians) /
                (numberOfLongitudeLines - 1);
        }
        else
        {
            // In the plain case the difference keeps its sign, so a second corner below the first
            // yields descending values, which the sort then reverses.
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
            // The one-line case uses half of the same wrapped or plain span.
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
// The sorted lists go to the angle-list overload, which reorders the longitude ends of each
// latitude line again unless LongitudesAsSet is on.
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
// The corners are forwarded unchanged and still set the endpoints of every line.
createGridLines(latitudeLinePrototype, longitudeLinePrototype, firstCorner, secondCorner, myLatitudeAngleList, myLongitudeAngleList);
    }
    /// <summary>
    /// Collects each distinct latitude and longitude from the sample points, in first-seen order
    /// without sorting, and draws one line per value; an empty list adds nothing. Example: points
    /// at (0.2,1.0) and (0.2,1.4) produce one latitude line at 0.2 and longitude lines at 1.0 and
    /// 1.4.
    /// </summary>
    public  void createGridLines (GridLinePresentation3D latitudeLinePrototype, GridLinePresentation3D longitudeLinePrototype, GeoPoint firstCorner, GeoPoint secondCorner,  List<GeoPoint > gridPoints)
 { 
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
// These selector instances return the latitude and the longitude of a point, respectively.
GeoPointSelector LatSelector = new GeoPointSelector(GeoPointSelector.LatitudeSelect);
GeoPointSelector LongSelector = new GeoPointSelector(GeoPointSelector.LongitudeSelect);
foreach(GeoPoint current in gridPoints)
{
currentPoint = current;
double lat = LatSelector.select(currentPoint).Radians;
// Deduplication compares the raw radian doubles exactly.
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
    /// Returns bounds built from the first latitude line and the first longitude line in the layer.
    /// The latitude line supplies both longitudes and the longitude line both latitudes, each in
    /// endpoint order. The result is null when the layer is empty or lacks either kind.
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
    // The scan ends once both kinds have been found or the items run out. Every item is cast to
    // GridLinePresentation3D, and null items are passed over.
    while(!latFound || !longFound)
    {
        GridLinePresentation3D current = (GridLinePresentation3D) myIter.Current;
        if(current != null)
        {
                GeoPoint firstPoint =
                   current.FirstPoint;
                GeoPoint secondPoint =
                   current.SecondPoint;
                // Equal latitudes within 1e-06 radians mark a latitude line, whose ends give the
                // longitude span; a line whose ends coincide passes both tests.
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
        LatLongPoint extent1 = new LatLongPoint(myFirstLatitude, myFirstLongitude);
        LatLongPoint extent2 = new LatLongPoint(mySecondLatitude, mySecondLongitude);
        System.GC.KeepAlive(this);
        return new GeoExtent(extent1, extent2);
       
    }
}
return null; 
} }
    /// <summary>
    /// Pairs latitude lines and longitude lines by their position in the layer, index with index,
    /// instead of crossing every pair. Surplus values of the longer list are paired with the last
    /// value of the shorter list. Example: three latitudes and one longitude give (lat0,lon0),
    /// (lat1,lon0) and (lat2,lon0).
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
        GridLinePresentation3D current = (GridLinePresentation3D) myIter.Current;
        if(current != null)
        {
            
            GeoPoint firstPoint = current.FirstPoint;
            GeoPoint secondPoint = current.SecondPoint;
            // Latitude is tested first, so a zero-length line is recorded only as a latitude.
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
// Ends the pairing once the last latitude has been used.
if(currentIndex+1 >= myLatitudeLength)
break;
}
if(myLatitudeLength < myLongitudeLongLength)
{
    for (uint myIndex = myLatitudeLength; myIndex < myLongitudeLongLength; myIndex += 1)
    {

        // Computed before the guard below. With no latitudes the unsigned subtraction wraps around
        // in the default unchecked context, but the value is read only when the count is positive.
        uint myLocalLength = myLatitudeLength - 1;


        myPoint1 = new LatLongPoint();
        // No latitude lines leaves the point's latitude at its default.
        if (myLatitudeLength > 0)
            myPoint1.Latitude = myLatitudes[(int)myLocalLength];
        myPoint1.Longitude = myLongitudes[(int)myIndex];
        myPoints.Add(myPoint1);
    }
}
else
{
    if(myLatitudeLength > myLongitudeLongLength)
    {
        for (UInt32 index = myLongitudeLongLength; index < myLatitudeLength; index += 1)
        {
            // Same pattern for longitudes: the wrapped value is used only when at least one
            // longitude line exists.
            UInt32 myLocalLength = myLongitudeLongLength - 1;

            myPoint2 = new LatLongPoint();
            myPoint2.Latitude = myLatitudes[(int)index];
            if (myLongitudeLongLength > 0)
                myPoint2.Longitude = myLongitudes[(int)myLocalLength];
            myPoints.Add(myPoint2);
        }
    }
}
System.GC.KeepAlive(this);
return myPoints; 
} 
/// <summary>
/// Number of lines whose two endpoints share a latitude within 1e-06 radians; zero when the layer
/// is empty.
/// </summary>
public  uint NumberOfLatitudeLines { get  { IEnumerator<DisplayObject> myIter = enumerator();
{
    uint myCount = 0;
    if (myIter.MoveNext())
    {
        do
        {
            GridLinePresentation3D current = (GridLinePresentation3D) myIter.Current;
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
    /// Number of lines whose endpoints share a longitude; a zero-length line is counted both here
    /// and in NumberOfLatitudeLines.
    /// </summary>
    public  uint NumberOfLongitudeLines { get  { IEnumerator<DisplayObject> myIter = enumerator();
{
    uint myCount = 0;
    if (myIter.MoveNext())
    {
        do
        {
            GridLinePresentation3D current = (GridLinePresentation3D) myIter.Current;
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
    /// Latitudes of all latitude lines in layer order, duplicates included and unsorted.
    /// </summary>
    public  List<Angle> getLatitudes ()  { 
    List<Angle> myLatitudes = new List<Angle>(); 
    {
IEnumerator<DisplayObject> myIter = enumerator();
if (myIter.MoveNext())
{
    do
    {
        GridLinePresentation3D current = (GridLinePresentation3D) myIter.Current;
        if(current != null)
        {
            {
                GeoPoint firstPoint = current.FirstPoint;
                GeoPoint secondPoint = current.SecondPoint;
                if (Math.Abs((firstPoint.Latitude.Radians - secondPoint.Latitude.Radians)) <
                    1e-06)
                {
                    myLatitudes.Add(firstPoint.Latitude);
                }
            }
        }
    } while (myIter.MoveNext());
}
}
	System.GC.KeepAlive(this);
	return myLatitudes; 
}
    /// <summary>
    /// Longitudes of all longitude lines in layer order, duplicates included and unsorted.
    /// </summary>
    public  List<Angle > getLongitudes ()  { 
List<Angle> myLongitudes = new List<Angle>();
{
    IEnumerator<DisplayObject> myIter = enumerator();
    if (myIter.MoveNext())
    {
        do
        {
            GridLinePresentation3D current = (GridLinePresentation3D) myIter.Current;
            if(current != null)
            {
                GeoPoint firstPoint = current.FirstPoint;
                GeoPoint secondPoint = current.SecondPoint;
                if (Math.Abs((firstPoint.Longitude.Radians - secondPoint.Longitude.Radians)) <
                    1e-06)
                {
                    myLongitudes.Add(firstPoint.Longitude);
                }
            }
        } while (myIter.MoveNext());
    }
	System.GC.KeepAlive(this);
	return myLongitudes;
}
}
    /// <summary>
    /// Redeclared with new to forward to the base Visibility; the MarshalAs attributes marshal the
    /// bool as a single byte.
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
    /// Changing the flag affects only lines created afterwards, since each line gets its own copy
    /// at creation and nothing here updates existing lines.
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
    /// Calls updateLabel on each non-null line in the layer.
    /// </summary>
    public void updateGrid()
    {
        IEnumerator<DisplayObject> myIter = enumerator();
        if (myIter.MoveNext())
        {
            do
            {
                GridLinePresentation3D gridLine = (GridLinePresentation3D)myIter.Current;
                if (gridLine != null)
                    gridLine.updateLabel();

            } while (myIter.MoveNext());
        }
       System.GC.KeepAlive(this);
    }

    /// <summary>
    /// Removes all lines through the base clear() while keeping the LongitudesAsSet setting.
    /// </summary>
    public  void removeAllLines ()  { 
clear(); 
} 
}
}
