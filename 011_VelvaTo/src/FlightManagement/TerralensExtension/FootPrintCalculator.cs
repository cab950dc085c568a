/*
 * Computes a camera image's ground footprint by rendering an offscreen 3D terrain view from the
 * photo position and reading back the terrain points under the screen corners and center. One
 * lazily created Viewport3D is shared by every call through the singleton. Each call re-aims it: a
 * fresh camera is placed at the position with the sensor's field of view and an orientation that
 * combines the aircraft attitude with the camera's installation angles. The viewport is then sized
 * to the sensor, and the caller blocks until terrain has loaded before picking points. The
 * elevation source is swapped through ElevationMapSource, and the corner polygon is tested against
 * a separately locked list of region-of-interest polygons.
 */
using SolviZa;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Math = System.Math;

namespace VelvaTo.FlightManagement.TerralensExtension;

/// <summary>
/// Obtained only through Instance, since the constructor is private, so all callers share one
/// viewport, one terrain layer and one ROI list.
/// </summary>
public class FootPrintCalculator
{
    #region Variables

    /// <summary>
    /// Static and incremented on each WaitForMapToLoad; printed as a three-character-wide prefix in
    /// the slow-load log so a message can be tied to a call number.
    /// </summary>
    private static int _counter = 0;
    /// <summary>
    /// Guards the viewport, its camera and the terrain layer. It is re-entered on the same thread
    /// (CalcFootprintCorners → Viewport getter → InitViewport), which C# Monitor locks allow.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Separate from _lock so ROI list edits need not wait for a render in progress.
    /// </summary>
    private readonly object _lockRoi = new();
    private static FootPrintCalculator? _instance = null;
    /// <summary>
    /// Created on first access through the Viewport property, not in the constructor.
    /// </summary>
    private Viewport3D? _viewport = null;
    /// <summary>
    /// Null means no elevation data; InitViewport attaches this layer to a newly created viewport
    /// when it is set.
    /// </summary>
    private MapLayer? _terrainMapLayer = null;
    private static int _count = 0;
    /// <summary>
    /// Read and written only while holding _lockRoi.
    /// </summary>
    private readonly List<GeoPolygon> _roiPolygons;

    #endregion

    private FootPrintCalculator()
    {
        _roiPolygons = new List<GeoPolygon>();
    }

    #region Public Functions

    /// <summary>
    /// Calculate footprints found by creating a viewport image based on imagePosition
    /// </summary>
    /// <param name="imagePosition">Image position to calculate footprints at</param>
    /// <param name="cameraConfiguration">Camera configuration to use for calculations</param>
    /// <returns>List of foot print corners</returns>
    public List<GeoPoint> CalcFootprintCorners(Position imagePosition, CameraSystem.CameraConfiguration cameraConfiguration,
        out GeoPoint drapeCenter, out bool isInROI)
    {
        // The whole sequence holds the lock because camera, size and loaded terrain are shared;
        // another thread re-aiming the camera between setup and point picking would yield corners
        // for the wrong pose.
        lock (_lock)
        {
            #region Initialize viewport and camera
            InitViewportCamera(imagePosition, cameraConfiguration);
            #endregion


            #region Get angular size of assumed viewport (SENSOR_CAMERA_WIDTH and SENSOR_CAMERA_HEIGHT)
            // The rounded sensor dimensions in millimetres are used directly as the pixel
            // coordinates for point picking.
            var (width, height) = MatchViewportSizeAndCameraSensor(cameraConfiguration.HwCameraConfiguration);
            #endregion

            // Terrain is queried only after loading completes and the viewport has been updated,
            // so the picks hit loaded terrain.
            WaitForMapToLoad();

            // drapeCenter is assigned here, before validation, so the caller receives it even when
            // the method then returns null.
            var list = ExtractGeoPointsFromViewport(width, height, out drapeCenter);

            // On a failed corner the method returns null with isInROI false, so callers must check
            // for null.
            if (!ValidatePoints(list!, imagePosition))
            {
                isInROI = false;
                return null!;
            }

            ////Convert list of GeoPoint3D to GeoPoint
            var listOut = list.Select(p => p.GeoPoint2D).ToList();

            // _lockRoi is taken while _lock is held; the ROI methods take only _lockRoi, so the
            // two locks are always acquired in this order.
            CheckIfIsInRoi(listOut, out isInROI);

            return listOut;
        }
    }

    /// <summary>
    /// Polls every 10 ms and exits only once the viewport reports loading complete. After 1000
    /// polls (about 10 s) it logs on every further poll; a load longer than 20 polls is logged with
    /// its time, e.g. 35 polls gives "Map loaded in 350ms".
    /// </summary>
    private void WaitForMapToLoad()
    {
        _counter++;

        var counter = 0;
        // Wait until terrain is finished rendering.
        while (!Viewport.isMapLoadingComplete())
        {
            counter++;
            Thread.Sleep(10);
            
            if (counter > 1000)
            {
                Logger.LogDebug($"DTM is still not loaded after {counter*10}ms");
            }
        }
        if (counter > 20)
        {
            Logger.LogDebug($"{_counter,3}:Map loaded in {counter*10}ms");
        }

        // A final update after loading, so the frame used for point picking reflects the loaded
        // terrain.
        Viewport.update();
    }

    /// <summary>
    /// Runs the same camera, size and load-wait steps as CalcFootprintCorners but picks no points,
    /// leaving the shared viewport aimed at this pose with its terrain loaded.
    /// </summary>
    public void PrimeTerralensForFootprintCornerCalculation(Position imagePosition, CameraSystem.CameraConfiguration cameraConfiguration)
    {
        lock (_lock)
        {
            #region Initialize viewport and camera

            InitViewportCamera(imagePosition, cameraConfiguration);

            #endregion

            #region Get angular size of assumed viewport (SENSOR_CAMERA_WIDTH and SENSOR_CAMERA_HEIGHT)

            MatchViewportSizeAndCameraSensor(cameraConfiguration.HwCameraConfiguration);

            #endregion

            WaitForMapToLoad();
        }
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Called only from the Viewport getter when no viewport exists yet.
    /// </summary>
    private void InitViewport()
    {
        lock (_lock)
        {
            var renderer = new OpenGLOffscreenRenderer();

            var viewport = new Viewport3D(renderer);

            // Placeholder size; MatchViewportSizeAndCameraSensor resizes the viewport to the
            // sensor before any point picking.
            viewport.onSize(100, 100);

            // Flag to make sure map is really loaded before making the image
            viewport.setMapLoadingTracked(true);

            // A terrain layer set earlier through ElevationMapSource is attached to the new
            // viewport.
            if (_terrainMapLayer != null)
            {
                viewport.update();

                viewport.add(_terrainMapLayer);             

            }

            viewport.update();

            _viewport = viewport;
        }
    }

    /// <summary>
    /// A new Camera3D replaces the previous one on every call, so no camera state carries over
    /// between poses. Field of view comes from the hardware FOV in degrees, and the orientation
    /// comes from GetRotatedYawPitchRoll. The angles used are returned.
    /// </summary>
    private (Angle Yaw, Angle Pitch, Angle Roll) InitViewportCamera(Position imagePosition,
        CameraSystem.CameraConfiguration cameraConfiguration)
    {
        // New camera to take picture of viewport
        var camera = new Camera3D();

        // Set Terralens viewport to our new camera
        Viewport.Camera = camera;

        camera.ViewPosition = ConvertPositionToGeoPoint3D(imagePosition);
        camera.FieldOfViewX = new DegreeAngle(cameraConfiguration.HwCameraConfiguration.Fov.WidthDegree);
        camera.FieldOfViewY = new DegreeAngle(cameraConfiguration.HwCameraConfiguration.Fov.HeightDegree);

        var (yaw, pitch, roll) = GetRotatedYawPitchRoll(imagePosition, cameraConfiguration);

        camera.Orientation =
            new Orientation3D(yaw, pitch, roll);

        return(yaw, pitch, roll);
    }

    /// <summary>
    /// Match viewport size and camera sensor size
    /// </summary>
    /// <param name="cameraConfiguration">camera configuration</param>
    /// <returns>Sensor width and height</returns>
    private (int Width, int Height) MatchViewportSizeAndCameraSensor(CameraSystem.HwCameraConfiguration cameraConfiguration)
    {
        var sensorCameraWidth = (int)Math.Round(cameraConfiguration.Sensor.WidthMm);
        var sensorCameraHeight = (int)Math.Round(cameraConfiguration.Sensor.HeightMm);
        var viewportWidth = sensorCameraWidth + 1;
        var viewportHeight = sensorCameraHeight + 1;

        // Only update viewport size if it's required
        if (Viewport.getWidth() != viewportWidth || Viewport.getHeight() != viewportHeight)
        {
            Viewport.onSize(viewportWidth, viewportHeight);
        }

        // Always updated so the camera set in InitViewportCamera takes effect even when the size
        // is unchanged.
        Viewport.update();

        return(sensorCameraWidth, sensorCameraHeight);
    }

    /// <summary>
    /// Transform photo position into required for Terralens object
    /// </summary>
    /// <param name="position">Photo position</param>
    /// <returns>The Terralens object</returns>
    private GeoPoint3D ConvertPositionToGeoPoint3D(Position position)
    {
        return new GeoPoint3D(
            new DegreeAngle(position.Latitude),
            new DegreeAngle(position.Longitude),
            new Meter(position.Altitude));

    }

    /// <summary>
    /// Get GeoPoints from 4-corners of viewport plus position of viewport center
    /// </summary>
    /// <param name="width">Width of viewport in pixels</param>
    /// <param name="height">Height of viewport in pixels</param>
    /// <param name="drapeCenter">Position of viewport center</param>
    /// <returns>List of GeoPoints</returns>
    private List<GeoPoint3D> ExtractGeoPointsFromViewport(int width, int height, out GeoPoint drapeCenter)
    {
        var result = new List<GeoPoint3D>();

        // Get 4-corners of viewport
        drapeCenter = Viewport.getGeoPointAtTerrain(new ScreenPoint(width/2, (height/2))).GeoPoint2D;

        // Corners go top-left, top-right, bottom-right, bottom-left, which is clockwise in screen
        // coordinates; ValidatePoints checks all four.
        result.Add(Viewport.getGeoPointAtTerrain(new ScreenPoint(0, 0)));
        result.Add(Viewport.getGeoPointAtTerrain(new ScreenPoint(width, 0)));
        result.Add(Viewport.getGeoPointAtTerrain(new ScreenPoint(width, height))); 
        result.Add(Viewport.getGeoPointAtTerrain(new ScreenPoint(0, height)));

        return result;
    }

    /// <summary>
    /// From photo position and camera configuration, calculates rotated yaw, pitch, role
    /// </summary>
    /// <param name="imagePosition">Photo position</param>
    /// <param name="cameraConfiguration">Camera configuration</param>
    /// <returns>Camera orientation</returns>
    public (Angle Yaw, Angle Pitch, Angle Roll) GetRotatedYawPitchRoll(Position imagePosition, 
        CameraSystem.CameraConfiguration cameraConfiguration)
    {
        // Pitch and roll are negated before conversion while yaw keeps its sign.
        var rotationMat_uav = Helper.yawPitchRollToMatrix(
            new DegreeAngle(imagePosition.Yaw).Radians,
            new DegreeAngle(-imagePosition.Pitch).Radians,
            new DegreeAngle(-imagePosition.Roll).Radians
        );

        var (yawInstallationAngle, pitchInstallationAngle, rollInstallationAngle) = GetCameraInstallationAngles(cameraConfiguration);

        var rotationMat_camera = Helper.yawPitchRollToMatrix(yawInstallationAngle.Radians, pitchInstallationAngle.Radians, rollInstallationAngle.Radians);
        var rotationMat_compound = Helper.MultiplyRotationMatrix(rotationMat_uav, rotationMat_camera);

        var (yaw, pitch, roll) = ExtractAnglesFromMatrix(rotationMat_compound, imagePosition);

        return (yaw, pitch, roll);
    }

    /// <summary>
    /// Inverts yawPitchRollToMatrix: pitch = −asin(r31), roll = atan2(r32, r33), yaw = atan2(r21,
    /// r11). Dividing by cosPitch keeps the signs because cosPitch &gt; 0 for pitch in (−90°, 90°).
    /// Example: the identity matrix gives r31 = 0, so all three angles are 0.
    /// </summary>
    private (Angle Yaw, Angle Pitch, Angle Roll) ExtractAnglesFromMatrix(Helper.RotationMatrix mat, Position imagePosition)
    {
        Angle yaw;
        Angle pitch;
        Angle roll;

        if (mat.r31 != 1 && mat.r31 != -1)
        {
            var pitchRadians = -Math.Asin(mat.r31);
            var cosPitch = Math.Cos(pitchRadians);
            roll = new Angle(Math.Atan2(mat.r32 / cosPitch, mat.r33 / cosPitch));
            pitch = new Angle(pitchRadians);
            yaw = new Angle(Math.Atan2(mat.r21 / cosPitch, mat.r11 / cosPitch));
        }
        else if (mat.r31 == -1)
        {
            var yawRadians = new DegreeAngle(imagePosition.Yaw).Radians;

            yaw = new Angle(yawRadians);
            pitch = new Angle(Math.PI / 2);
            roll = new Angle(yawRadians + Math.Atan2(mat.r12, mat.r13));

        }
        else
        {
            var yawRadians = new DegreeAngle(imagePosition.Yaw).Radians;

            yaw = new Angle(yawRadians);
            pitch = new Angle(-Math.PI / 2);
            roll = new Angle(-yawRadians + Math.Atan2(-mat.r12, -mat.r13));

        }

        return(yaw, pitch, roll);
    }

    /// <summary>
    /// Installation angles are read in degrees from the configuration and returned in yaw, pitch,
    /// roll order to match the matrix call.
    /// </summary>
    private (Angle Yaw, Angle Pitch, Angle Roll) GetCameraInstallationAngles(CameraSystem.CameraConfiguration cameraConfiguration)
    {
        var pitchInstallationAngle = new DegreeAngle(cameraConfiguration.Pitch);
        var rollInstallationAngle = new DegreeAngle(cameraConfiguration.Roll);
        var yawInstallationAngle = new DegreeAngle(cameraConfiguration.Yaw);

        return(yawInstallationAngle, pitchInstallationAngle, rollInstallationAngle);
    }

    /// <summary>
    /// A corner whose latitude or longitude equals exactly −1 radians is treated as a pick that
    /// missed the terrain, and any such corner fails the whole footprint.
    /// </summary>
    private bool ValidatePoints(IList<GeoPoint3D> list, Position imagePosition)
    {
        foreach (var point in list)
        {
            if (point.Latitude.Radians == -1 || point.Longitude.Radians == -1)
            {
                var msg = $"FootprintCalculator: Couldn't find all corners. Using Image taken coordinates: {imagePosition.Latitude} {imagePosition.Longitude} ALT{imagePosition.Altitude}";
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Double modulo maps any yaw into [0, 360), e.g. −30 → 330 (Front) and 450 → 90 (Right).
    /// Sectors are 90° wide and centred on 0, 90, 180 and 270; boundary values go to the next
    /// sector clockwise, so 45 → Right and 315 → Front.
    /// </summary>
    public CaptureVector GetCaptureVector(double yaw)
    {
        //Yaw corrections - must be possitive and sit inside 0-360 range
        yaw = ((yaw % 360) + 360) % 360;
        if (yaw < 0 || yaw > 360)
        {
            //Yaw value is not in 0-360 range
            return CaptureVector.Unknown;
        }

        if (yaw < 45 || yaw >= 315)
        {
            //Forward
            return CaptureVector.Front;
        }

        if (yaw >= 45 && yaw < 135)
        {
            //Turned right 90
            return CaptureVector.Right;
        }

        if (yaw >= 135 && yaw < 225)
        {
            //Turned right 180
            return CaptureVector.Back;
        }

        if (yaw >= 225 && yaw < 315)
        {
            //Turned right 270 or left 90
            return CaptureVector.Left;
        }

        return CaptureVector.None;
    }

    /// <summary>
    /// GetCaptureVector returns only Front, Right, Back, Left, Unknown or None; Down, Up and
    /// Horizon are not produced in this class.
    /// </summary>
    public enum CaptureVector
    {
        Unknown = 0,
        None,
        Down,
        Up,
        Left,
        Right,
        Front,
        Back,
        Horizon
    }

    #endregion

    #region ROI Calculations
    /// <summary>
    /// Returns false when the ROI list is empty, and true at the first ROI polygon that intersects
    /// the footprint. An exception from one intersection test is logged, that polygon counts as no
    /// hit, and the loop continues.
    /// </summary>
    public void CheckIfIsInRoi(List<GeoPoint> points, out bool isInROI)
    {
        lock (_lockRoi)
        {
            isInROI = false;
            
            if (_roiPolygons == null || !_roiPolygons.Any())
            {
                return;
            }

            foreach (var geoPolygon in _roiPolygons)
            {
                try
                {
                    var intersects = PrimitiveIntersection.isIntersecting(geoPolygon, new GeoPolygon(points));

                    if (intersects)
                    {
                        isInROI = true;
                        break;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning("FootPrintCalculator error: " + e.Message);
                }
            }
        }
    }

    /// <summary>
    /// Duplicates are allowed; the same polygon added twice is stored twice.
    /// </summary>
    public void AddRoiPolygon(GeoPolygon geoPolygon)
    {
        lock (_lockRoi)
            _roiPolygons.Add(geoPolygon);
    }

    /// <summary>
    /// List.Remove removes only the first matching entry and returns false, without throwing, when
    /// none matches.
    /// </summary>
    public void RemoveRoiPolygon(GeoPolygon geoPolygon)
    {
        lock (_lockRoi)
        {
            try
            {
                _roiPolygons.Remove(geoPolygon);
            }
            catch (Exception e)
            {
                Logger.LogDebug("FootprintCalculator: failed removing ROi from list. " + e.Message);
            }
        }
    }

    public void ClearRoiPolygons()
    {
        lock (_lockRoi)
            _roiPolygons.Clear();
    }

    #endregion

    #region Singletone

    /// <summary>
    /// Created on first access. After DisposeInstance, the next access builds a new calculator with
    /// no viewport, terrain layer or ROI polygons.
    /// </summary>
    public static FootPrintCalculator Instance => _instance ??= new FootPrintCalculator();

    public static void DisposeInstance()
    {
        _instance = null;
    }

    #endregion

    #region Helpers

    private class Helper
    {
        public class RotationMatrix
        {
            public double r11, r12, r13, r21, r22, r23, r31, r32, r33;
        }

        /// <summary>
        /// Builds Rz(yaw)·Ry(pitch)·Rx(roll). r31 = −sin(pitch) is what ExtractAnglesFromMatrix
        /// inverts to recover pitch.
        /// </summary>
        public static RotationMatrix yawPitchRollToMatrix(double yawRadians, double pitchRadians, double rollRadians)
        {
            var sinRoll = Math.Sin(rollRadians);
            var cosRoll = Math.Cos(rollRadians);
            var sinPitch = Math.Sin(pitchRadians);
            var cosPitch = Math.Cos(pitchRadians);
            var sinYaw = Math.Sin(yawRadians);
            var cosYaw = Math.Cos(yawRadians);

            return new RotationMatrix()
            {
                r11 = cosPitch * cosYaw,
                r12 = sinRoll * sinPitch * cosYaw - cosRoll * sinYaw,
                r13 = sinRoll * sinYaw + cosRoll * sinPitch * cosYaw,
                r21 = cosPitch * sinYaw,
                r22 = cosRoll * cosYaw + sinRoll * sinPitch * sinYaw,
                r23 = cosRoll * sinPitch * sinYaw - sinRoll * cosYaw,
                r31 = -sinPitch,
                r32 = sinRoll * cosPitch,
                r33 = cosRoll * cosPitch
            };
        }

        /// <summary>
        /// Standard 3×3 product mat1 × mat2; the operands do not commute, so swapping them changes
        /// the orientation.
        /// </summary>
        public static RotationMatrix MultiplyRotationMatrix(RotationMatrix mat1, RotationMatrix mat2)
        {
            return new RotationMatrix()
            {
                r11 = (mat1.r11 * mat2.r11) + (mat1.r12 * mat2.r21) + (mat1.r13 * mat2.r31),
                r12 = (mat1.r11 * mat2.r12) + (mat1.r12 * mat2.r22) + (mat1.r13 * mat2.r32),
                r13 = (mat1.r11 * mat2.r13) + (mat1.r12 * mat2.r23) + (mat1.r13 * mat2.r33),
                r21 = (mat1.r21 * mat2.r11) + (mat1.r22 * mat2.r21) + (mat1.r23 * mat2.r31),
                r22 = (mat1.r21 * mat2.r12) + (mat1.r22 * mat2.r22) + (mat1.r23 * mat2.r32),
                r23 = (mat1.r21 * mat2.r13) + (mat1.r22 * mat2.r23) + (mat1.r23 * mat2.r33),
                r31 = (mat1.r31 * mat2.r11) + (mat1.r32 * mat2.r21) + (mat1.r33 * mat2.r31),
                r32 = (mat1.r31 * mat2.r12) + (mat1.r32 * mat2.r22) + (mat1.r33 * mat2.r32),
                r33 = (mat1.r31 * mat2.r13) + (mat1.r32 * mat2.r23) + (mat1.r33 * mat2.r33)
            };
        }
    }

    #region MapLayer functions
    /// <summary>
    /// A non-null source replaces any existing terrain layer, disposing the old one. Null removes
    /// and disposes the layer. When no layer exists, null does nothing and logs nothing. A source
    /// title containing "?key" is logged with a fixed message instead of the title.
    /// </summary>
    public SolviZa.MapSource ElevationMapSource
    {
        set
        {
            lock (_lock)
            {
                if (value != null)
                {
                    // Reading Viewport creates the viewport when missing, so _viewport is non-null
                    // in the lines below.
                    var viewport = Viewport;

                    // Remove old  terrain map layer to be replaced with new one
                    if (_terrainMapLayer != null)
                    {
                        viewport.remove(_terrainMapLayer);
                        _terrainMapLayer.Dispose();
                    }

                    // Terrain MapSource
                    var terrain = new Terrain
                    {
                        Source = value
                    };

                    // Terrain MapLayer
                    _terrainMapLayer = new MapLayer();
                    _terrainMapLayer.add(terrain);

                    _viewport!.remove(_terrainMapLayer);
                    _viewport.update();

                    _viewport.add(_terrainMapLayer);
                    _viewport.update();

                    if (value.SourceInformation.Title.Contains("?key"))
                    {
                        Logger.LogDebug("FootPrintCalculator: using MapTiler for elevation data");
                    }
                    else
                    {
                        Logger.LogDebug("FootPrintCalculator: using " + value.SourceInformation.Title + " for elevation data");
                    }
                }
                else
                {
                    // Remove old  terrain map layer
                    var viewport = Viewport;

                    if (_terrainMapLayer != null)
                    {
                        viewport.remove(_terrainMapLayer);
                        _terrainMapLayer.Dispose();
                        _terrainMapLayer = null;
                        _viewport!.update();

                        Logger.LogDebug("FootPrintCalculator: using no elevation data");
                    }
                }
            }
        }
    }
    #endregion

    #endregion

    #region Properties

    public int CalculationCount => _count;
    /// <summary>
    /// True whenever a terrain layer is attached, i.e. the last source set through
    /// ElevationMapSource was not null.
    /// </summary>
    public bool HasElevationSource => _terrainMapLayer != null;
    /// <summary>
    /// Lazily creates the viewport under _lock; InitViewport re-enters the same lock on this
    /// thread.
    /// </summary>
    private Viewport3D Viewport
    {
        get
        {
            lock (_lock)
            {
                if (_viewport == null)
                {
                    InitViewport();
                }

                return _viewport!;
            }
        }
    }

    #endregion
}
