/*
 * Maps an old orientation name to a fresh camera with a fixed id, short name, position, colour and
 * angles, then attaches the stored camera model and focal length. Each switch arm accepts two
 * names for the same camera (Center or DOWN, Left or PORTSIDE and so on); every other value, such
 * as Undefined or Nadir, yields no camera.
 */
namespace VelvaTo.CameraSystem
{
    /// <summary>
    /// Rebuilds a camera configuration for old image logs that hold only the installed orientation
    /// and the focal length. Ids, names and angles follow the five-position system (nadir, NIR,
    /// front, left, back, right).
    /// </summary>
    public static class CameraConfigurationCreator
    {
        public static bool GetCameraConfigurationBasedOnOldOrientationType(CameraOrientationType orientationType, string cameraModel, int focalLength, out CameraConfiguration cameraConfiguration)
        {
            // For example PORTSIDE gives id 4, name 'L', position Left, RGB, yaw -90, pitch 48 and
            // roll 90, the same as Left.
            cameraConfiguration = orientationType switch
            {
                CameraOrientationType.Center or CameraOrientationType.DOWN => Create(1, "ND", CameraPosition.Center, CameraColor.RGB, 0, 90, 0),
                CameraOrientationType.NIR or CameraOrientationType.CALIB => Create(2, "I", CameraPosition.Center, CameraColor.NIR, 0, 90, 0),
                CameraOrientationType.Front or CameraOrientationType.OVERSIDE => Create(3, "F", CameraPosition.Front, CameraColor.RGB, 0, 45, 0),
                CameraOrientationType.Left or CameraOrientationType.PORTSIDE => Create(4, "L", CameraPosition.Left, CameraColor.RGB, -90, 48, 90),
                CameraOrientationType.Back or CameraOrientationType.AFTSIDE => Create(5, "B", CameraPosition.Back, CameraColor.RGB, 0, 135, 0),
                CameraOrientationType.Right or CameraOrientationType.STARBOARD => Create(6, "R", CameraPosition.Right, CameraColor.RGB, 90, 48, 90),
                _ => null,
            };

            // Here the out value is null and the method reports false, so callers test the result
            // before using the camera.
            if (cameraConfiguration == null)
            {
                return false;
            }

            cameraConfiguration.HwCameraConfiguration = new HwCameraConfiguration { CameraModel = cameraModel, FocalLength = focalLength };
            return true;
        }

        private static CameraConfiguration Create(int id, string name, CameraPosition position, CameraColor color, double yaw, double pitch, double roll)
        {
            // No parent system, so the name is not checked against other cameras until the camera
            // is added to one; the sensor rotation is always Rotate0.
            return new CameraConfiguration(null)
            {
                Id = id,
                Name = name,
                Position = position,
                ColorType = color,
                Orientation = CameraOrientation.Rotate0,
                Yaw = yaw,
                Pitch = pitch,
                Roll = roll,
            };
        }
    }
}
