/*
 * Builds one CameraConfigViewModel per camera of a CameraSystemConfiguration. Each view model
 * receives a derived geographical name, the shared orientation flag and the shared serial-number
 * list. AddCamera creates a new camera in the underlying configuration, puts its view model at the
 * front of Cameras and raises CameraAdded, which is how CameraConfigLayoutViewModel learns of it.
 * Cameras built in the constructor raise no event; the layout reads them from Cameras instead.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using System.Linq;
using VelvaTo.CameraSystem;
using DalveRix.DataEvents;

namespace iXProcess.UiCameraSelector
{
    class CameraSystemConfigViewModel : PropertyChangedBase
    {
        public event System.Action<CameraConfigViewModel> CameraAdded;

        private readonly DataEvent<bool> _usePhysicalCameraOrientation;

        public List<string> SerialNumbers { get; set; } = new List<string>();

        public CameraSystemConfigViewModel(CameraSystemConfiguration cameraSystemConfiguration, DataEvent<bool> usePhysicalCameraOrientation)
        {
            CameraSystem = cameraSystemConfiguration;
            _usePhysicalCameraOrientation = usePhysicalCameraOrientation;
            Cameras = new BindableCollection<CameraConfigViewModel>();
            InitCameras();
        }

        public void UpdateSerialNumbers(List<string> sn)
        {
            // The same list reference is handed to every existing camera, and cameras added later
            // get it too.
            SerialNumbers = sn;
            foreach (var cam in Cameras)
            {
                cam.SerialNumbers = SerialNumbers;
            }
        }

        public CameraConfigViewModel AddCamera()
        {
            var cameraConfiguration = CameraSystem.AddNewCamera();
            var configViewModel = new CameraConfigViewModel(cameraConfiguration, GetGeographicalName(cameraConfiguration), _usePhysicalCameraOrientation, SerialNumbers);
            // The new camera is inserted at index 0, so it appears first in Cameras.
            Cameras.Insert(0, configViewModel);
            CameraAdded?.Invoke(configViewModel);
            return configViewModel;
        }

        private void InitCameras()
        {
            foreach (var cameraConfiguration in CameraSystem.Cameras)
            {
                var configViewModel = new CameraConfigViewModel(cameraConfiguration, GetGeographicalName(cameraConfiguration), _usePhysicalCameraOrientation, SerialNumbers);
                Cameras.Add(configViewModel);
            }
        }

        public CameraSystemConfiguration CameraSystem { get; }

        public string Name
        {
            get => CameraSystem.Name;
            set
            {
                CameraSystem.Name = value;
                // Raised on every set, even when the value does not change.
                NotifyOfPropertyChange("Name");
            }
        }

        public BindableCollection<CameraConfigViewModel> Cameras { get; }

        public void UpdateCameraNames()
        {
            foreach (var camera in Cameras)
            {
                camera.UpdateName();
            }
        }

        /// <summary>
        /// A camera's name is computed only once, when its view model is built; GeographicalName is
        /// get-only, so adding another camera of the same kind does not rename the existing ones.
        /// </summary>
        private string GetGeographicalName(CameraConfiguration cameraConfiguration)
        {
            string name = "";
            // Cameras sharing this camera's position and colour type, ordered by Id; the camera's
            // place in this list gives its number.
            var allSameType = CameraSystem.Cameras.Where(cam => cam.Position == cameraConfiguration.Position && 
                                                                cam.ColorType == cameraConfiguration.ColorType)
                     .OrderBy(cam => cam.Id).ToList();

            // NIR cameras start from the configuration's Name; RGB cameras start from a one-letter
            // code per position, for example Front gives "N".
            if (cameraConfiguration.ColorType == CameraColor.NIR)
            {
                name += cameraConfiguration.Name;
            }
            else
            {
                switch (cameraConfiguration.Position)
                {
                    case CameraPosition.Front:
                        name += "N";
                        break;
                    case CameraPosition.Left:
                        name += "W";
                        break;
                    case CameraPosition.Center:
                        name += "C";
                        break;
                    case CameraPosition.Right:
                        name += "E";
                        break;
                    case CameraPosition.Back:
                        name += "S";
                        break;
                    default:
                        name += "?";
                        break;
                }
            }

            // A number is added only when two or more cameras share the type. Example: RGB Front
            // cameras with Ids 3 and 7 are named "N1" and "N2", while a single one is just "N".
            if (allSameType.Count() > 1)
            {
                var index = allSameType.IndexOf(cameraConfiguration);
                name += $"{index + 1}";
            }

            return name;
        }
    }
}
