/*
 * Holds one camera's settings as change-notifying properties: every setter goes through Set, which
 * raises PropertyChanged only when the value differs, and the owning CameraSystemConfiguration
 * re-raises those events as a change of its Cameras. The parent link also lets IsValidName check a
 * name against the other cameras of the same system.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using VelvaTo.JsonConverters;

namespace VelvaTo.CameraSystem
{
    /// <summary>
    /// One camera of a camera system: its mount (position, yaw, pitch, roll), colour, sensor
    /// rotation and hardware. Compared by reference.
    /// </summary>
    [JsonConverter(typeof(CameraConfigurationJsonConverter))]
    public class CameraConfiguration : INotifyPropertyChanged
    {
        /// <summary>
        /// Null for a camera built without a system (CameraConfigurationCreator does this), which
        /// turns off the duplicate-name check until SetParentCameraSystem gives one.
        /// </summary>
        private CameraSystemConfiguration _parent;
        private int _id;
        private string _name;
        private CameraPosition _position;
        private CameraColor _colorType;
        private CameraOrientation _orientation;
        private double _yaw;
        private double _pitch;
        private double _roll;
        private HwCameraConfiguration _hwCameraConfiguration;
        private string _hwCameraSerial;

        public CameraConfiguration(CameraSystemConfiguration parent)
        {
            _parent = parent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get => _id; set => Set(ref _id, value); }

        /// <summary>
        /// Short name; it is part of the preview file names.
        /// </summary>
        public string Name { get => _name; set => Set(ref _name, value); }

        public CameraPosition Position { get => _position; set => Set(ref _position, value); }

        public CameraColor ColorType { get => _colorType; set => Set(ref _colorType, value); }

        public CameraOrientation Orientation { get => _orientation; set => Set(ref _orientation, value); }

        /// <summary>
        /// Installation angles in degrees
        /// </summary>
        public double Yaw { get => _yaw; set => Set(ref _yaw, value); }

        public double Pitch { get => _pitch; set => Set(ref _pitch, value); }

        public double Roll { get => _roll; set => Set(ref _roll, value); }

        public HwCameraConfiguration HwCameraConfiguration { get => _hwCameraConfiguration; set => Set(ref _hwCameraConfiguration, value); }

        public string HwCameraSerial { get => _hwCameraSerial; set => Set(ref _hwCameraSerial, value); }

        /// <summary>
        /// Only stores the link; adding the camera to the system's list and subscribing to its
        /// changes is done by the system's AddAndSubscribeToCamera.
        /// </summary>
        public void SetParentCameraSystem(CameraSystemConfiguration parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// A name must be non-empty, usable in a file name and not held by another camera of the
        /// same system.
        /// </summary>
        public bool IsValidName(string name, out string err)
        {
            err = "";
            if (string.IsNullOrWhiteSpace(name))
            {
                err = "The camera name is empty";
                return false;
            }

            // Path.GetInvalidFileNameChars covers characters such as ':' and '\', so a name like
            // 'L:1' is refused here.
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                err = $"The camera name '{name}' holds characters not allowed in a file name";
                return false;
            }

            // The comparison is ordinal and case-sensitive, so 'nd' may sit next to 'ND'; skipping
            // this camera lets a camera keep or re-enter its own name.
            if (_parent != null && _parent.Cameras.Any(cam => cam != this && cam.Name == name))
            {
                err = $"Another camera is already named '{name}'";
                return false;
            }

            return true;
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Static Equals compares strings, numbers and enums by value, so setting a property to
            // its current value raises no event and does not mark the system changed.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
