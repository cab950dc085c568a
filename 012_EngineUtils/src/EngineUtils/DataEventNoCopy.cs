using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EngineUtils
{
    /// <summary>
    /// Event with data accepting subscribers.
    /// </summary>
    /// <typeparam name="T">Type of data transferred with the event.</typeparam>
    public abstract class DataEventNoCopy<T> : Disposable
    {
        /// <summary>
        /// Subscription keys are indices into this list. Every access is posted to a queue that
        /// runs one action at a time.
        /// </summary>
        private readonly ISyncAccess<List<Subscriber>> _subscribers = SyncAccess.For(new List<Subscriber>());
        private readonly CancellationTokenSource _forceNotificationAbort;
        private readonly string _name;
        private readonly TaskScheduler _notifyContext;

        public DataEventNoCopy(string name, TaskScheduler notifyContext)
        {
            _name = name;
            _notifyContext = notifyContext ?? throw new ArgumentNullException(nameof(notifyContext));
            _forceNotificationAbort = new CancellationTokenSource();
        }

        /// <summary>
        /// Attach the new delegate hander for event notification. On subscription the handler  will be notified with the current data.
        /// This is an asynchronous subscription. The subscription task completes when the <paramref name="handler"/> first notification has begun.
        /// </summary>
        /// <param name="handler">Event notifier.</param>
        /// <param name="scheduler">Task scheduler to run the handler on.</param>
        /// <returns>Task that completes on subscription or on first notification with the current data.</returns>
        /// <remarks>The current <see cref="SynchronizationContext"/> is used when <paramref name="scheduler"/> parameter is not specified.</remarks>
        public async Task<int> Subscribe(Action<T> handler, TaskScheduler scheduler = null)
        {
            // Once disposed, subscription is refused and -1 is returned in place of a key.
            if (_forceNotificationAbort.IsCancellationRequested)
                return -1;

            // Captured before the hop to _notifyContext so the handler runs in the caller's
            // context. Throws InvalidOperationException on a thread with no synchronization
            // context.
            var contextThread = scheduler == null ? Thread.CurrentThread : null;
            if (scheduler == null)
                scheduler = TaskScheduler.FromCurrentSynchronizationContext();

            return await new TaskFactory(_notifyContext)
                .StartNew(() =>
                {
                    var subscriptionKeyTask = _subscribers.PerformAsync(list =>
                    {
                        // The key is the index the new subscriber takes in the list.
                        var subscriptionKey = list.Count;
                        list.Add(new Subscriber(handler, scheduler, contextThread));
                        return subscriptionKey;
                    });

                    // The add must have run before NotifyCurrent indexes the list with this key.
                    var subscriptionKey = subscriptionKeyTask.Result; // We're already on the task so the result is instantly calculated
                    // Only the new subscriber gets the current data; existing subscribers are not
                    // notified again.
                    NotifyCurrent(subscriptionKey);
                    return subscriptionKey;
                });
        }

        public void Unsubscribe(int subscriptionKey)
        {
            _subscribers.PerformAsync(list =>
            {
                // Out-of-range keys, including -1 from a refused subscription, are ignored.
                if (subscriptionKey < 0 || subscriptionKey > list.Count - 1)
                    return;

                list[subscriptionKey] = null;
            }).Wait();
        }

        protected void NotifyAll(T args)
        {
            if (_forceNotificationAbort.IsCancellationRequested)
                return;

            var notificationContext = TaskScheduler.Current;
            // Blocks until every handler has finished; once disposed, the wait ends with
            // OperationCanceledException.
            Task.WhenAll(_subscribers.PerformAsync(list => list.Where(subscriber => subscriber != null).Select(subscriber => subscriber.NotifyAsync(args, notificationContext)))
                    .Result)
                .Wait(_forceNotificationAbort.Token);
        }

        protected void NotifyOne(T args, int subscriptionKey)
        {
            if (_forceNotificationAbort.IsCancellationRequested)
                return;

            var notificationContext = TaskScheduler.Current;
            _subscribers.PerformAsync(list => list[subscriptionKey]?.NotifyAsync(args, _notifyContext) ?? Task.CompletedTask)
                .Result
                .Wait(_forceNotificationAbort.Token);
        }

        protected override void DisposeManagedResources()
        {
            // Cancelled first so waiting notifications stop and new ones return at once.
            _forceNotificationAbort.Cancel();
            _subscribers.PerformAsync(list => list.Clear()).Wait(1000); // NB! Arbitrary timeout
        }

        protected override void DisposeUnmanagedResources()
        {
        }

        protected abstract void NotifyCurrent(int subscriptionKey);

        private class Subscriber
        {
            private readonly Action<T> _handler;
            private readonly TaskFactory _contextTaskFactory;
            private readonly Thread _contextThread;

            public Subscriber(Action<T> handler, TaskScheduler context, Thread contextThread)
            {
                _handler = handler;
                _contextTaskFactory = new TaskFactory(context);
                _contextThread = contextThread;
            }

            public Task NotifyAsync(T args, TaskScheduler notificationContext)
            {
                // Runs the handler inline when the caller is already on its scheduler or on the
                // thread whose synchronization context it was captured from; otherwise the
                // returned task completes when the handler does.
                if (_contextTaskFactory.Scheduler != notificationContext && Thread.CurrentThread != _contextThread)
                    return _contextTaskFactory.StartNew(() => _handler(args));
                else
                {
                    _handler(args);
                    return Task.CompletedTask;
                }
            }
        }
    }
}
