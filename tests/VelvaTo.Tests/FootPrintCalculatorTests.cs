using SolviZa;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.TerralensExtension;

namespace VelvaTo.Tests;

public class FootPrintCalculatorTests
{
    [Fact]
    public void NadirFootprintLiesAroundThePointBelowTheCamera()
    {
        var sensor = new Sensor(4.6, 40, 30, 8696, 6522);
        CameraConfigurationCreator.GetCameraConfigurationBasedOnOldOrientationType(CameraOrientationType.Center, "IXM", 50, out var camera);
        camera.HwCameraConfiguration = new HwCameraConfiguration("IXM", new FieldOfView(sensor, 50), sensor, 50);
        var position = new Position { Latitude = 56, Longitude = 10, Altitude = 1000 };

        var corners = FootPrintCalculator.Instance.CalcFootprintCorners(position, camera, out var center, out _);

        Assert.Equal(4, corners.Count);
        // The view centre and the middle of the corners lie within a metre of the point below the camera.
        var below = new LatLongPoint(new DegreeAngle(56), new DegreeAngle(10));
        var middle = new LatLongPoint(new DegreeAngle(corners.Average(c => c.Latitude.Degrees)),
            new DegreeAngle(corners.Average(c => c.Longitude.Degrees)));
        Assert.InRange(new PolarPoint(below.getRangeAndBearing(center)).Range.MeterValue, 0, 1);
        Assert.InRange(new PolarPoint(below.getRangeAndBearing(middle)).Range.MeterValue, 0, 1);
        var across = new PolarPoint(corners[0].getRangeAndBearing(corners[1])).Range.MeterValue;
        var along = new PolarPoint(corners[1].getRangeAndBearing(corners[2])).Range.MeterValue;
        // 40 x 30 mm at 50 mm from 1000 m spans 800 x 600 m; the corners sit on pixels 40 and 30 of a
        // view one pixel larger, so the footprint is 40/41 and 30/31 of that.
        Assert.InRange(across, 800 * 40 / 41.0 - 5, 800 * 40 / 41.0 + 5);
        Assert.InRange(along, 600 * 30 / 31.0 - 5, 600 * 30 / 31.0 + 5);
    }

    [Fact]
    public void LevelNadirImageKeepsItsHeadingAsItsYaw()
    {
        CameraConfigurationCreator.GetCameraConfigurationBasedOnOldOrientationType(CameraOrientationType.Center, "IXM", 50, out var camera);
        var position = new Position { Latitude = 56, Longitude = 10, Altitude = 1000, Yaw = 30 };

        var (yaw, _, _) = FootPrintCalculator.Instance.GetRotatedYawPitchRoll(position, camera);

        Assert.Equal(30, yaw.Degrees, 6);
    }
}
