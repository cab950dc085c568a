/*
 * Round-trips a camera system configuration through System.Text.Json and checks that every camera
 * and hardware field survives. It also checks that the read system keeps handing out new ids and
 * rejecting names in use, and that camera orientation is stored by name.
 */
using System.Text.Json;
using VelvaTo.CameraSystem;

namespace VelvaTo.Tests;

public class CameraSystemJsonTests
{
    [Fact]
    public void CameraSystemRoundTripsThroughJsonWithEveryField()
    {
        var system = new CameraSystemConfiguration { Name = "Pas" };
        var camera = system.AddNewCamera();
        camera.Name = "L";
        camera.Position = CameraPosition.Left;
        camera.ColorType = CameraColor.NIR;
        camera.Orientation = CameraOrientation.Rotate90;
        camera.Yaw = -90;
        camera.Pitch = 48;
        camera.Roll = 90;
        camera.HwCameraSerial = "S7";
        var sensor = new Sensor(3.76, 53.4, 40.0, 14204, 10652);
        camera.HwCameraConfiguration = new HwCameraConfiguration("iXM-150F", new FieldOfView(sensor, 90), sensor, 90) { CameraId = "C7" };

        var read = JsonSerializer.Deserialize<CameraSystemConfiguration>(JsonSerializer.Serialize(system));

        Assert.Equal("Pas", read.Name);
        var c = Assert.Single(read.Cameras);
        Assert.Equal((1, "L", CameraPosition.Left, CameraColor.NIR, CameraOrientation.Rotate90, -90d, 48d, 90d, "S7"),
            (c.Id, c.Name, c.Position, c.ColorType, c.Orientation, c.Yaw, c.Pitch, c.Roll, c.HwCameraSerial));
        var hw = c.HwCameraConfiguration;
        Assert.Equal(("C7", "iXM-150F", 90d), (hw.CameraId, hw.CameraModel, hw.FocalLength));
        Assert.Equal((3.76, 53.4, 40.0, 14204, 10652), (hw.Sensor.PixelSizeUm, hw.Sensor.WidthMm, hw.Sensor.HeightMm, hw.Sensor.PixelsWidth, hw.Sensor.PixelsHeight));
        // The horizontal view angle is 2·atan(width / (2·focal)): 53.4 / 180 = 0.2967, atan gives
        // 0.2885 rad, so about 33.06 degrees, checked to nine decimals.
        Assert.Equal(2 * System.Math.Atan(53.4 / 180) * 180 / System.Math.PI, hw.Fov.WidthDegree, 9);
        // The diagonal is compared with the value the original object computed, not with a
        // formula.
        Assert.Equal(camera.HwCameraConfiguration.Fov.DiagonalDegree, hw.Fov.DiagonalDegree);
        // the read system hands out ids after the ones it holds, and knows the names in use
        Assert.Equal(2, read.AddNewCamera().Id);
        Assert.False(read.AddNewCamera().IsValidName("L", out _));
    }

    [Fact]
    public void MirroredOrientationReadsBackAsTheProjectFileStoresIt()
    {
        // 002 stores the flip of each camera by name (ShouldFlipCameraImages).
        string json = JsonSerializer.Serialize(new Dictionary<string, CameraOrientation> { ["L"] = CameraOrientation.Mirrored });

        // By default System.Text.Json writes enums as numbers, and no options are passed here, so
        // writing the name shows that the conversion comes with CameraOrientation itself.
        Assert.Equal("{\"L\":\"Mirrored\"}", json);
        Assert.Equal(CameraOrientation.Mirrored, JsonSerializer.Deserialize<Dictionary<string, CameraOrientation>>(json)["L"]);
    }
}
