/*
 * Wraps an SDK camera handle as the engine's ICamera: it opens the handle over USB or TCP/IP, maps
 * its connection type to LinkType, and passes property, image-transfer and live-view notifications
 * on to the capture and live-view pipelines. Construction only records a descriptor and the id
 * derived from it. The native handle, live-view configuration, property factory, four notification
 * loops and the capture pipeline start are all set up together in WhenNativeCameraOpened, called
 * either from the IP constructor or later from Open. CloseAsync undoes that setup in order, and
 * both DisposeAsync and synchronous disposal go through it. Setters raise PropertyChanged only
 * when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CaptureEngine.CameraManagement.Properties;
using CaptureEngine.Contract;
using CaptureEngine.InternalInterfaces;
using P1.CameraSdk;
using EngineUtils;
using PropertyType = P1.CameraSdk.PropertyType;

namespace CaptureEngine.CameraManagement
{
    /// <summary>
    /// Each notification loop calls back into the matching Visit method through these interfaces;
    /// ICameraPropertyObserver is the observer used for the property loop.
    /// </summary>
    internal sealed class Camera : Disposable, IDisposableCamera, ICameraPropertyObserver, IVisitor<ICameraPropertyValueNotification>, IVisitor<ICameraPropertySpecNotification>,
        INotificationObserver<uint>, ICameraObserver<IImageTransferNotification>, IVisitor<IImageTransferNotification>,
        ICameraObserver<ILiveViewNotification>, IVisitor<ILiveViewNotification>,
        ICameraObserver<INewLiveImageNotification>, IVisitor<INewLiveImageNotification>
    {
        /// <summary>
        /// Snapshot taken at construction and never refreshed, so Open reuses the SerialNum or IPv4
        /// captured here.
        /// </summary>
        private readonly CameraDescriptor _descriptor;
        /// <summary>
        /// Null until WhenNativeCameraOpened runs and set back to null in DestroyNativeCamera;
        /// IsOpened and the null-conditional calls below rely on this.
        /// </summary>
        private P1.CameraSdk.Camera _camera;

        /// <summary>
        /// Holds the four loops created on open; CloseAsync stops, disposes and clears them.
        /// </summary>
        private IList<INotifyLoop> _eventLoops;
        private readonly ICapturePipeline _capturePipeline;
        private readonly ILiveViewPipeline _liveViewPipeline;
        private LiveViewConfiguration _liveViewConfiguration;

        private readonly string _cameraId;
        private bool _isImageTransferInProgress;
        /// <summary>
        /// First derived from the descriptor's connection, then overwritten from the live
        /// connection once the handle is open.
        /// </summary>
        private LinkType _linkType;
        private IMutableCameraPropertyFactory _propertiesFactory;
        /// <summary>
        /// Records the last requested state, not what the camera reports; live-view notifications
        /// drive the pipeline separately in OnLiveViewEvent.
        /// </summary>
        private bool                          _isLiveViewEnable;


        /// <summary>
        /// Returns the same id the constructor would assign to a camera built from this descriptor,
        /// without creating an instance.
        /// </summary>
        internal static string GenerateCameraId(P1.CameraSdk.CameraDescriptor descriptor)
        {
            return GenerateCameraId(new Camera.CameraDescriptor(descriptor));
        }

        public static Camera FromDescriptor(P1.CameraSdk.CameraDescriptor descriptor, ICapturePipeline capturePipeline, ILiveViewPipeline liveViewPipeline)
        {
            return new Camera(descriptor, capturePipeline, liveViewPipeline);
        }

        /// <summary>
        /// Opens synchronously on the caller's thread and returns an already-opened camera;
        /// exceptions from OpenIpCamera propagate before any Camera exists.
        /// </summary>
        public static IDisposableCamera FromIp(string iPv4, string password, int timeoutSec, ICapturePipeline capturePipeline, ILiveViewPipeline liveViewPipeline)
        {
            return new Camera(P1.CameraSdk.Camera.OpenIpCamera(iPv4, password, timeoutSec), iPv4, capturePipeline, liveViewPipeline);
        }

        // open from an IP address of a camera
        private Camera(P1.CameraSdk.Camera camera, string iPv4, ICapturePipeline capturePipeline, ILiveViewPipeline liveViewPipeline)
            :this(new Camera.CameraDescriptor(camera, iPv4), capturePipeline, liveViewPipeline)
        {
            // The chained constructor has already set the descriptor, id and link type; this
            // finishes setup with the live handle and throws if it is not open.
            WhenNativeCameraOpened(camera);
        }

        private Camera(P1.CameraSdk.CameraDescriptor descriptor, ICapturePipeline capturePipeline, ILiveViewPipeline liveViewPipeline)
            :this(new Camera.CameraDescriptor(descriptor), capturePipeline, liveViewPipeline)
        {
        }

        /// <summary>
        /// Assigns fields only and makes no native calls, so a camera built from a descriptor stays
        /// closed until Open is called.
        /// </summary>
        private Camera(Camera.CameraDescriptor descriptor, ICapturePipeline capturePipeline, ILiveViewPipeline liveViewPipeline)
        {
            _descriptor = descriptor;

            _capturePipeline    = capturePipeline;
            _liveViewPipeline   = liveViewPipeline;

            // A TCP/IP connection is identified by its IPv4 address; every other connection is
            // identified by its serial number.
            _cameraId = GenerateCameraId(_descriptor);

            // Unknown and unlisted values both map to Unknown, so construction never fails on
            // them; Open later throws for Unknown.
            _linkType = _descriptor.Connection switch
            {
                TetherConnection.usb         => LinkType.Usb,
                TetherConnection.usb2        => LinkType.Usb2,
                TetherConnection.usb3        => LinkType.Usb3,
                TetherConnection.tcpip       => LinkType.TcpIp,
                TetherConnection.unknowndata => LinkType.Unknown,
                _                            => LinkType.Unknown
            };
        }

        #region properties

        string ICamera.CameraId => _cameraId;

        /// <summary>
        /// Changed only by image-transfer notifications, through OnImageTransferEvent.
        /// </summary>
        public bool IsImageTransferInProgress
        {
            get { return _isImageTransferInProgress; }
            private set
            {
                if (value == _isImageTransferInProgress) return;
                _isImageTransferInProgress = value;
                OnPropertyChanged();
            }
        }

        LinkType ICamera.LinkType => _linkType;

        /// <summary>
        /// Requires both a non-null handle and the SDK reporting it open; after DestroyNativeCamera
        /// the handle is null, so this is false.
        /// </summary>
        bool ICamera.IsOpened => _camera != null && _camera.IsOpen();

        /// <summary>
        /// The value lives on the pipeline, not here; DisposeAsync resets it to null.
        /// </summary>
        public ILiveViewPipelineDelegate LiveViewPipelineDelegate
        {
            get { return _liveViewPipeline.Delegate; }
            set
            {
                if (value == _liveViewPipeline.Delegate) return;
                _liveViewPipeline.Delegate = value;
                OnPropertyChanged();
            }
        }

        string ICamera.CaptureFolder
        {
            get => _capturePipeline.CaptureFolder;
            set
            {
                if (value == _capturePipeline.CaptureFolder) return;
                _capturePipeline.CaptureFolder = value;
                OnPropertyChanged();
            }
        }

        ICameraPropertyFactory ICamera.Properties => _propertiesFactory;

        ICapturePipelineDelegate ICamera.CapturePipelineDelegate
        {
            get => _capturePipeline.Delegate;
            set
            {
                if (value == _capturePipeline.Delegate) return;
                _capturePipeline.Delegate = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region public methods

        /// <summary>
        /// Runs on the thread pool. All USB variants open by serial number; TCP/IP opens by IPv4
        /// with a null password and zero timeout. An unknown link type throws inside the task, so
        /// the error surfaces when the task is awaited.
        /// </summary>
        Task ICamera.Open()
        {
            return Task.Run(
                () =>
                {
                    P1.CameraSdk.Camera camera = _linkType switch
                    {
                        LinkType.Usb   => P1.CameraSdk.Camera.OpenUsbCamera(_descriptor.SerialNum, null),
                        LinkType.Usb2  => P1.CameraSdk.Camera.OpenUsbCamera(_descriptor.SerialNum, null),
                        LinkType.Usb3  => P1.CameraSdk.Camera.OpenUsbCamera(_descriptor.SerialNum, null),
                        LinkType.TcpIp => P1.CameraSdk.Camera.OpenIpCamera(_descriptor.IPv4, null, 0),
                        _              => throw new InvalidOperationException("Camera link type is unknown."),
                    };
                    WhenNativeCameraOpened(camera);
                });
        }

        /// <summary>
        /// Does nothing while no handle is open.
        /// </summary>
        void ICamera.TriggerCapture()
        {
            _camera?.TriggerCapture();
        }

        #region liveview

        /// <summary>
        /// Null before open and after close.
        /// </summary>
        ILiveViewConfiguration ICamera.GetLiveViewConfiguration() => _liveViewConfiguration;

        #endregion

        #region close

        /// <summary>
        /// Turns live view off first, then stops the pipelines, the event loops, the property
        /// factory and finally the native camera.
        /// </summary>
        async Task ICamera.CloseAsync()
        {
            Logger.LogDebug($"[DBG]: In ICamera.CloseAsync()... ");
            ((ICamera)this).IsLiveViewEnable = false;
            Logger.LogDebug($"[DBG]: IsLiveViewEnable = false.. ");

            // With no capture pipeline, only the native camera is destroyed.
            if (_capturePipeline == null)
            {
                Logger.LogDebug($"[DBG]: Before DestroyNativeCamera()... ");
                DestroyNativeCamera();
                return;
            }

            Logger.LogDebug($"[DBG]: Stopping _capturePipeline and _liveViewPipeline... ");
            // Both pipelines stop concurrently, and both must finish before the event loops are
            // shut down.
            await Task.WhenAll(
                _capturePipeline.StopAsync(),
                _liveViewPipeline.StopAsync()
                ).ConfigureAwait(false);

            Logger.LogDebug($"[DBG]: Disposing members ... ");
            // The empty-list fallback skips the loop when the camera was never opened or is
            // already closed; each loop is stopped before it is disposed.
            foreach (var eventLoop in _eventLoops ?? new List<INotifyLoop>())
            {
                await eventLoop.Stop().ConfigureAwait(false);
                eventLoop.Dispose();
            }
            _eventLoops?.Clear();
            // Nulling the list makes a second CloseAsync skip this step.
            _eventLoops = null;

            _propertiesFactory?.Dispose();
            // Once cleared, ICamera.Properties returns null.
            _propertiesFactory = null;

            Logger.LogDebug($"[DBG]: Disposing before DestroyNativeCamera()... ");
            // The native handle is released last, after every loop that reads from it has stopped.
            DestroyNativeCamera();
            Logger.LogDebug($"[DBG]: Disposing done. ");
            return;
        }

        #endregion

        bool ICamera.IsMyCamera(ICamera camera)
        {
            // Compares references, not ids, so two instances for the same device are not treated
            // as the same camera.
            return ReferenceEquals(this, camera);
        }

        void ICamera.SendDiskFreeSpace()
        {
            _capturePipeline.SendDiskFreeSpace();
        } 
        #endregion

        bool ICamera.IsLiveViewEnable
        {
            get => _isLiveViewEnable;
            // An equal value does nothing. When no handle is open, only the flag changes and the
            // SDK call is skipped.
            set
            {
                if (_isLiveViewEnable == value) return;
                _camera?.SetLiveViewEnable(value);
                _isLiveViewEnable = value;
                OnPropertyChanged();
            }
        }

        #region events

        void IVisitor<ICameraPropertySpecNotification>.Visit(ICameraPropertySpecNotification item)
        {
            // Notifications raised for any other handle are logged and dropped.
            if (!ReferenceEquals(item.Camera, _camera))
            {
                Logger.LogError($"Property notification: camera mismatch. Expected {_camera} vs notified {item.Camera}");
                return;
            }

            // Re-reads the full spec for the notified id from the camera and hands it to the
            // factory.
            _propertiesFactory.Update(_camera.GetPropertySpec(item.EventId));
        }

        void IVisitor<ICameraPropertyValueNotification>.Visit(ICameraPropertyValueNotification item)
        {
            if (!ReferenceEquals(item.Camera, _camera))
            {
                Logger.LogError($"Property notification: camera mismatch. Expected {_camera} vs notified {item.Camera}");
                return;
            }

            // Value notifications also re-read the whole spec rather than only the value, so the
            // factory receives the same kind of update for both notification types.
            _propertiesFactory.Update(_camera.GetPropertySpec(item.EventId));
        }

        /// <summary>
        /// The property loop subscribes to every property id the camera reports; this requires an
        /// open handle.
        /// </summary>
        IEnumerable<uint> INotificationObserver<uint>.EventIds() => _camera.GetAllPropertyIds();

        void IVisitor<IImageTransferNotification>.Visit(IImageTransferNotification n)
        {
            OnImageTransferEvent(n);
        }

        void IVisitor<ILiveViewNotification>.Visit(ILiveViewNotification n)
        {
            OnLiveViewEvent(n);
        }

        /// <summary>
        /// The notification carries no image; PostLiveImageToPipeline pulls the image from the
        /// camera itself.
        /// </summary>
        void IVisitor<INewLiveImageNotification>.Visit(INewLiveImageNotification a)
        {
            PostLiveImageToPipeline();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Fixed order of steps: check the precondition, store the handle, read the live-view
        /// configuration, take the link type from the live connection, write the property, build
        /// the factory, start the loops, start the capture pipeline, turn live view off and
        /// announce IsOpened.
        /// </summary>
        private void WhenNativeCameraOpened(P1.CameraSdk.Camera camera)
        {
            if (!camera.IsOpen())
            {
                throw new ArgumentException("Camera must be opened when WhenNativeCameraOpened() called.", nameof(camera));
            }

            _camera = camera;

            _liveViewConfiguration = new LiveViewConfiguration(camera.GetLiveViewConfiguration());

            // Unlike the constructor, an unlisted value throws here instead of mapping to Unknown;
            // unknowndata still maps to Unknown.
            _linkType = _camera.GetConnectionType() switch
            {
                TetherConnection.usb         => LinkType.Usb,
                TetherConnection.usb2        => LinkType.Usb2,
                TetherConnection.usb3        => LinkType.Usb3,
                TetherConnection.tcpip       => LinkType.TcpIp,
                TetherConnection.unknowndata => LinkType.Unknown,
                _                            => throw new Exception("Camera connection type is unknown after camera been opened.")
            };

            // Writes enum value 1 to property 0x000FACE1u before the property factory is created,
            // so the factory reads the camera after this write.
            var auto = new PropertyValue(PropertyType.@enum) { IntValue = 1 };
            _camera.SetProperty(0x000FACE1u, auto);

            _propertiesFactory = new CameraPropertyFactory(_camera);

            // Starts one loop per notification kind, each bound to this instance through a
            // different observer interface.
            _eventLoops = new List<INotifyLoop>(4)
                {
                    Notifications.StartNotificationLoop(_camera, (ICameraPropertyObserver)this),
                    Notifications.StartNotificationLoop(_camera, (ICameraObserver<IImageTransferNotification>)this),
                    Notifications.StartNotificationLoop(_camera, (ICameraObserver<ILiveViewNotification>)this),
                    Notifications.StartNotificationLoop(_camera, (ICameraObserver<INewLiveImageNotification>)this),
                };

            // The capture pipeline gets its images through a CameraImageSource that wraps the same
            // handle.
            _capturePipeline.Start(new CameraImageSource(_camera));

            ((ICamera)this).IsLiveViewEnable = false;

            // Raised last so that listeners reading IsOpened see a fully initialised camera.
            OnPropertyChanged(nameof(ICamera.IsOpened)); // camera opened
        }

        private void OnImageTransferEvent(IImageTransferNotification n)
        {
            IsImageTransferInProgress = n.IsTransferring;
        }

        /// <summary>
        /// Brings the pipeline in line with the camera. If both already agree, nothing happens; if
        /// the pipeline runs but the camera stopped live view, the stop is started without awaiting
        /// it; otherwise the pipeline is started.
        /// </summary>
        private void OnLiveViewEvent(ILiveViewNotification liveViewNotification)
        {
            var isLiveViewRunning = _liveViewPipeline.IsRunning;
            Logger.LogDebug($"LV: in OnLiveViewEvent. isLiveViewRunning={isLiveViewRunning} liveViewNotification.IsLiveViewStarted={liveViewNotification.IsLiveViewStarted}");

            if (isLiveViewRunning == liveViewNotification.IsLiveViewStarted)
            {
                return;
            }
            if (isLiveViewRunning)
            {
                _liveViewPipeline.StopAsync().ContinueWith(_ =>
                {
                    Logger.LogDebug("LV: pipeline already stopped");
                });
            }
            else
            {
                _liveViewPipeline.Start();
            }
        }

        private void PostLiveImageToPipeline()
        {
            // Waits at most 1 ms. A null result means no image was ready, and this notification is
            // then ignored.
            var lvImage = _camera.WaitForLiveView(1u);
            if (lvImage == null)
            {
                return;
            }
            _liveViewPipeline.PostImage(lvImage);
        }

        /// <summary>
        /// Example: a tcpip descriptor yields CameraId.Generate(TcpIp, IPv4), while a usb3
        /// descriptor yields CameraId.Generate(Usb, SerialNum), so every USB variant gets the same
        /// id form.
        /// </summary>
        private static string GenerateCameraId(CameraDescriptor descriptor)
        {
            return descriptor.Connection switch
            {
                TetherConnection.tcpip => CameraId.Generate(LinkType.TcpIp, descriptor.IPv4),
                _                      => CameraId.Generate(LinkType.Usb, descriptor.SerialNum)
            };
        }

        /// <summary>
        /// Reads the string value of property id 3; the IP constructor uses it as SerialNum.
        /// </summary>
        private static string GetCameraSerial(P1.CameraSdk.Camera camera)
        {
            return camera.GetProperty(3u).StringValue;
        }

        /// <summary>
        /// Synchronous disposal blocks on DisposeAsync. Any exception, including the
        /// AggregateException thrown by Wait, is logged and not rethrown.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            try
            {
                DisposeAsync().Wait();
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Exception during camera disposing.");
            }
        }

        protected override void DisposeUnmanagedResources()
        {
        }

        /// <summary>
        /// ContinueWith runs whatever the outcome of CloseAsync, so both delegates are always
        /// cleared and the returned task completes after that.
        /// </summary>
        public Task DisposeAsync()
        {
            return ((ICamera)this).CloseAsync().ContinueWith(_ =>
            {
                _capturePipeline.Delegate = null;
                _liveViewPipeline.Delegate = null;
            }, TaskContinuationOptions.RunContinuationsAsynchronously);
        }

        #endregion

        #region Events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Clears the fields and raises IsOpened before touching the handle, so listeners already
        /// see a closed camera. The handle is closed only if it is still open and disposed whenever
        /// it is non-null; failures are logged.
        /// </summary>
        private void DestroyNativeCamera()
        {
            try
            {
                var camera = _camera;
                _liveViewConfiguration           = null;
                _camera                          = null;

                OnPropertyChanged(nameof(ICamera.IsOpened)); // camera closed

                if (camera != null && camera.IsOpen())
                {
                    camera.Close();
                }

                camera?.Dispose();
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Exception during camera closing.");
            }
        }

        #endregion

        /// <summary>
        /// Adapter that forwards the capture pipeline's image calls to the SDK handle.
        /// </summary>
        private class CameraImageSource : IImageSource
        {
            private readonly P1.CameraSdk.Camera _camera;

            public CameraImageSource(P1.CameraSdk.Camera camera)
            {
                _camera = camera;
            }

            public void EnableImageReceiving(bool enable)
            {
                _camera.EnableImageReceiving(enable);
            }

            void IImageSource.WakeUpWaitingImageThread()
            {
                _camera.WakeUpWaitingImageThreads();
            }

            IIQImageFile IImageSource.WaitForImage(uint timeoutMs)
            {
                return _camera.WaitForImage(timeoutMs);
            }

            public void SetHostStorageCapacity(ulong capacity)
            {
                if (!_camera.IsOpen()) return;
                // Converts bytes to whole MiB before the uint cast; for example 5,368,709,120
                // bytes becomes 5120. Nothing is sent while the handle is closed.
                _camera.SetHostStorageCapacity((uint)(capacity / (1024 * 1024)));
            }
        }

        /// <summary>
        /// Immutable snapshot of connection details, built either from an SDK descriptor or from an
        /// already-opened camera.
        /// </summary>
        private readonly struct CameraDescriptor
        {
            public TetherConnection Connection { get; }
            public string Name { get; }
            public string SerialNum { get; }
            public string IPv4 { get; }
            public bool IsOpen { get; }

            public CameraDescriptor(P1.CameraSdk.CameraDescriptor descriptor)
            {
                Connection = descriptor.Connection;
                Name = descriptor.Name;
                SerialNum = descriptor.SerialNum;
                IPv4 = descriptor.IPv4;
                IsOpen = descriptor.IsOpen;
            }

            public CameraDescriptor(P1.CameraSdk.Camera camera, string iPv4)
            {
                Connection = camera.GetConnectionType();
                // An IP-opened camera has no name available here, so Name is empty.
                Name = string.Empty;
                SerialNum = GetCameraSerial(camera);
                IPv4 = iPv4;
                IsOpen = camera.IsOpen();
            }
        }

        /// <summary>
        /// Thin wrapper: its setters write straight through to the wrapped SDK configuration
        /// object.
        /// </summary>
        private class LiveViewConfiguration : ILiveViewConfiguration
        {
            private readonly P1.CameraSdk.LiveViewConfiguration _configuration;

            public LiveViewConfiguration(P1.CameraSdk.LiveViewConfiguration configuration)
            {
                _configuration = configuration;
            }

            /// <summary>
            /// Converts between the SDK's position and size and a Rectangle; for example pos
            /// (10,20) with size (640,480) becomes Rectangle(10,20,640,480).
            /// </summary>
            public Rectangle Crop
            {
                get
                {
                    var size = _configuration.Crop.Size;
                    var pos = _configuration.Crop.Pos;
                    return new Rectangle(pos.X, pos.Y, size.Width, size.Height);
                }
                set
                {
                    _configuration.Crop = new P1.CameraSdk.ValueRect(value.X, value.Y, value.Width, value.Height);
                }
            }

            public uint PreferredMaxDimension
            {
                get { return _configuration.PreferredMaxDimension; }
                set { _configuration.PreferredMaxDimension = value; }
            }
            public Size FullImageSize => new Size(_configuration.FullImageSize.Width, _configuration.FullImageSize.Height);
        }
    }
}
