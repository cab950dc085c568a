/*
 * Holds the cameras of one CameraPosition, split into an RGB collection and a NIR collection, with
 * a flat _cameraConfigs list of everything added. Has* flags and three border brushes are derived
 * from the collection counts, and NotifyAll recomputes the brushes and announces every bound
 * property. The bucket listens to each camera's PropertyChanged: a "ColorType" change moves the
 * camera between the two collections, and a "Position" change to another position removes it and
 * raises RemovedCameraConfig so the owner can place it again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using VelvaTo.CameraSystem;

namespace iXProcess.UiCameraSelector
{
    class PositionLayoutViewModel : PropertyChangedBase
    {
        private static Brush _normalBrush;
        private static Brush _transparentBrush;
        public Brush OuterBorderBrush { get; set; }
        public Brush NirBorderBrush { get; set; }
        public Brush RgbBorderBrush { get; set; }

        static PositionLayoutViewModel()
        {
            _normalBrush = Application.Current.TryFindResource("ButtonRegularBorderBrush") as SolidColorBrush;
            // Alpha 0 makes this brush fully transparent, so the border is not visible.
            _transparentBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
        }

        private List<CameraConfigViewModel> _cameraConfigs;

        private readonly CameraPosition _position;
        public BindableCollection<CameraConfigViewModel> NirCameras { get; private set; }
        public BindableCollection<CameraConfigViewModel> RgbCameras { get; private set; }

        public PositionLayoutViewModel(CameraPosition position)
        {
            _position = position;
            _cameraConfigs = new List<CameraConfigViewModel>();
            NirCameras = new BindableCollection<CameraConfigViewModel>();
            RgbCameras = new BindableCollection<CameraConfigViewModel>();

            // Sets the brushes for the empty state before any view binds.
            NotifyAll();
        }

        public void AddCamera(CameraConfigViewModel cameraConfig)
        {
            // Colour types other than RGB and NIR are kept only in _cameraConfigs and appear in
            // neither collection.
            _cameraConfigs.Add(cameraConfig);
            switch (cameraConfig.CameraConfiguration.ColorType)
            {
                case CameraColor.RGB:
                    var newRgbCameras = RgbCameras.ToList();
                    newRgbCameras.Add(cameraConfig);
                    // A new sorted collection replaces the old one; for example, Ids [2, 5] plus 3
                    // give [2, 3, 5]. Bindings pick up the new instance through the RgbCameras
                    // notification in NotifyAll.
                    RgbCameras = new BindableCollection<CameraConfigViewModel>(newRgbCameras.OrderBy(cam => cam.CameraConfiguration.Id));
                    break;
                case CameraColor.NIR:
                    var newNirCameras = NirCameras.ToList();
                    newNirCameras.Add(cameraConfig);
                    NirCameras = new BindableCollection<CameraConfigViewModel>(newNirCameras.OrderBy(cam => cam.CameraConfiguration.Id));
                    break;
            }
            cameraConfig.PropertyChanged += OnCameraPropertyChanged;
            NotifyAll();
        }

        public void RemoveAllCameras()
        {
            // A copy is iterated because each removal also removes the camera from _cameraConfigs.
            foreach (var cameraConfig in _cameraConfigs.ToList())
            {
                RemoveCameraConfigFromList(cameraConfig);
            }
        }

        public void RemoveCameraIfExist(CameraConfigViewModel cameraConfig)
        {
            RemoveCameraConfigFromList(cameraConfig);
        }

        public void RemoveCameraConfigFromList(CameraConfigViewModel cameraConfig)
        {
            // NIR is tried only if the camera was not found in RGB. The handler is detached and
            // NotifyAll runs even when the camera was in neither list.
            if (!TryRemove(RgbCameras, cameraConfig))
            {
                TryRemove(NirCameras, cameraConfig);
            }

            TryRemove(_cameraConfigs, cameraConfig);

            cameraConfig.PropertyChanged -= OnCameraPropertyChanged;
            NotifyAll();
        }

        public void OnSelected(CameraConfigViewModel cameraConfig)
        {
            cameraConfig.OnSelected();
        }

        public event System.Action<CameraConfigViewModel> RemovedCameraConfig;
        
        private void OnCameraPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var cameraConfig = sender as CameraConfigViewModel;
            if (cameraConfig == null)
            {
                return;
            }

            // The property names are compared as literal strings.
            if (e.PropertyName == "ColorType")
            {
                MoveCameraToCorrectColorType(cameraConfig);
            }
            else if (e.PropertyName == "Position" && cameraConfig.CameraConfiguration.Position != _position)
            {
                RemoveCameraConfigFromList(cameraConfig);
                // Raised after removal, so the owner's re-add does not find the camera still
                // listed here.
                RemovedCameraConfig?.Invoke(cameraConfig);
                NotifyAll();
            }
        }

        private void MoveCameraToCorrectColorType(CameraConfigViewModel cameraConfig)
        {
            // The camera's membership is toggled without reading its new ColorType. It is appended
            // at the end of the target collection rather than re-sorted by Id.
            TryMove(RgbCameras, NirCameras, cameraConfig);
            NotifyAll();
        }

        public void NotifyAll()
        {
            // A group border is drawn only around two or more cameras of one colour, and the outer
            // border only when both colours are present. Example: 1 RGB and 2 NIR give a visible
            // NIR border, a hidden RGB border and a visible outer border.
            NirBorderBrush = HasMultiNir ? _normalBrush : _transparentBrush;
            RgbBorderBrush = HasMultiRgb ? _normalBrush : _transparentBrush;
            OuterBorderBrush = HasBothColorTypes ? _normalBrush : _transparentBrush;

            NotifyOfPropertyChange(nameof(RgbCameras));
            NotifyOfPropertyChange(nameof(NirCameras));

            NotifyOfPropertyChange(nameof(HasNir));
            NotifyOfPropertyChange(nameof(HasRgb));
            NotifyOfPropertyChange(nameof(HasMultiNir));
            NotifyOfPropertyChange(nameof(HasMultiRgb));
            NotifyOfPropertyChange(nameof(HasBothColorTypes));

            NotifyOfPropertyChange(nameof(NirBorderBrush));
            NotifyOfPropertyChange(nameof(RgbBorderBrush));
            NotifyOfPropertyChange(nameof(OuterBorderBrush));
        }

        private void TryMove(IList<CameraConfigViewModel> list1, IList<CameraConfigViewModel> list2, CameraConfigViewModel item)
        {
            // If the item is in neither list, nothing changes.
            if (TryRemove(list1, item))
            {
                list2.Add(item);
            }
            else
            {
                if (TryRemove(list2, item))
                {
                    list1.Add(item);
                }
            }
        }

        private bool TryRemove(IList<CameraConfigViewModel> list, CameraConfigViewModel item)
        {
            if (!list.Contains(item))
            {
                return false;
            }

            list.Remove(item);
            return true;
        }
        
        public bool HasNir => NirCameras.Any();
        /// <summary>
        /// A Count above 1 already implies the collection is not empty.
        /// </summary>
        public bool HasMultiNir => NirCameras.Count > 1 && HasNir;
        public bool HasRgb => RgbCameras.Any();
        public bool HasMultiRgb => RgbCameras.Count > 1 && HasRgb;
        public bool HasBothColorTypes => HasNir && HasRgb;
    }
}
