/*
 * Sorts the camera view models of one CameraSystemConfigViewModel into five
 * PositionLayoutViewModel buckets, one per CameraPosition, and keeps at most one camera selected.
 * The selected camera's Id is mirrored in the project's SelectedCamera event, so the selection can
 * be restored when the cameras are loaded again. SetCameraSystem swaps the source system: it
 * unhooks the old one, empties every bucket, then hooks the new one and fills the buckets from its
 * Cameras. When a bucket reports a camera whose position changed, the camera is routed back
 * through OnCameraAdded so it lands in its new bucket. Changes of UsePhysicalCameraOrientation
 * arrive through a DataEventDispatcher and make every camera refresh its displayed name.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using iXProcess.EventGroups;
using VelvaTo.CameraSystem;
using DalveRix.DataEvents;


namespace iXProcess.UiCameraSelector
{
    class CameraConfigLayoutViewModel : PropertyChangedBase, IViewAware, IDataEventHandler
    {
        public event EventHandler<ViewAttachedEventArgs> ViewAttached;
        private object _view;
        private CameraSystemConfigViewModel _cameraSystem;
        private DataEventDispatcher _dataEventDispatcher;

        public PositionLayoutViewModel ForwardCameras { get; }
        public PositionLayoutViewModel LeftCameras { get; }
        public PositionLayoutViewModel NadirCameras { get; }
        public PositionLayoutViewModel RightCameras { get; }
        public PositionLayoutViewModel AfterCameras { get; }

        /// <summary>
        /// Fixed list of the five buckets, so removals and notifications can reach each of them in
        /// one loop.
        /// </summary>
        private readonly List<PositionLayoutViewModel> _positions;
        private readonly ProjectEventGroup _projectEventGroup;

        public CameraConfigLayoutViewModel(ProjectEventGroup projectEventGroup)
        {
            _projectEventGroup = projectEventGroup;

            _positions = new List<PositionLayoutViewModel>();

            ForwardCameras = new PositionLayoutViewModel(CameraPosition.Front);
            LeftCameras = new PositionLayoutViewModel(CameraPosition.Left);
            NadirCameras = new PositionLayoutViewModel(CameraPosition.Center);
            RightCameras = new PositionLayoutViewModel(CameraPosition.Right);
            AfterCameras = new PositionLayoutViewModel(CameraPosition.Back);

            _positions.Add(ForwardCameras);
            _positions.Add(LeftCameras);
            _positions.Add(NadirCameras);
            _positions.Add(RightCameras);
            _positions.Add(AfterCameras);

            foreach (var positionLayoutViewModel in _positions)
            {
                positionLayoutViewModel.RemovedCameraConfig += OnRemovedCameraConfig;
            }

            // The dispatcher is built from the current thread's Dispatcher, so this view model has
            // to be created on the thread that should receive HandleDataEvent.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            // Client id 0 given here is the value HandleDataEvent checks to recognise this
            // subscription.
            _projectEventGroup.UsePhysicalCameraOrientation.Subscribe(_dataEventDispatcher, 0);
        }

        public void AttachView(object view, object context = null)
        {
            _view = view;
            // Raised with null event args; listeners only learn that a view is now stored.
            ViewAttached?.Invoke(this, null);
        }

        public object GetView(object context = null)
        {
            return _view;
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if (clientId == 0)
            {
                UsePhysicalCameraSettingChanged(dataEvent);
            }
        }
        public void SetCameraSystem(CameraSystemConfigViewModel cameraSystem)
        {
            // The old system is unhooked first so that cameras it adds later no longer reach this
            // layout.
            if (_cameraSystem != null)
            {
                _cameraSystem.CameraAdded -= OnCameraAdded;
            }

            // The buckets are emptied even when the new system is null, which leaves an empty
            // layout.
            ClearLayout();
            
            _cameraSystem = cameraSystem;

            if (cameraSystem != null)
            {
                _cameraSystem.CameraAdded += OnCameraAdded;
                InitLayout();
            }
        }

        /// <summary>
        /// A camera whose position is none of the five cases gets no bucket, but it is still hooked
        /// for selection below.
        /// </summary>
        public void OnCameraAdded(CameraConfigViewModel cameraConfig)
        {
            switch (cameraConfig.CameraConfiguration.Position)
            {
                case CameraPosition.Center:
                    NadirCameras.AddCamera(cameraConfig);
                    break;
                case CameraPosition.Front:
                    ForwardCameras.AddCamera(cameraConfig);
                    break;
                case CameraPosition.Left:
                    LeftCameras.AddCamera(cameraConfig);
                    break;
                case CameraPosition.Right:
                    RightCameras.AddCamera(cameraConfig);
                    break;
                case CameraPosition.Back:
                    AfterCameras.AddCamera(cameraConfig);
                    break;
            }

            cameraConfig.SelectedChanged += OnCameraSelected;
           
            //if this is the camera that was selected before reload
            if (cameraConfig.CameraConfiguration.Id == _projectEventGroup.SelectedCamera.Data)
            {
                cameraConfig.IsSelected = true;
                NotifyOfPropertyChange(() => cameraConfig.IsSelected);
            }
        }

        public void Remove(CameraConfigViewModel cameraConfig)
        {
            // Every bucket is asked; only the bucket that holds the camera changes its lists.
            foreach (var position in _positions)
            {
                position.RemoveCameraIfExist(cameraConfig);
            }
            cameraConfig.SelectedChanged -= OnCameraSelected;
        }

        private void ClearLayout()
        {
            foreach (var position in _positions)
            {
                position.RemoveAllCameras();
            }
        }

        private void InitLayout()
        {
            // Cameras already in the system raise no CameraAdded, so they are placed here one by
            // one.
            foreach (var cameraConfig in _cameraSystem.Cameras)
            {
                OnCameraAdded(cameraConfig);
            }

            foreach (var position in _positions)
            {
                position.NotifyAll();
            }
        }

        private void OnRemovedCameraConfig(CameraConfigViewModel cameraConfig)
        {
            // The bucket has already dropped the camera; adding it again places it by its new
            // Position.
            OnCameraAdded(cameraConfig);
        }

        private void OnCameraSelected(CameraConfigViewModel cameraConfigViewModel)
        {
            // Deselect events are ignored, so clearing the last selection leaves
            // SelectedCamera.Data unchanged.
            if (!cameraConfigViewModel.IsSelected)
            {
                return;
            }

            foreach (var cameraConfig in GetAllCameras())
            {
                if (cameraConfig != cameraConfigViewModel)
                {
                    // Each of these setters raises SelectedChanged again, but with IsSelected
                    // false, so the early return above stops any recursion.
                    cameraConfig.IsSelected = false;
                }
            }

            _projectEventGroup.SelectedCamera.Data = cameraConfigViewModel.CameraConfiguration.Id;
        }

        private IList<CameraConfigViewModel> GetAllCameras()
        {
            // RGB cameras of all positions come first, then NIR. A new list is built, so changes
            // to the buckets made while the caller loops do not affect the loop.
            var config = new List<CameraConfigViewModel>();
            config.AddRange(ForwardCameras.RgbCameras);
            config.AddRange(LeftCameras.RgbCameras);
            config.AddRange(NadirCameras.RgbCameras);
            config.AddRange(RightCameras.RgbCameras);
            config.AddRange(AfterCameras.RgbCameras);

            config.AddRange(ForwardCameras.NirCameras);
            config.AddRange(LeftCameras.NirCameras);
            config.AddRange(NadirCameras.NirCameras);
            config.AddRange(RightCameras.NirCameras);
            config.AddRange(AfterCameras.NirCameras);

            return config;
        }

        private void UsePhysicalCameraSettingChanged(DataEventBase dataEvent)
        {
            // The event data is not read. Before any camera system is set, nothing happens.
            _cameraSystem?.UpdateCameraNames();
        }
    }
}
