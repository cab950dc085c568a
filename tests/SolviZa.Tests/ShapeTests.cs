/*
 * Covers SolviZa beyond geodesy: polygons and their intersection, refused licence strings and the
 * log output registry, and picking ground points from pixels in offscreen 3D and 2D viewports. It
 * also covers camera panning, map source status codes, and monitors kept alive by the configs and
 * sources they are assigned to. Viewports are sized before their camera is set and queried, and
 * each native wrapper here attaches its native object in its constructor.
 */
using SolviZa;

namespace SolviZa.Tests;

public class ShapeTests
{
    private const double Deg = System.Math.PI / 180.0;

    /// <summary>
    /// Corners run east, north, then west, so index 2 is the corner opposite the start.
    /// </summary>
    private static List<GeoPoint> Square(double lat, double lon, double size) => new()
    {
        new LatLongPoint(new Angle(lat * Deg), new Angle(lon * Deg)),
        new LatLongPoint(new Angle(lat * Deg), new Angle((lon + size) * Deg)),
        new LatLongPoint(new Angle((lat + size) * Deg), new Angle((lon + size) * Deg)),
        new LatLongPoint(new Angle((lat + size) * Deg), new Angle(lon * Deg)),
    };

    [Fact]
    public void PolygonGivesBackItsPoints()
    {
        var corners = Square(10, 20, 1);

        var points = new GeoPolygon(corners).getPoints();

        Assert.Equal(4, points.Count);
        // Square(10, 20, 1) puts that corner at 11 north, 21 east.
        Assert.Equal(11.0, points[2].Latitude.Radians / Deg, 9);
        Assert.Equal(21.0, points[2].Longitude.Radians / Deg, 9);
    }

    [Fact]
    public void OverlappingSquaresShareAnAreaAndDisjointOnesNone()
    {
        var a = new GeoPolygon(Square(0, 0, 2));
        var b = new GeoPolygon(Square(1, 1, 2));
        var far = new GeoPolygon(Square(10, 10, 1));

        // The squares span 0 to 2 and 1 to 3 in both axes, so they share the square from 1 to 2.
        var common = PrimitiveIntersection.getIntersectingArea(a, b);
        var lats = common[0].getPoints().Select(p => p.Latitude.Radians / Deg).ToList();

        Assert.Single(common);
        // The shared area comes back as one polygon of four corners with latitudes between 1 and
        // 2.
        Assert.Equal(4, lats.Count);
        Assert.Equal(1.0, lats.Min(), 9);
        Assert.Equal(2.0, lats.Max(), 9);
        Assert.True(PrimitiveIntersection.isIntersecting(a, b));
        Assert.False(PrimitiveIntersection.isIntersecting(a, far));
        Assert.Empty(PrimitiveIntersection.getIntersectingArea(a, far));
    }
}

public class LicenceTests
{
    [Fact]
    public void LicenceStringsAreRefused()
    {
        // A non-empty licence list is refused and returns false.
        Assert.False(Utils.setLicenseStrings(new List<string> { "FEATURE map-engine 1.0 permanent" }));
    }

    private sealed class Collector : LogOutput
    {
        public readonly List<Log.Message> Messages = new();

        public override void onMessage(Log.Message msg) => Messages.Add(msg);
    }

    [Fact]
    public void EngineMessagesReachTheRegisteredOutputUntilItIsRemoved()
    {
        var output = new Collector();
        // The collector receives messages after Log.add; once disposed it no longer does, so only
        // the first of the two calls below is recorded.
        Log.add(output);
        // An empty licence list produces one message, an internal error.
        Utils.setLicenseStrings(new List<string>());
        output.Dispose();
        Utils.setLicenseStrings(new List<string>());

        var message = Assert.Single(output.Messages);
        Assert.Equal(Log.Mask.TypeError, message.type);
        Assert.Equal(Log.Mask.SourceInternal, message.source);
    }
}

public class ViewTests
{
    private const double Deg = System.Math.PI / 180.0;

    /// <summary>
    /// Builds a fresh 101 × 101 offscreen viewport so that pixel (50, 50) is its exact centre,
    /// places the camera 1000 m above 50 N 8 E with a 40-degree field of view, and returns the
    /// terrain point under the pixel for the given pitch.
    /// </summary>
    private static GeoPoint3D Ground(double pitchDeg, int x, int y)
    {
        var viewport = new Viewport3D(new OpenGLOffscreenRenderer());
        viewport.onSize(101, 101);
        var camera = new Camera3D();
        viewport.Camera = camera;
        camera.ViewPosition = new GeoPoint3D(new Angle(50 * Deg), new Angle(8 * Deg), new Meter(1000));
        camera.FieldOfViewX = new Angle(40 * Deg);
        camera.FieldOfViewY = new Angle(40 * Deg);
        camera.Orientation = new Orientation3D(new Angle(0), new Angle(pitchDeg * Deg), new Angle(0));
        return viewport.getGeoPointAtTerrain(new ScreenPoint(x, y));
    }

    [Fact]
    public void NadirCameraSeesTheGroundBelowItAndATiltedOneAhead()
    {
        // Pitch 90 looks straight down, so the centre pixel falls below the camera within 1e-3
        // degrees.
        var below = Ground(90, 50, 50);
        // Pitch 45 at zero yaw looks north, reaching about 1000 m ahead, roughly 0.009 degrees and
        // well past the 0.005 bound.
        var tilted = Ground(45, 50, 50);
        // The top-left pixel of a downward view falls north-west of the point below.
        var corner = Ground(90, 0, 0);

        Assert.Equal(50.0, below.Latitude.Radians / Deg, 3);
        Assert.Equal(8.0, below.Longitude.Radians / Deg, 3);
        Assert.True(tilted.Latitude.Radians / Deg > 50.005);
        Assert.True(corner.Latitude.Radians / Deg > 50.0 && corner.Longitude.Radians / Deg < 8.0);
    }
}

public class MapViewTests
{
    private const double Deg = System.Math.PI / 180.0;

    /// <summary>
    /// Builds a 200 × 100 offscreen map view centred on 50 N 8 E with a 1000 m range and the given
    /// rotation; the test below takes that as 10 m per pixel.
    /// </summary>
    private static Viewport2D View(double orientationDeg)
    {
        var viewport = new Viewport2D(new OpenGLOffscreenRenderer());
        viewport.onSize(200, 100);
        viewport.Camera = new Camera2D
        {
            Center = new LatLongPoint(new Angle(50 * Deg), new Angle(8 * Deg)),
            Range = new Meter(1000),
            Orientation = new DegreeAngle(orientationDeg),
        };
        return viewport;
    }

    [Fact]
    public void ScreenPointToGeoAndWorldFollowsRangeAndRotation()
    {
        // Orientation 90 puts east at the top of the screen.
        var viewport = View(90);

        var middle = viewport.getGeoPoint(new ScreenPoint(100, 50));
        // Pixel (150, 20) is 50 px right of and 30 px above the centre (100, 50).
        var world = viewport.getWorldPoint(viewport.getGeoPoint(new ScreenPoint(150, 20)));

        Assert.Equal(50.0, middle.Latitude.Degrees, 9);
        Assert.Equal(8.0, middle.Longitude.Degrees, 9);
        // 10 m a pixel; east is up the screen, so 30 px up is 300 m east and 50 px right 500 m south.
        Assert.Equal(300.0, world.X.MeterValue, 3);
        Assert.Equal(-500.0, world.Y.MeterValue, 3);
    }

    [Fact]
    public void PanningMovesTheCentreToThePixelAndBackByTheWorldOffset()
    {
        var viewport = View(0);
        var camera = viewport.Camera;
        var start = camera.Center;
        // Pixel (140, 40) is 40 px right of and 10 px above the centre, matching the pan of 40 and
        // -10 below.
        var target = viewport.getGeoPoint(new ScreenPoint(140, 40));

        camera.panViewCenter(new ScreenDistance(40), new ScreenDistance(-10));
        var moved = camera.Center;
        // The world-space difference from the moved centre back to the start is panned in world
        // units, and the centre must return to within 1e-7 degrees.
        var back = viewport.getWorldPoint(start) - viewport.getWorldPoint(moved);
        camera.panViewCenter(back.X, back.Y);

        Assert.Equal(target.Latitude.Degrees, moved.Latitude.Degrees, 9);
        Assert.Equal(target.Longitude.Degrees, moved.Longitude.Degrees, 9);
        // With orientation 0, right is east and up is north, so the pan moves the centre
        // north-east.
        Assert.True(moved.Latitude.Degrees > 50.0 && moved.Longitude.Degrees > 8.0);
        Assert.Equal(50.0, camera.Center.Latitude.Degrees, 7);
        Assert.Equal(8.0, camera.Center.Longitude.Degrees, 7);
    }
}

public class MapSourceTests
{
    [Fact]
    public void NativeDataCopyStatusesKeepTheirMeaning()
    {
        // Each native copy status maps to its own return code.
        Assert.Equal(AdvancedMappingReturnCode.NativeDataAccessInProgress, MapSet.getReturnCode(InterMAPhics.MappingErrorCode.MM_NATIVECOPY_INPROG));
        Assert.Equal(AdvancedMappingReturnCode.NativeDataAccessFailed, MapSet.getReturnCode(InterMAPhics.MappingErrorCode.MM_NATIVECOPY_FAIL));
        Assert.Equal(AdvancedMappingReturnCode.NativeDataAccessSuccessful, MapSet.getReturnCode(InterMAPhics.MappingErrorCode.MM_NATIVECOPY_SUCCESS));
    }

    [Fact]
    public void PlainMapSetLetsACopyGoOnAtEachProgressReport()
    {
        // 0 lets the copy go on at a progress report.
        Assert.Equal(0, new BasicMapSet().copyProgressCallback(50.0, "chart"));
    }

    private sealed class Monitor : MapSourceMonitor
    {
        /// <summary>
        /// Monitor, Config and Source only attach a newly created native object, so they can be
        /// instantiated in the test.
        /// </summary>
        public unsafe Monitor() => setNativeObject((InterMAPhics.Object*)InterMAPhics.Native.Create());
    }

    private sealed class Config : MapSourceConfig
    {
        public unsafe Config() => setNativeObject((InterMAPhics.Object*)InterMAPhics.Native.Create());
    }

    private sealed class Source : MapSource
    {
        public unsafe Source() => setNativeObject((InterMAPhics.Object*)InterMAPhics.Native.Create());
    }

    /// <summary>
    /// NoInlining keeps the monitor local inside this frame, so once the method returns only the
    /// owner holds a strong reference, and the WeakReference shows whether that reference is
    /// enough.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static WeakReference Register(Action<MapSourceMonitor> register)
    {
        var monitor = new Monitor();
        register(monitor);
        return new WeakReference(monitor);
    }

    [Fact]
    public void RegisteredMonitorStaysAliveWhileItsOwnerIs()
    {
        var config = new Config();
        var source = new Source();
        var viaConfig = Register(m => config.Monitor = m);
        var viaSource = Register(m => source.Monitor = m);

        // Collect, run finalizers, then collect again, so objects released only through
        // finalization are reclaimed too.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        Assert.True(viaConfig.IsAlive);
        Assert.True(viaSource.IsAlive);
        // KeepAlive keeps the owners reachable past the collections and asserts, so a dead monitor
        // cannot be caused by a dead owner.
        GC.KeepAlive(config);
        GC.KeepAlive(source);
    }
}
