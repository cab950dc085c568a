using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;
using VelvaTo.JsonConverters;

namespace VelvaTo.CameraSystem
{
    /// <summary>
    /// A named set of cameras (CameraSystem.json). It hands out the camera ids and reports a
    /// change of any of its cameras as a change of itself.
    /// </summary>
    [JsonConverter(typeof(CameraSystemConfigurationJsonConverter))]
    public class CameraSystemConfiguration : INotifyPropertyChanged
    {
        private string _name;
        private int _nextCameraId = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public List<CameraConfiguration> Cameras { get; } = new List<CameraConfiguration>();

        /// <summary>
        /// Adds a camera of this system with the next free id.
        /// </summary>
        public CameraConfiguration AddNewCamera()
        {
            var camera = new CameraConfiguration(this) { Id = _nextCameraId++ };
            AddAndSubscribeToCamera(camera);
            return camera;
        }

        /// <summary>
        /// Adds the given camera objects themselves (no copies), then moves the id count past them.
        /// </summary>
        public void AddCameras(IEnumerable<CameraConfiguration> cameras)
        {
            foreach (var camera in cameras.ToList())
            {
                AddAndSubscribeToCamera(camera);
            }

            UpdateCamerasIdCount();
        }

        public void AddAndSubscribeToCamera(CameraConfiguration camera)
        {
            Cameras.Add(camera);
            camera.PropertyChanged += OnCameraPropertyChanged;
            OnPropertyChanged(nameof(Cameras));
        }

        public void RemoveCamera(CameraConfiguration camera)
        {
            if (camera == null || !Cameras.Remove(camera))
            {
                return;
            }

            camera.PropertyChanged -= OnCameraPropertyChanged;
            OnPropertyChanged(nameof(Cameras));
        }

        /// <summary>
        /// The next new camera gets an id above every id in the system.
        /// </summary>
        public void UpdateCamerasIdCount()
        {
            _nextCameraId = Cameras.Count == 0 ? 1 : Cameras.Max(cam => cam.Id) + 1;
        }

        private void OnCameraPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Cameras));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
