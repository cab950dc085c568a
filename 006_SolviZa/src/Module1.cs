/*
 * Routes callbacks from native event forwarders to the managed objects they stand for, and
 * provides several groups of helpers. The forwarder helpers read a GCHandle stored in the first
 * pointer-sized slot of the native memory. Other helpers map graphic-type codes, size native array
 * allocations with an overflow guard, set visibility over enumerators, and do unit-sphere geometry
 * in radians. The rest drives module load and unload: xa sets an error message through a GCHandle
 * slot, counts the load in rf, and undoes that count in wx on failure. ww does the matching unload
 * work once, with counters, a reference-counted lock object and unmanaged exit-list buffers shared
 * between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Security;

internal partial class Module1
{
    /// <summary>
    /// Recovers the managed group behind the native forwarder through sn and passes the x, y pair
    /// to its HandleNotifyEvent, so the forwarder's first slot must still hold an allocated
    /// GCHandle when the native side calls in.
    /// </summary>
    internal unsafe static void sj(void* eventForwarder, int x, int y)
    {
        SolviZa.AutoPositionedScreenGroup autoPositionedScreenGroup = sn((m*)eventForwarder);
        autoPositionedScreenGroup.HandleNotifyEvent(x, y);
    }

    /// <summary>
    /// The proxy pointer is reinterpreted as the native group type, not converted, and handed
    /// straight to xx.
    /// </summary>
    internal unsafe static void sm(SolviZa.APProxy* apProxy)
    {
        xx((InterMAPhics.AutoPositionedScreenGroup*)apProxy);
    }

    /// <summary>
    /// Reads the first pointer-sized word of the forwarder as the IntPtr form of a GCHandle and
    /// returns its target cast to the group type; a null target yields null, and a target of any
    /// other type throws InvalidCastException.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static SolviZa.AutoPositionedScreenGroup sn(m* forwarder)
    {
        IntPtr target = new global::System.IntPtr(*(void**)forwarder);
        GCHandle gcHandle = (global::System.Runtime.InteropServices.GCHandle)target;
        return (SolviZa.AutoPositionedScreenGroup)gcHandle.Target;
    }

    /// <summary>
    /// Same routing as sj, but for a 2D viewport, which receives only the single change-type code.
    /// </summary>
    internal unsafe static void so(void* eventForwarder, int nativeChangeType)
    {
        SolviZa.TrackingViewport2D trackingViewport2D = sv((bd*)eventForwarder);
        trackingViewport2D.HandleNotifyEvent(nativeChangeType);
    }

    /// <summary>
    /// Same GCHandle recovery as sn, with the target cast to the 2D viewport type.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static SolviZa.TrackingViewport2D sv(bd* forwarder)
    {
        IntPtr target = new global::System.IntPtr(*(void**)forwarder);
        System.Runtime.InteropServices.GCHandle gcHandle = (global::System.Runtime.InteropServices.GCHandle)target;
        return (SolviZa.TrackingViewport2D)gcHandle.Target;
    }

    /// <summary>
    /// Same routing as so, for a 3D viewport recovered through te.
    /// </summary>
    internal unsafe static void sx(void* eventForwarder, int nativeChangeType)
    {
        SolviZa.TrackingViewport3D trackingViewport3D = te((bi*)eventForwarder);
        trackingViewport3D.HandleNotifyEvent(nativeChangeType);
    }

    /// <summary>
    /// Same GCHandle recovery as sn, with the target cast to the 3D viewport type.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static SolviZa.TrackingViewport3D te(bi* forwarder)
    {
        IntPtr target = new global::System.IntPtr(*(void**)forwarder);
        System.Runtime.InteropServices.GCHandle gcHandle = (global::System.Runtime.InteropServices.GCHandle)target;
        return (SolviZa.TrackingViewport3D)gcHandle.Target;
    }

    /// <summary>
    /// Maps native codes 1 through 12, in order, onto the managed GraphicType members from SYMBOL
    /// to CORRIDOR; for example, 8 gives CIRCLE. Any other code, 0 included, falls through to
    /// default(GraphicType), the enum's zero value.
    /// </summary>
    internal static SolviZa.MilGraphics.TacticalGraphic.GraphicType tm(InterMAPhics.MilGraphics.TacticalGraphic.GraphicType nGraphicType)
    {
        SolviZa.MilGraphics.TacticalGraphic.GraphicType result;
        if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)1)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.SYMBOL;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)2)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.LINE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)3)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.DUAL_LINE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)4)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.ARROW_LINE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)5)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.POLYLINE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)6)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.RECTANGLE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)7)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.TRAPEZOID;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)8)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.CIRCLE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)9)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.POLYGON;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)10)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.ARC_90_LINE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)11)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.ARC_180_LINE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)12)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.CORRIDOR;
        }
        else result = default(SolviZa.MilGraphics.TacticalGraphic.GraphicType);
        return result;
    }

    internal unsafe static void tp(std.bw* instance)
    {
        ts(instance);
    }

    /// <summary>
    /// Has no effect on instance.
    /// </summary>
    internal unsafe static void tr(std.k* instance)
    {
    }

    /// <summary>
    /// Has no effect on instance.
    /// </summary>
    internal unsafe static void tv(std.l._Bxty* instance)
    {
    }

    /// <summary>
    /// Returns long.MaxValue (2^63 − 1) whatever instance is passed.
    /// </summary>
    internal unsafe static ulong ub(std.j* instance)
    {
        return 9223372036854775807uL;
    }

    /// <summary>
    /// Allocates raw storage for _Count elements of 40 bytes each and returns it uninitialised,
    /// with the allocator chosen by byte size.
    /// </summary>
    internal unsafe static std.bu* ui(std.bx* instance, ulong _Count)
    {
        // 461168601842738790 is ulong.MaxValue / 40, rounded down, so any larger _Count would wrap
        // the multiplication below; tj is called first in that case.
        if (_Count > 461168601842738790uL)
        {
            tj();
        }

        ulong num = _Count * 40;
        void* result;
        // Requests of 4096 bytes or more go through uk and smaller ones through @new; for example,
        // _Count 100 gives 4000 bytes through @new, and 103 gives 4120 bytes through uk.
        if (num >= 4096)
        {
            result = uk(num);
        }
        else if (num != 0)
        {
            result = @new(num);
        }
        else
        {
            // A zero count allocates nothing and returns a null pointer.
            result = null;
        }
        return (std.bu*)result;
    }

    /// <summary>
    /// Has no effect on pointer or place.
    /// </summary>
    internal unsafe static void delete(void* pointer, void* place, c.__clr_placement_new_t tag)
    {
    }

    /// <summary>
    /// Gives the same result as tm for every input: codes 1 to 12 map to SYMBOL through CORRIDOR,
    /// and anything else maps to the zero value.
    /// </summary>
    internal static SolviZa.MilGraphics.TacticalGraphic.GraphicType ur(InterMAPhics.MilGraphics.TacticalGraphic.GraphicType nGraphicType)
    {
        SolviZa.MilGraphics.TacticalGraphic.GraphicType result;
        if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)1)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.SYMBOL;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)2)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.LINE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)3)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.DUAL_LINE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)4)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.ARROW_LINE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)5)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.POLYLINE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)6)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.RECTANGLE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)7)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.TRAPEZOID;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)8)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.CIRCLE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)9)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.POLYGON;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)10)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.ARC_90_LINE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)11)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.ARC_180_LINE;
        }
        else if (nGraphicType == (InterMAPhics.MilGraphics.TacticalGraphic.GraphicType)12)
        {
            result = SolviZa.MilGraphics.TacticalGraphic.GraphicType.CORRIDOR;
        }
        else result = default(SolviZa.MilGraphics.TacticalGraphic.GraphicType);
        return result;
    }

    internal unsafe static void ut(std.ch* instance)
    {
        uu(instance);
    }

    /// <summary>
    /// Sets Visibility on each element the enumerator yields from its current position onward; an
    /// empty enumerator changes nothing, and the enumerator is neither reset nor disposed.
    /// </summary>
    internal static void uw(IEnumerator<SolviZa.DisplayObject> enumerator, [MarshalAs(UnmanagedType.U1)] bool Visibility)
    {
        if (enumerator.MoveNext())
        {
            do
            {
                SolviZa.DisplayObject current = enumerator.Current;
                current.Visibility = Visibility;
            }
            while (enumerator.MoveNext());
        }
    }

    /// <summary>
    /// Same behaviour as uw.
    /// </summary>
    internal static void ux(IEnumerator<SolviZa.DisplayObject> enumerator, [MarshalAs(UnmanagedType.U1)] bool Visibility)
    {
        if (enumerator.MoveNext())
        {
            do
            {
                SolviZa.DisplayObject current = enumerator.Current;
                current.Visibility = Visibility;
            }
            while (enumerator.MoveNext());
        }
    }

    /// <summary>
    /// Same behaviour as uw.
    /// </summary>
    internal static void uy(IEnumerator<SolviZa.DisplayObject> enumerator, [MarshalAs(UnmanagedType.U1)] bool Visibility)
    {
        if (enumerator.MoveNext())
        {
            do
            {
                SolviZa.DisplayObject current = enumerator.Current;
                current.Visibility = Visibility;
            }
            while (enumerator.MoveNext());
        }
    }

    /// <summary>
    /// Same behaviour as uw.
    /// </summary>
    internal static void uz(IEnumerator<SolviZa.DisplayObject> enumerator, [MarshalAs(UnmanagedType.U1)] bool Visibility)
    {
        if (enumerator.MoveNext())
        {
            do
            {
                SolviZa.DisplayObject current = enumerator.Current;
                current.Visibility = Visibility;
            }
            while (enumerator.MoveNext());
        }
    }

    /// <summary>
    /// Passes the address of vd to _atexit_m, which takes a function pointer for the module's exit
    /// list.
    /// </summary>
    internal unsafe static void vc()
    {
        _atexit_m(&vd);
    }

    /// <summary>
    /// Haversine central angle between two points on a unit sphere, with inputs and result in
    /// radians. Example: (0, 0) and (0, π/2) give half-differences −π/4 and 0, sin² = 0.5, sqrt =
    /// 0.7071 and asin = π/4, so the result is π/2; multiply by a radius to get a distance.
    /// </summary>
    internal static double clairautDistance(double lat1, double lon1, double lat2, double lon2)
    {
        double num = (lon1 - lon2) * 0.5;
        double num2 = (lat1 - lat2) * 0.5;
        return global::System.Math.Asin(global::System.Math.Sqrt(global::System.Math.Pow(global::System.Math.Sin(num), 2f) * (global::System.Math.Cos(lat1) * global::System.Math.Cos(lat2)) + global::System.Math.Pow(global::System.Math.Sin(num2), 2f))) * 2.0;
    }

    /// <summary>
    /// Converts both points to radians and delegates; the result is an angle, not a length in
    /// meters.
    /// </summary>
    internal static double clairautDistance(SolviZa.GeoPoint p1, SolviZa.GeoPoint p2)
    {
        double value = p1.Latitude.Radians;
        double value2 = p1.Longitude.Radians;
        double value3 = p2.Latitude.Radians;
        double value4 = p2.Longitude.Radians;
        return clairautDistance(value, value2, value3, value4);
    }

    /// <summary>
    /// Cross product of the two unit position vectors, using axes x = cos lat cos lon, y = −cos lat
    /// sin lon and z = sin lat, which match convertCartesianToGeo. The X and Y components use
    /// half-sum and half-difference forms. Example: (0, 0) and (0, π/2) are (1, 0, 0) and (0, −1,
    /// 0), and give (0, 0, −1). Its length is the sine of the central angle, not 1, and the
    /// unitless values are wrapped as Meter.
    /// </summary>
    internal static SolviZa.WorldPoint3D crossProduct(double lat1, double lon1, double lat2, double lon2)
    {
        double num = lon1 - lon2;
        double num2 = (lon1 + lon2) * 0.5;
        double num3 = global::System.Math.Cos(num2);
        double num4 = global::System.Math.Sin(lat1 - lat2);
        double num5 = num * 0.5;
        double num6 = global::System.Math.Cos(num5);
        double num7 = global::System.Math.Sin(num2);
        double num8 = global::System.Math.Sin(lat1 + lat2);
        double num9 = global::System.Math.Sin(num5);
        return new SolviZa.WorldPoint3D(new SolviZa.Meter(num7 * num4 * num6 - num8 * num3 * num9), new SolviZa.Meter(num8 * num7 * num9 + num4 * num3 * num6), new SolviZa.Meter(global::System.Math.Cos(lat1) * global::System.Math.Cos(lat2) * global::System.Math.Sin(num)));
    }

    /// <summary>
    /// Converts both points to radians and delegates to the lat/lon overload.
    /// </summary>
    internal static SolviZa.WorldPoint3D crossProduct(SolviZa.GeoPoint p1, SolviZa.GeoPoint p2)
    {
        double value = p1.Latitude.Radians;
        double value2 = p1.Longitude.Radians;
        double value3 = p2.Latitude.Radians;
        double value4 = p2.Longitude.Radians;
        return crossProduct(value, value2, value3, value4);
    }

    /// <summary>
    /// Standard 3D cross product p1 × p2: (y1·z2 − z1·y2, z1·x2 − x1·z2, x1·y2 − y1·x2), computed
    /// on meter values.
    /// </summary>
    internal static SolviZa.WorldPoint3D crossProduct(SolviZa.WorldPoint3D p1, SolviZa.WorldPoint3D p2)
    {
        double num = p1.X.MeterValue * p2.Y.MeterValue;
        double num2 = p1.Z.MeterValue * p2.X.MeterValue;
        double num3 = p1.Y.MeterValue * p2.Z.MeterValue;
        return new SolviZa.WorldPoint3D(new SolviZa.Meter(num3 - p1.Z.MeterValue * p2.Y.MeterValue), new SolviZa.Meter(num2 - p1.X.MeterValue * p2.Z.MeterValue), new SolviZa.Meter(num - p1.Y.MeterValue * p2.X.MeterValue));
    }

    /// <summary>
    /// Euclidean length sqrt(x² + y² + z²) of the meter values; for example, (3, 4, 0) gives 5.
    /// </summary>
    internal static double vectorLength(SolviZa.WorldPoint3D p)
    {
        SolviZa.WorldDistance x = p.X;
        SolviZa.WorldDistance z = p.X;
        double num = x.MeterValue * z.MeterValue;
        SolviZa.WorldDistance y = p.Y;
        SolviZa.WorldDistance z2 = p.Y;
        double num2 = y.MeterValue * z2.MeterValue + num;
        SolviZa.WorldDistance z3 = p.Z;
        SolviZa.WorldDistance x2 = p.Z;
        double value = num2 + z3.MeterValue * x2.MeterValue;
        return global::System.Math.Sqrt(value);
    }

    /// <summary>
    /// Two-dimensional dot product that reads only indices 0 and 1; arrays shorter than two
    /// elements throw IndexOutOfRangeException, and any extra elements are ignored.
    /// </summary>
    internal static double dotProduct(double[] u, double[] v)
    {
        double num = u[1];
        double num2 = v[1];
        double num3 = u[0];
        double num4 = v[0];
        return num * num2 + num3 * num4;
    }

    /// <summary>
    /// Sums the component-wise products x1·x2 + y1·y2 + z1·z2 of the meter values.
    /// </summary>
    internal static double dotProduct(SolviZa.WorldPoint3D p1, SolviZa.WorldPoint3D p2)
    {
        SolviZa.WorldDistance x = p1.X;
        double meterValue = x.MeterValue;
        SolviZa.WorldDistance z = p2.X;
        double num = meterValue * z.MeterValue;
        SolviZa.WorldDistance y = p1.Y;
        double meterValue2 = y.MeterValue;
        SolviZa.WorldDistance z2 = p2.Y;
        double num2 = meterValue2 * z2.MeterValue + num;
        SolviZa.WorldDistance z3 = p1.Z;
        double meterValue3 = z3.MeterValue;
        SolviZa.WorldDistance x2 = p2.Z;
        return num2 + meterValue3 * x2.MeterValue;
    }

    /// <summary>
    /// Divides each component by scalar, so passing vectorLength(p) gives a unit vector; a zero
    /// scalar yields infinities, or NaN for zero components, under IEEE division.
    /// </summary>
    internal static SolviZa.WorldPoint3D normalize(SolviZa.WorldPoint3D p, double scalar)
    {
        SolviZa.WorldDistance x = p.X;
        double meterValue = x.MeterValue;
        SolviZa.WorldDistance y = p.Y;
        double meterValue2 = y.MeterValue;
        SolviZa.WorldDistance z = p.Z;
        return new SolviZa.WorldPoint3D(new SolviZa.Meter(meterValue / scalar), new SolviZa.Meter(meterValue2 / scalar), new SolviZa.Meter(z.MeterValue / scalar));
    }

    /// <summary>
    /// Returns [latitude, longitude] in radians: latitude = atan2(z, sqrt(x² + y²)) and longitude =
    /// atan2(−y, x). Because atan2 ignores scale, p need not be normalised; for example, (0, −1, 0)
    /// gives [0, π/2].
    /// </summary>
    internal static double[] convertCartesianToGeo(SolviZa.WorldPoint3D p)
    {
        double[] result = new double[2];
        SolviZa.WorldDistance x = p.X;
        double meterValue = x.MeterValue;
        SolviZa.WorldDistance x2 = p.X;
        double num = meterValue * x2.MeterValue;
        SolviZa.WorldDistance y = p.Y;
        double meterValue2 = y.MeterValue;
        SolviZa.WorldDistance y2 = p.Y;
        double value = meterValue2 * y2.MeterValue + num;
        SolviZa.WorldDistance z = p.Z;
        double value2 = global::System.Math.Atan2(z.MeterValue, global::System.Math.Sqrt(value));
        result[0] = value2;
        SolviZa.WorldDistance y3 = p.Y;
        double num2 = y3.MeterValue * -1.0;
        SolviZa.WorldDistance x3 = p.X;
        double value3 = global::System.Math.Atan2(num2, x3.MeterValue);
        result[1] = value3;
        return result;
    }

    /// <summary>
    /// Gnomonic projection onto the plane tangent at (clat, clon), scaled by majorAxis. num7 is the
    /// cosine of the angular distance from the centre, so a point 90° away divides by zero, and one
    /// farther away flips sign. Example: centre (0, 0) with point (0, π/4) gives num7 = 0.7071 and
    /// x = 0.7071 / 0.7071 = 1, so the result is [majorAxis, 0].
    /// </summary>
    internal static double[] gnomonicProject(double lat, double lon, double clat, double clon, double majorAxis)
    {
        double num = global::System.Math.Cos(lat);
        double num2 = lon - clon;
        double num3 = global::System.Math.Cos(num2);
        double num4 = global::System.Math.Sin(lat);
        double num5 = global::System.Math.Sin(clat);
        double num6 = global::System.Math.Cos(clat);
        double num7 = num6 * num * num3 + num5 * num4;
        double[] result = new double[2];
        double value = global::System.Math.Sin(num2) * num / num7;
        result[0] = value * majorAxis;
        double value2 = (num4 * num6 - num5 * num * num3) / num7;
        result[1] = value2 * majorAxis;
        return result;
    }

    /// <summary>
    /// The arguments are reordered so that the point's latitude and longitude come first, followed
    /// by the centre's; all are in radians.
    /// </summary>
    internal static double[] gnomonicProject(SolviZa.GeoPoint p, SolviZa.GeoPoint gnomonicCenter, double majorAxis)
    {
        double value = gnomonicCenter.Latitude.Radians;
        double value2 = p.Longitude.Radians;
        double value3 = p.Latitude.Radians;
        double value4 = gnomonicCenter.Longitude.Radians;
        return gnomonicProject(value3, value2, value, value4, majorAxis);
    }

    /// <summary>
    /// Angle of (x, y) normalised to [0, 2π). Examples: (x 1, y −1) gives −π/4 + 2π = 7π/4; x 0
    /// with y &lt; 0 gives 3π/2; and (0, 0) gives 0. If x is NaN, no branch matches and 0 is
    /// returned.
    /// </summary>
    internal static double atan2Pi(double y, double x)
    {
        double num = default(double);
        if (x < 0.0)
        {
            num = global::System.Math.Atan2(y, x);
        }
        else if (x > 0.0 && y >= 0.0)
        {
            num = global::System.Math.Atan2(y, x);
        }
        else if (x > 0.0 && y < 0.0)
        {
            num = global::System.Math.Atan2(y, x) + 6.2831853071795862;
        }
        else if (x == 0.0)
        {
            if (y > 0.0)
            {
                num = 1.5707963267948966;
            }
            else if (y < 0.0)
            {
                num = 3.1415926535897931 * 3.0 * 0.5;
            }
            else if (y == 0.0)
            {
                num = 0.0;
            }
        }

        // The floor-based modulo also wraps the negative Atan2 results from the x < 0 branch; for
        // example, (x −1, y −1) gives −2.356, floor(−2.356 / 6.283) = −1, and the result is −2.356
        // + 6.283 = 3.927, which is 5π/4.
        double num2 = 6.2831853071795862;
        return num - global::System.Math.Floor(num / num2) * num2;
    }

    /// <summary>
    /// Same behaviour as uw.
    /// </summary>
    internal static void ve(IEnumerator<SolviZa.DisplayObject> enumerator, [MarshalAs(UnmanagedType.U1)] bool Visibility)
    {
        if (enumerator.MoveNext())
        {
            do
            {
                SolviZa.DisplayObject current = enumerator.Current;
                current.Visibility = Visibility;
            }
            while (enumerator.MoveNext());
        }
    }

    /// <summary>
    /// Same behaviour as uw.
    /// </summary>
    internal static void vf(IEnumerator<SolviZa.DisplayObject> enumerator, [MarshalAs(UnmanagedType.U1)] bool Visibility)
    {
        if (enumerator.MoveNext())
        {
            do
            {
                SolviZa.DisplayObject current = enumerator.Current;
                current.Visibility = Visibility;
            }
            while (enumerator.MoveNext());
        }
    }

    internal unsafe static void vg(std.cj* instance)
    {
        vi(instance);
    }

    /// <summary>
    /// Reads the first 8 bytes of instance as an address and calls vi only when that address is
    /// nonzero, so an empty instance is skipped.
    /// </summary>
    internal unsafe static void vk(std.cl* instance)
    {
        ulong num = (ulong)(*(long*)instance);
        if (num != 0L)
        {
            vi(num);
        }
    }

    /// <summary>
    /// Same allocation scheme as ui with 32-byte elements; 576460752303423487 is ulong.MaxValue /
    /// 32, rounded down, so the byte count cannot wrap.
    /// </summary>
    internal unsafe static InterMAPhics.SymbolSet* vn(std.ck* instance, ulong _Count)
    {
        if (_Count > 576460752303423487uL)
        {
            tj();
        }

        ulong num = _Count * 32;
        void* result;
        if (num >= 4096)
        {
            result = uk(num);
        }
        else if (num != 0)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (InterMAPhics.SymbolSet*)result;
    }

    /// <summary>
    /// Computes the union of every primitive's Extent in the group, recursing into each
    /// non-primitive child as a ScreenGroup. A non-primitive that is not a ScreenGroup throws
    /// InvalidCastException, and an empty group returns a freshly constructed ScreenExtent.
    /// </summary>
    internal static SolviZa.ScreenExtent vr(SolviZa.ScreenGroup group)
    {
        IEnumerator<SolviZa.DisplayObject> enumerator = ((SolviZa.Container)group).enumerator();
        SolviZa.ScreenExtent screenExtent = new SolviZa.ScreenExtent();
        if (enumerator.MoveNext())
        {
            do
            {
                SolviZa.DisplayObject current = enumerator.Current;
                if (current.isPrimitive())
                {
                    screenExtent = ((SolviZa.ScreenPrimitive)(object)current).Extent.getUnion(screenExtent);
                }
                else screenExtent = vr((SolviZa.ScreenGroup)(object)current).getUnion(screenExtent);
            }
            while (enumerator.MoveNext());
        }
        return screenExtent;
    }

    /// <summary>
    /// Returns the element at zero-based index by calling MoveNext index + 1 times; for example,
    /// index 2 takes three moves. MoveNext results are not checked, so index must be below the
    /// element count.
    /// </summary>
    internal static SolviZa.DisplayObject vs(SolviZa.Container container, uint index)
    {
        IEnumerator<SolviZa.DisplayObject> enumerator = container.enumerator();
        enumerator.MoveNext();
        if (0u < index)
        {
            uint num = index;
            while (true)
            {
                enumerator.MoveNext();
                num--;
                if (num <= 0)
                {
                    break;
                }
            }
        }

        return enumerator.Current;
    }

    /// <summary>
    /// Always throws, carrying both the exception that stopped loading and the one raised while
    /// cleaning up, so neither is lost.
    /// </summary>
    internal static void vt(Exception innerException, Exception nestedException)
    {
        throw new b.ModuleLoadExceptionHandlerException(
                "A nested exception occurred after the primary exception that caused the C++ module to fail to load." + "\n",
                innerException,
                nestedException);
    }

    /// <summary>
    /// Always throws ModuleLoadException with the message; it never returns.
    /// </summary>
    internal static void vu(string errorMessage)
    {
        throw new b.ModuleLoadException(errorMessage);
    }

    /// <summary>
    /// Always throws ModuleLoadException with the message and the original failure as its inner
    /// exception.
    /// </summary>
    internal static void vu(string errorMessage, Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds handler to the module uninitializer; wr uses this to register ww for unload.
    /// </summary>
    internal static void vv(EventHandler handler)
    {
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Returns false while __scrt_native_dllmain_reason is 0 or 1, and true for every other value.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        uint num = __scrt_native_dllmain_reason;
        switch (num)
        {
            case 0u:
            case 1u:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Ignores cookie and returns 0; the KeepAlive call touches only a boxed integer.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static int vz(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when wa() holds with re cleared, or when wb() holds with rk cleared and the native
    /// startup state at zero; &amp;&amp; binds tighter than ||, so these are the only two cases.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool wc()
    {
        int num;
        if (wa() && !re || wb() && !rk && __scrt_current_native_startup_state == (__scrt_native_startup_state)0)
        {
            num = 1;
        }
        else
        {
            num = 0;
        }

        return (byte)num != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool wd()
    {
        return rc;
    }

    /// <summary>
    /// Clears rg, the first condition ww checks, so after this ww does nothing.
    /// </summary>
    internal static void wf()
    {
        rg = 0;
    }

    /// <summary>
    /// Clears qx, the flag ww sets with Interlocked.Exchange, so that ww can run its unload work
    /// again.
    /// </summary>
    internal static void wg()
    {
        qx = 0;
    }

    internal static void wh()
    {
        ri = false;
    }

    internal static void wi()
    {
        rj = (b.Progress)0;
    }

    internal static void wj()
    {
        qz = (b.Progress)0;
    }

    internal static void wk()
    {
        rl = (b.Progress)0;
    }

    internal static void wl()
    {
        rb = (b.Progress)0;
    }

    /// <summary>
    /// Stores the failure message in languageSupport's handle before we() runs; if a failure
    /// escapes into xa's catch, that catch reads this text through xb.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static void wn(b.LanguageSupport* languageSupport)
    {
        xc((cp*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain." + "\n");
        we();
    }

    /// <summary>
    /// Sets the failure message first, then registers ww as an uninitializer handler.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void wr(b.LanguageSupport* languageSupport)
    {
        xc((cp*)languageSupport, "The C++ module failed to load during registration for the unload events." + "\n");
        vv(ww);
    }

    [SecurityCritical]
    internal static void wt()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs _exit_callback and clears re; only if rh is set does it call _cexit, reset the native
    /// startup state to zero and clear rh. It then clears rk. These are the flags wc tests, and the
    /// cookie is ignored.
    /// </summary>
    [SecurityCritical]
    internal unsafe static int wu(void* cookie)
    {
        _exit_callback();
        re = false;
        if (rh)
        {
            _cexit();
            __scrt_current_native_startup_state = (__scrt_native_startup_state)0;
            rh = false;
        }

        rk = false;
        return 0;
    }

    /// <summary>
    /// Runs the unload work at most once while rg is nonzero: Exchange sets qx to 1, and only the
    /// caller that saw 0 continues, so concurrent calls cannot both run it. rf is decremented
    /// before wt, so only the caller that brings the count to zero calls wv afterwards.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [PrePrepareMethod]
    internal static void ww(object sender, EventArgs e)
    {
        if (rg != 0 && global::System.Threading.Interlocked.Exchange(ref qx, 1) == 0)
        {
            bool isLast = global::System.Threading.Interlocked.Decrement(ref rf) == 0;
            wt();
            if (isLast)
            {
                wv();
            }
        }
    }

    /// <summary>
    /// Undoes the rf increment from xa with the same decrement, wt and wv sequence as ww; if that
    /// cleanup throws, vt rethrows with both the original and the nested exception.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void wx(b.LanguageSupport* languageSupport, Exception innerException)
    {
        try
        {
            bool num = global::System.Threading.Interlocked.Decrement(ref rf) == 0;
            wt();
            if (num)
            {
                wv();
            }
        }
        catch (Exception nestedException)
        {
            vt(innerException, nestedException);
        }
    }

    /// <summary>
    /// Allocates a fresh GCHandle into languageSupport's first slot through xe and returns the same
    /// pointer; wz releases it, and xc and xb need it allocated.
    /// </summary>
    [SecurityCritical]
    internal unsafe static b.LanguageSupport* wy(b.LanguageSupport* languageSupport)
    {
        xe((cp*)languageSupport);
        return languageSupport;
    }

    /// <summary>
    /// Frees the GCHandle through xd; after this the slot holds zero until wy allocates it again.
    /// </summary>
    [SecurityCritical]
    internal unsafe static void wz(b.LanguageSupport* languageSupport)
    {
        xd((cp*)languageSupport);
    }

    /// <summary>
    /// Load sequence: set the generic failure message, count the load in rf, then run ws. On any
    /// exception, the rf increment is undone only if it happened, and then ModuleLoadException is
    /// thrown with the message last stored through xc and the original exception.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void xa(b.LanguageSupport* languageSupport)
    {
        bool flag = false;

        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            xc((cp*)languageSupport, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // Placed in a finally under a constrained region so that the increment and flag =
                // true cannot be separated by an asynchronous abort; the catch relies on flag to
                // know a matching decrement is owed.
                global::System.Threading.Interlocked.Increment(ref rf);
                flag = true;
            }

            ws(languageSupport);
        }
        catch (global::System.Exception ex)
        {
            // Without this check, a failure inside xc would decrement rf below its count before
            // the increment.
            if (flag)
            {
                wx(languageSupport, ex);
            }

            vu(xb((cp*)languageSupport), ex);
        }
    }

    /// <summary>
    /// Returns the string held by the GCHandle in the first slot; a null target gives null, and a
    /// non-string target throws InvalidCastException.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static string xb(cp* handle)
    {
        IntPtr target = new global::System.IntPtr(*(void**)handle);
        GCHandle gcHandle = (global::System.Runtime.InteropServices.GCHandle)target;
        return (string)gcHandle.Target;
    }

    /// <summary>
    /// Replaces the handle's target with t and returns handle unchanged; the handle must already be
    /// allocated through xe.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static cp* xc(cp* handle, string t)
    {
        IntPtr target = new global::System.IntPtr(*(void**)handle);
        GCHandle gcHandle = (global::System.Runtime.InteropServices.GCHandle)target;
        gcHandle.Target = t;
        return handle;
    }

    /// <summary>
    /// Frees the handle and then zeroes the slot, so that no freed handle value is left behind for
    /// xb or xc to reuse.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void xd(cp* handle)
    {
        IntPtr target = new global::System.IntPtr(*(void**)handle);
        global::System.Runtime.InteropServices.GCHandle gcHandle = (global::System.Runtime.InteropServices.GCHandle)target;
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    /// <summary>
    /// Allocates a GCHandle with a null target and writes its raw value into the first slot,
    /// overwriting any earlier value without freeing it.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static cp* xe(cp* handle)
    {
        IntPtr value = (IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc((object)null);
        *(void**)handle = value.ToPointer();
        return handle;
    }

    /// <summary>
    /// Returns the GCHandle that ry points to, boxed as ValueType, or null when ry is null.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static ValueType xg()
    {
        if (ry != null)
        {
            IntPtr wrapper = new global::System.IntPtr(ry);
            return (global::System.ValueType)global::System.Runtime.InteropServices.GCHandle.FromIntPtr(wrapper);
        }

        return null;
    }

    /// <summary>
    /// Clears ry before passing value on to xi.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void xh(object value)
    {
        ry = null;
        xi(value);
    }

    /// <summary>
    /// True when xj() returns a non-null lock object.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool xl()
    {
        object obj = xj();
        int num = ((obj == null) ? 0 : 1);
        return (byte)num != 0;
    }

    /// <summary>
    /// Reference-counts the lock object: when none exists, it creates one through xh and resets rz
    /// to 0, so the first call leaves the count at 1, and each later call adds one.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void xm()
    {
        if (!xl())
        {
            xh(new object());
            rz = 0;
        }

        rz++;
    }

    /// <summary>
    /// Reverses one xm; when rz reaches zero, xk is called.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void xn()
    {
        rz--;
        if (rz == 0)
        {
            xk();
        }
    }

    /// <summary>
    /// Enters the monitor on the object from xj(); Monitor.Enter throws ArgumentNullException if
    /// that object is null, and must be paired with xp on the same thread.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void xo()
    {
        Monitor.Enter(xj());
    }

    /// <summary>
    /// Monitor.Exit throws SynchronizationLockException if the calling thread does not hold the
    /// lock taken by xo.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void xp()
    {
        Monitor.Exit(xj());
    }

    /// <summary>
    /// Locks only if the lock object exists and reports whether it did, so that callers know to
    /// release the lock with xr.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool xq()
    {
        bool result = false;
        if (xl())
        {
            xo();
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Unlocks only if the lock object exists, and returns whether it did.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool xr()
    {
        bool result = false;
        if (xl())
        {
            xp();
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Takes a reference through xm, creating the object if needed, and reports whether the lock
    /// object is now present; xt gives the reference back.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool xs()
    {
        xm();
        return xl();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void xt()
    {
        xn();
    }

    /// <summary>
    /// When xs succeeds, allocates 256 bytes for the exit list and stores the encoded pointer as
    /// both its start (rw) and its current end (sa), which marks an empty list. rx = 32 slots of 8
    /// bytes fill the buffer on a 64-bit process. Returns 1 when the list is set up and 0
    /// otherwise; AllocHGlobal throws OutOfMemoryException on failure.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static int _initatexit_m()
    {
        bool flag = true;
        int result = 0;
        if (xs() == flag)
        {
            IntPtr intPtr = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            rw = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            sa = rw;
            rx = 32;
            result = 1;
        }

        return result;
    }

    /// <summary>
    /// Sets up the app-domain exit list the same way as _initatexit_m, but returns 1 whether or not
    /// xs succeeded.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        bool flag = true;
        if (xs() == flag)
        {
            IntPtr value = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(value.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32;
        }

        return 1;
    }

    /// <summary>
    /// Handle of the module that declares b.ThisModule, which xv uses to resolve metadata tokens.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle xu()
    {
        Module module = typeof(global::b.ThisModule).Module;
        ModuleHandle moduleHandle = module.ModuleHandle;
        return moduleHandle;
    }

    /// <summary>
    /// Treats the pointer value as a metadata method token in this module, resolves it and returns
    /// the method's native entry point; a token not valid in this module makes ResolveMethodHandle
    /// throw.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static delegate*<void*> xv(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = xu();
        RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
        IntPtr functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
