/*
 * Turns camera SDK notification events into typed notification objects and delivers them to
 * observers on a background loop. Each StartNotificationLoop overload builds a NotifyLoop from
 * three parts: an observer, a processor that wraps a raw NotificationEvent in the matching
 * notification class and calls its Accept with the observer as visitor, and an initializer that
 * enables the wanted event ids on a new Listener. NotifyLoop then waits for the listener on the
 * thread pool and runs the processor through a dataflow ActionBlock, one event at a time, until
 * cancellation or an SDK error. Camera notification classes register their per-event factories in
 * static dictionaries from the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Threading.Tasks.Schedulers;
using EngineUtils;
using P1.CameraSdk;

namespace CaptureEngine.CameraManagement
{
    using CaptureEngine.InternalInterfaces;

    internal static class Notifications
    {
        /// <summary>
        /// Subscribes an SDK-wide observer. The event ids come from the observer itself, and every
        /// event is wrapped in SdkNotification whatever its id.
        /// </summary>
        public static INotifyLoop StartNotificationLoop(ICaptureSdkObserver sdkObserver)
        {
            var loop = new NotifyLoop<ICaptureSdkObserver>(
                sdkObserver,
                (n, visitor) => new SdkNotification(n).Accept(visitor),
                listener => {
                    foreach (var eventId in sdkObserver.EventIds())
                    {
                        listener.EnableNotification(eventId);
                    }
                });
            loop.Start();
            return loop;
        }

        /// <summary>
        /// Subscribes a camera observer of notification type T. The ids enabled are exactly the
        /// keys registered in CameraNotification&lt;T&gt;.Factory, so for ILiveViewNotification
        /// they are LiveViewStarted and LiveViewStopped. A T with no registered factories enables
        /// nothing.
        /// </summary>
        public static INotifyLoop StartNotificationLoop<T>(Camera camera, ICameraObserver<T> cameraObserver)
        {
            var loop = new NotifyLoop<ICameraObserver<T>>(
                cameraObserver,
                (n, visitor) => CameraNotification<T>.ForEvent(n).Accept(visitor),
                listener => {
                    foreach (var eventId in CameraNotification<T>.EventIds())
                    {
                        listener.EnableNotification(camera, eventId);
                    }
                });
            loop.Start();
            return loop;
        }

        public static INotifyLoop StartNotificationLoop(Camera camera, ICameraPropertyObserver propertyObserver) {
            var loop = new NotifyLoop<ICameraPropertyObserver>(
                propertyObserver,
                (n, visitor) => {
                    // Only the two property notification types are handled. Any other type throws
                    // here, and NotifyLoop catches and logs that exception without stopping the
                    // loop.
                    if (n.NotificationType == NotificationType.PropertyValueChanged)
                        new CameraPropertyValueNotification(n).Accept(visitor);
                    else if (n.NotificationType == NotificationType.PropertyInformationChanged)
                        new CameraPropertySpecNotification(n).Accept(visitor);
                    else
                        throw new ArgumentOutOfRangeException("NotificationType", $"Unknown notification type {n.NotificationType}");
                },
                listener => {
                    foreach (var eventId in propertyObserver.EventIds())
                    {
                        // Each property event id is enabled twice on the same camera, first with
                        // false and then with true as the third argument.
                        listener.EnableNotification(camera, eventId, false);
                        listener.EnableNotification(camera, eventId, true);
                    }
                });
            loop.Start();
            return loop;
        }

        /// <summary>
        /// Runs before the first call to any StartNotificationLoop overload, so the factory
        /// dictionaries are filled before EventIds or ForEvent is read. Dictionary.Add would throw
        /// if any registration ran a second time.
        /// </summary>
        static Notifications()
        {
            ImageTransferNotification.RegisterForEvents();
            LiveViewNotification.RegisterForEvents();
            NewLiveViewImageNotification.RegisterForEvents();
        }

        /// <summary>
        /// Carries only the SDK event id. Reading SdkEventId.Value throws when the event has no SDK
        /// id, and the loop logs that exception.
        /// </summary>
        private sealed class SdkNotification : ICaptureSdkNotification
        {
            private readonly SdkEventId _eventId;

            public SdkNotification(NotificationEvent notificationEvent)
            {
                _eventId = notificationEvent.SdkEventId.Value;
            }

            SdkEventId IHaveEventId<SdkEventId>.EventId => _eventId;

            public void Accept(IVisitor<ICaptureSdkNotification> visitor)
            {
                visitor.Visit(this);
            }
        }

        /// <summary>
        /// Factory is static per closed generic type.
        /// CameraNotification&lt;IImageTransferNotification&gt; and
        /// CameraNotification&lt;ILiveViewNotification&gt; each hold their own id-to-constructor
        /// table, filled by the matching subclass's RegisterForEvents.
        /// </summary>
        private abstract class CameraNotification<T> : ICameraNotification<T>
        {
            public static IEnumerable<CameraEventId> EventIds() => Factory.Keys;

            /// <summary>
            /// An id with no registered factory makes the dictionary indexer throw
            /// KeyNotFoundException, and a missing CameraEventId throws on Value. Both surface as
            /// logged processing errors.
            /// </summary>
            public static ICameraNotification<T> ForEvent(NotificationEvent n) => Factory[n.CameraEventId.Value](n);

            protected static readonly Dictionary<CameraEventId, Func<NotificationEvent, ICameraNotification<T>>> Factory =
                new Dictionary<CameraEventId, Func<NotificationEvent, ICameraNotification<T>>>(5);

            private readonly CameraEventId _eventId;
            private readonly Camera _camera;

            protected CameraNotification(NotificationEvent notificationEvent)
            {
                _camera = notificationEvent.Camera;
                _eventId = notificationEvent.CameraEventId.Value;
            }

            Camera ICameraNotification<T>.Camera => _camera;

            public abstract void Accept(IVisitor<T> visitor);
        }

        private class ImageTransferNotification : CameraNotification<IImageTransferNotification>, IImageTransferNotification
        {
            public static void RegisterForEvents()
            {
                Factory.Add(CameraEventId.ImageTransferStarted, n => new ImageTransferNotification(n));
                Factory.Add(CameraEventId.ImageTransferProgress, n => new ImageTransferNotification(n));
                Factory.Add(CameraEventId.ImageTransferFinished, n => new ImageTransferNotification(n));
            }

            private ImageTransferNotification(NotificationEvent n) : base(n)
            {
                // Started and Progress events give true, and Finished gives false. The base
                // constructor has already read CameraEventId.Value, so the default is not reached
                // here.
                IsTransferring = n.CameraEventId.GetValueOrDefault() != CameraEventId.ImageTransferFinished;
                // Falls back to 0 when the event carries no progress info.
                TransferProgress = n.TransferProgressInfo.GetValueOrDefault();
            }

            public override void Accept(IVisitor<IImageTransferNotification> visitor)
            {
                visitor.Visit(this);
            }

            public bool IsTransferring { get; }

            public int TransferProgress { get; }
        }

        private class LiveViewNotification : CameraNotification<ILiveViewNotification>, ILiveViewNotification
        {
            public static void RegisterForEvents()
            {
                Factory.Add(CameraEventId.LiveViewStarted, n => new LiveViewNotification(n, true));
                Factory.Add(CameraEventId.LiveViewStopped, n => new LiveViewNotification(n, false));
            }

            private LiveViewNotification(NotificationEvent n, bool isStarted) : base(n)
            {
                IsLiveViewStarted = isStarted;
            }

            public override void Accept(IVisitor<ILiveViewNotification> visitor)
            {
                visitor.Visit(this);
            }

            public bool IsLiveViewStarted { get; }
        }

        private class NewLiveViewImageNotification : CameraNotification<INewLiveImageNotification>, INewLiveImageNotification
        {
            public static void RegisterForEvents()
            {
                Factory.Add(CameraEventId.NewLiveViewImage, n => new NewLiveViewImageNotification(n));
            }

            private NewLiveViewImageNotification(NotificationEvent n) : base(n)
            {
            }

            public override void Accept(IVisitor<INewLiveImageNotification> visitor)
            {
                visitor.Visit(this);
            }

            public bool IsNewLiveImageAvailable => true;
        }

        private class CameraPropertyNotification : ICameraPropertyNotification
        {
            private readonly uint _eventId;
            private readonly Camera _camera;

            protected CameraPropertyNotification(NotificationEvent notificationEvent, NotificationType myNotificationType)
            {
                _camera = notificationEvent.Camera;
                _eventId = notificationEvent.PropertyId.Value;
            }

            uint IHaveEventId<uint>.EventId => _eventId;

            Camera ICameraPropertyNotification.Camera => _camera;
        }

        private sealed class CameraPropertyValueNotification : CameraPropertyNotification, ICameraPropertyValueNotification
        {
            public void Accept(IVisitor<ICameraPropertyValueNotification> visitor)
            {
                visitor.Visit(this);
            }

            public CameraPropertyValueNotification(NotificationEvent notificationEvent)
                : base(notificationEvent, NotificationType.PropertyValueChanged)
            {
            }
        }

        private sealed class CameraPropertySpecNotification : CameraPropertyNotification, ICameraPropertySpecNotification
        {
            public void Accept(IVisitor<ICameraPropertySpecNotification> visitor)
            {
                visitor.Visit(this);
            }

            public CameraPropertySpecNotification(NotificationEvent notificationEvent)
                : base(notificationEvent, NotificationType.PropertyInformationChanged)
            {
            }
        }

        /// <summary>
        /// Drives one listener for one observer. Each item posted to the ActionBlock is a task
        /// waiting for the next notification, and handling an item posts the following wait. At
        /// most one wait is therefore outstanding, and notifications are handled one after another
        /// in arrival order.
        /// </summary>
        private class NotifyLoop<TVisitor> : Disposable, INotifyLoop
        {
            private const int StopTimeoutSec = 5;

            private readonly Listener _listener;
            private readonly TVisitor _observer;
            private CancellationTokenSource _cancellationToken;
            private ActionBlock<Task<NotificationEvent?>> _loop;
            private readonly Action<NotificationEvent, TVisitor> _notificationProcessor;
            private TaskScheduler _scheduler;

            /// <summary>
            ///     Initialize a notify loop for a given type of SDK notifications.
            /// </summary>
            /// <param name="notificationObserver">A subscriber</param>
            /// <param name="notificationProcessor">
            ///     A function that shall be called every time a notification event
            ///     appears.
            /// </param>
            /// <param name="listenerInitializer">Initializes notification listener</param>

            public NotifyLoop(TVisitor notificationObserver,
                Action<NotificationEvent, TVisitor> notificationProcessor,
                Action<Listener> listenerInitializer)
            {
                _observer = notificationObserver;
                _notificationProcessor = notificationProcessor;

                _listener = new Listener();
                // The initializer runs in the constructor, so notifications are enabled on the
                // listener before Start begins waiting for them.
                listenerInitializer(_listener);
            }

            protected override void DisposeManagedResources()
            {
                try
                {
                    // Once the first Stop call has requested cancellation, any later Stop() call
                    // in this loop returns a completed task. A timeout therefore logs one error,
                    // and disposal then carries on with the listener.
                    while (!Stop().Wait(StopTimeoutSec * 1000))
                    {
                        Logger.LogError($"Can't stop Notification loop of {typeof(TVisitor).Name} within {StopTimeoutSec} sec.");
                    }
                    // Runs after the stop wait, so in the normal case the ActionBlock no longer
                    // uses the listener when it is disabled and disposed.
                    _listener.DisableAllNotifications();
                    _listener.Dispose();
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Unexpected exception during disposing of notification loop of " + typeof(TVisitor).Name);
                }
            }

            protected override void DisposeUnmanagedResources()
            {
            }

            /// <summary>
            /// Must be called before Stop or Dispose, because Stop reads the cancellation source
            /// created here.
            /// </summary>
            public void Start()
            {
                _cancellationToken = new CancellationTokenSource();
                // Cancelling wakes a thread blocked in WaitForNotification, so the outstanding
                // Next task can finish instead of blocking Stop.
                _cancellationToken.Token.Register(() => _listener?.WakeUpWaitingThread());
                // OrderedTaskScheduler runs queued tasks one at a time in FIFO order. The block
                // runs on it, and it is also exposed through INotifyLoop.Scheduler.
                _scheduler = new OrderedTaskScheduler();

                _loop = new ActionBlock<Task<NotificationEvent?>>(async t => {
                    try
                    {
                        var notification = await t;
                        // A notification that arrives after cancellation, including the result of
                        // the wake-up, is dropped unprocessed.
                        if (_cancellationToken.IsCancellationRequested)
                            return;

                        if (notification.HasValue)
                        {
                            try
                            {
                                // Processor and observer exceptions are logged and swallowed here,
                                // so one failing event does not end the loop.
                                _notificationProcessor(notification.Value, _observer);
                            }
                            catch (Exception e)
                            {
                                Logger.LogError($"Exception during handling Capture SDK event of type {notification.Value.NotificationType}: {e.Message}");
                            }
                        }

                        // Posting the next wait is what keeps the loop going. Every path that
                        // skips this post, including the SDK and generic catches below, ends the
                        // loop without completing the block.
                        if (!_cancellationToken.IsCancellationRequested)
                            _loop.Post(Next(_listener));
                    }
                    catch (SdkException e)
                    {
                        // A closed SDK ends the loop quietly. The block itself stays uncompleted
                        // until Stop cancels it.
                        if (e.ErrorCode == ErrorCode.SdkClosed)
                        {
                            Logger.LogInformation("CameraSdk is reported closed. We cancel notification loop of " + typeof(TVisitor).Name);
                            return;
                        }
                        Logger.LogError("Caught unexpected CameraSdk exception " + e.ErrorMessage + ". Notification loop of " + typeof(TVisitor).Name + " is stopped.");
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Caught unexpected generic exception " + e.Message + ". Notification loop of " + typeof(TVisitor).Name + " is stopped.");
                    }
                }, new ExecutionDataflowBlockOptions
                {
                    CancellationToken = _cancellationToken.Token,
                    TaskScheduler = _scheduler
                });

                _loop.Post(Next(_listener));
            }

            /// <summary>
            /// A second call returns an already completed task. Cancelling the token also cancels
            /// the ActionBlock. The returned task finishes after the block's Completion does,
            /// whether it ended cancelled or faulted, and it clears the scheduler.
            /// </summary>
            public Task Stop()
            {
                if (_cancellationToken.IsCancellationRequested)
                    return Task.CompletedTask;

                _cancellationToken.Cancel();
                return _loop.Completion.ContinueWith(_ => {
                    _scheduler = null;
                    Logger.LogInformation("Notification loop of " + typeof(TVisitor).Name + " been stopped.");
                });
            }

            /// <summary>
            /// Null before Start and after Stop has completed.
            /// </summary>
            TaskScheduler INotifyLoop.Scheduler => _scheduler;

            internal static Task<NotificationEvent?> Next(Listener listener)
            {
                // The blocking wait runs on a thread-pool thread rather than on the ordered
                // scheduler. A result without a value is skipped by the handler, which simply
                // posts the next wait.
                return Task.Run(() => listener.WaitForNotification(0));
            }
        }
    }
}
