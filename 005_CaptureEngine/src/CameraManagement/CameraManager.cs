using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CaptureEngine.Contract;
using CaptureEngine.ImageManagement;
using CaptureEngine.InternalInterfaces;
using EngineUtils;
using P1.CameraSdk;

namespace CaptureEngine.CameraManagement
{
    /// <summary>
    /// Responsible for discovering Cameras on the network.
    /// </summary>
    internal sealed class CameraManager
    : Disposable
    , IDisposableCameraManager
    , ICaptureSdkObserver
    {
        /// <summary>
        /// Creates a new instance of <see cref="CameraManager"/>.
        /// </summary>
        private CameraManager()
        {
            // The camera list is only changed from tasks started on the notification loop's
            // scheduler, so scans, IP searches and filter changes never interleave.
            _cameras = new NotifyCollection<IDisposableCamera>();

            // CameraClosed4P triggers a rescan rather than OnCameraClosed, so a closed camera is
            // dropped from the list; OnCameraClosed is not registered for any event.
            _eventHandlers = new Dictionary<SdkEventId, Action<ICaptureSdkNotification>>(Enum.GetValues(typeof(SdkEventId)).Length)
            {
                { SdkEventId.CameraListChanged, OnCameraListChanged },
                { SdkEventId.CameraClosed4P, OnCameraListChanged },
                { SdkEventId.CameraOpened4P, OnCameraOpened },
                { SdkEventId.PgCameraListChanged, OnCameraListChanged },

            };

            // The loop must exist before the first scan because its scheduler is the one every
            // list change runs on.
            _cameraSdkEventLoop = Notifications.StartNotificationLoop(this);

            _camerasNotificationContext = _cameraSdkEventLoop.Scheduler;
            _camerasNotificationTaskFactory = new TaskFactory(_camerasNotificationContext);

            // The initial scan is queued, not run inline, so the constructor returns before the
            // camera list is filled.
            _camerasNotificationTaskFactory.StartNew(ScanForCameras);
        }

        /// <summary>
        /// Explicitly sets a new logger for the underlying Sdk.
        /// </summary>
        /// <param name="logger">The logger to be set.</param>
        void ICameraManager.SetLogger(ILogger logger)
        {
            Logger.SetLogger(logger);
            
            // The handler captures this logger; a later SetLogger call replaces both the handler
            // and the static logger.
            Sdk.Get.SetLoggingHandler((level, message) =>
            {
                switch (level)
                {
                    case Sdk.LogMessageLevel.Error:
                        logger.LogError(message);
                        break;
                    case Sdk.LogMessageLevel.Warning:
                        // SDK warnings are logged at information level, the same as info messages.
                        logger.LogInformation(message);
                        break;
                    case Sdk.LogMessageLevel.Info:
                        logger.LogInformation(message);
                        break;
                    case Sdk.LogMessageLevel.Trace:
                        // Trace messages are forwarded only while InVerboseMode is set, and the
                        // flag is read at the moment each message arrives.
                        if (InVerboseMode)
                        {
                            logger.LogDebug(message);
                        }
                        break;
                    default:
                        // An SDK level outside these four throws inside the SDK's logging
                        // callback.
                        throw new ArgumentOutOfRangeException(nameof(level), level, null);
                }
            });
        }

        /// <summary>
        /// Gets the current version of the camera SDK.
        /// </summary>
        /// <returns>The version of the camera SDK.</returns>
        Version ICameraManager.GetSdkVersion()
        {
            return Sdk.Get.GetVersion();
        }

        /// <summary>
        /// Gets the Build Hash, which is a git commit id, which is the newest commit when the SDK was built.
        /// </summary>
        /// <returns>The Build Hash of the camera SDK.</returns>
        string ICameraManager.GetSdkBuild()
        {
            return Sdk.Get.GetBuildHash();
        }

        IReadOnlyNotifyCollection<ICamera> ICameraManager.Cameras => _cameras;

        /// <summary>
        /// P/Gurus with Firmware Version 1.2.0: Enable PG13 mode
        ///
        /// PG13 mode allows the use of manual focus lenses with smart features.
        ///
        /// The mode is turned off by default. In this state, smart
        /// features are disabled while the user composes the photo. The result
        /// is that the user should be able to preview a properly exposed image
        /// at an accurate angle of view.
        ///
        /// Manual focus lenses must be manually "stopped down" to the proper
        /// f-stop immediately before a photo is taken. The f-stop is usually
        /// decreased to the maximum f-stop. Once the image is captured, the
        /// f-stop is increased to its original value (to allow the camera to
        /// meter using a higher F-stop if needed). If the lens is 
        /// "focus-by-wire", then the focus motor is decoupled.
        /// </summary>
        public bool InVerboseMode
        {
            get => _inVerboseMode;
            set
            {
                // Calling the native setter only on a real change avoids a repeated native call
                // when the same value is assigned again.
                if (_inVerboseMode == value) return;
                // The native flag is set before the field, so if the call throws the cached value
                // still reflects the previous state.
                CsC_EnablePG13(value ? 1 : 0);
                _inVerboseMode = value;
            }
        }

        [DllImport("CameraSdkCBindingsForCs")]
        private static extern void CsC_EnablePG13(int enable);

        /// <summary>
        /// Triggers a search for a Camera, to be discoverable. Your callback will report that as a new Camera. If you call ConnectWithDocker(... IP address of the docker ...) you will find a new Camera with its <see cref="ICamera.LinkType"/> = <see cref="LinkType.UsbDock"/>.
        /// </summary>
        /// <param name="ipAddress">IP address of the device in ASCII, ie: "192.168.1.1". If it's the last used one, put NULL instead.</param>
        /// <param name="timeoutSec">The timeout for this operation, in seconds. 1-60 valid values.</param>
        /// <param name="password">A password used to authenticate in the device. If not provided, a default one will be used. To fill in the password parameter, the 8-digit string of the camera’s serial number is still the applicable password for P/Gurus, requiring no additional authorization. On the back of T1, there is a printed password, the last 8 characters of that string are the current password cameras use.</param>
        /// <returns>Async task</returns>
        async Task<bool> ICameraManager.SearchForCameraWithIp(string ipAddress, int timeoutSec, string password)
        {
            Logger.LogDebug($"Searching for camera with IP {ipAddress}.");
            
            // Opening by IP blocks for up to timeoutSec, so it runs on the thread pool rather than
            // on the notification loop.
            var camera = await Task.Run(() =>
                Camera.FromIp(
                    ipAddress,
                    password,
                    timeoutSec,
                    new CapturePipeline(),
                    new LiveViewPipeline())
            ).ConfigureAwait(false);          
            
            // The duplicate check and the add run on the notification scheduler so they cannot
            // race a concurrent scan.
            return await _camerasNotificationTaskFactory.StartNew(() =>
            {
                // A camera already in the list by CameraId is reported with false; the newly
                // opened instance is not added.
                if (_cameras.Any(c => c.CameraId == camera.CameraId))
                {
                    Logger.LogInformation($"Camera with IP {ipAddress} is opened already.");
                    ((IDisposableCamera)camera).DisposeAsync();
                    return false;
                }
                
                Logger.LogDebug($"Adding new camera with IP {ipAddress}.");

                AddCameraToList(camera);
                return true;
            }).ConfigureAwait(false);
        }

        private Func<ICamera, bool> _camerasFilter = _ => true;

        void ICameraManager.SetCameraFilter(Func<ICamera, bool> predicate)
        {
            // Changing the filter triggers a rescan, but only cameras not yet listed are filtered;
            // cameras already listed stay unless they leave the native list.
            _camerasFilter = predicate;
            _camerasNotificationTaskFactory.StartNew(ScanForCameras);
        }

        /// <summary>
        /// Returns the manager's notification loop for external continuations. It will raise the event <see cref="ICameraManager.CamerasChanged"/>.
        /// </summary>
        TaskScheduler ICameraManager.CamerasNotificationContext => _camerasNotificationContext;

        //
        // Internal methods.
        //

        /// <summary>
        /// Handler for notifications coming from the CameraSDK.
        /// </summary>
        void IVisitor<ICaptureSdkNotification>.Visit(ICaptureSdkNotification notificationEvent)
        {
            if (!_eventHandlers.ContainsKey(notificationEvent.EventId))
            {
                Logger.LogInformation($"CameraManager - unhandled notification ID {notificationEvent.EventId}");
                return;
            }

            // Lookup happens after the ContainsKey check, so unknown event IDs never throw here.
            _eventHandlers[notificationEvent.EventId].Invoke(notificationEvent);
        }

        /// <summary>
        /// Returns a subset of Sdk events that this instance handles.
        /// </summary>
        IEnumerable<SdkEventId> INotificationObserver<SdkEventId>.EventIds()
        {
            // The SDK loop is told to deliver only these IDs, which are the keys registered in the
            // constructor.
            return _eventHandlers.Keys;
        }

        /// <summary>
        /// Handle a changed Camera list on the network and update the camera list accordingly.
        /// </summary>
        void OnCameraListChanged(ICaptureSdkNotification notification)
        {
            ScanForCameras();
        }

        private void ScanForCameras()
        {
            // The descriptor list is materialized once so the ID list and the filtering below
            // index the same order.
            var cameraDescriptors = Camera.GetAvailableCameras().ToList();
            var nativeCameraIds = cameraDescriptors.Select(Camera.GenerateCameraId).ToList();

            var scannedCamerasWithFilter = cameraDescriptors
                .Where((descriptor, idx) => _cameras.All(c => c.CameraId != nativeCameraIds[idx]))
                .Select(descriptor => Camera.FromDescriptor(descriptor, new CapturePipeline(), new LiveViewPipeline()))
                .Where(camera =>
                {
                    if (_camerasFilter(camera)) return true;
                    ((IDisposableCamera)camera).DisposeAsync();
                    return false;
                })
                .ToList();


            // The removal set is copied with ToList before removing, because removal changes the
            // collection being enumerated.
            foreach (var camera in  _cameras.Where(camera => ShouldRemoveCamera(camera, nativeCameraIds)).ToList())
            {
                RemoveCameraFromList(camera);
            }

            foreach (var camera in scannedCamerasWithFilter)
            {
                AddCameraToList(camera);
            }
        }

        private static bool ShouldRemoveCamera(IDisposableCamera camera, List<string> nativeCameraIds)
        {
            // TCP/IP cameras that are not open are removed even when the SDK still lists them; a
            // null IsOpened counts as not open.
            if (camera.LinkType == LinkType.TcpIp && camera.IsOpened != true) return true;
            return nativeCameraIds.All(nativeId => camera.CameraId != nativeId);
        }

        /// <summary>
        /// Adds a new camera to internal list.
        /// </summary>
        /// <param name="camera">The camera to be added.</param>
        private void AddCameraToList(IDisposableCamera camera)
        {
            try
            {
                // Add can raise change notifications to subscribers, so exceptions are caught here
                // to keep a scan going.
                _cameras.Add(camera);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Exception during connecting of camera.");
            }
        }

        private void RemoveCameraFromList(IDisposableCamera camera)
        {
            try
            {
                _cameras.Remove(camera);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Exception during disconnecting of camera.");
            }
            finally
            {
                // The camera is disposed even if removal fails; the returned task is not awaited.
                camera.DisposeAsync();
            }
        }

        private void OnCameraClosed(ICaptureSdkNotification obj)
        {
            Logger.LogInformation("Camera CLOSE-d.");
        }

        private void OnCameraOpened(ICaptureSdkNotification obj)
        {
            Logger.LogInformation("Camera OPEN-ed.");
        }

        public Task DisposeAsync()
        {
            // All cameras are disposed in parallel before the list is cleared and the event loop
            // and SDK log handler are released.
            return Task.WhenAll(_cameras.Select(c => c.DisposeAsync()))
                .ContinueWith(t =>
                {
                    _cameras.Clear();

                    // This is likely the last place you have a chance to gracefully clean things up.
                    _cameraSdkEventLoop.Dispose();
                    Sdk.Get.ClearLoggingHandler();
                }, TaskContinuationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>
        /// Release managed resources (subclasses are responsible to call base).
        /// </summary>
        protected override void DisposeManagedResources()
        {
            // Synchronous path: each camera is disposed in turn before the list is cleared.
            foreach (var camera in _cameras)
            {
                camera.Dispose();
            }
            
            _cameras.Clear();

            // This is likely the last place you have a chance to gracefully clean things up.
            _cameraSdkEventLoop.Dispose();
            Sdk.Get.ClearLoggingHandler();
        }

        /// <summary>
        /// Release unmanaged resources (subclasses are responsible to call base).
        /// </summary>
        protected override void DisposeUnmanagedResources()
        {
            
        }

        /// <summary>
        /// One shared instance is created on first access; the lazy mode lets only one thread run
        /// the constructor.
        /// </summary>
        internal static IDisposableCameraManager Instance => LazyInstance.Value;


        //--------------------------------------------------------------------------------------------------------------
        // MEMBERS
        //--------------------------------------------------------------------------------------------------------------

        private static readonly Lazy<IDisposableCameraManager> LazyInstance =
            new Lazy<IDisposableCameraManager>(() => new CameraManager(), LazyThreadSafetyMode.ExecutionAndPublication);
        
        private readonly INotifyLoop _cameraSdkEventLoop;
        private readonly TaskFactory _camerasNotificationTaskFactory;

        /// <summary>
        /// CaptureSdk event ID, to notification handler.
        /// </summary>
        private readonly Dictionary<SdkEventId, Action<ICaptureSdkNotification>> _eventHandlers;

        private readonly NotifyCollection<IDisposableCamera> _cameras;
        private readonly TaskScheduler _camerasNotificationContext;
        private bool _inVerboseMode;
    }
}
