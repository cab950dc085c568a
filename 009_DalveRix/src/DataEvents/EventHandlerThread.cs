using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using DalveRix.Logging;

namespace DalveRix.DataEvents
{
    /// <summary>
    ///     A thread handling  data events using the DataEventDispatcher class.
    ///     This thread also has its own WPF dispatcher (internal Dispatcher class). All invokes will be executed on the new
    ///     thread.
    ///     The class wraps the Thread class setting msg pump operational, provides Dispatcher and DataEventDispatcher
    ///     interfaces.
    /// </summary>
    public class EventHandlerThread : IDataEventHandler
    {
        /// <summary>
        /// These are static and shared by all instances. The SpinLock is created with owner
        /// tracking off and is not reentrant.
        /// </summary>
        private static SpinLock _lock = new(false);
        private static List<EventHandlerThread> _threadList = new();
        private readonly DataEventDispatcher _eventDispatcher;
        private readonly Dispatcher _dispatcher;

        /// <summary>
        ///     Create a new thread with an empty queue, i.e there is no default handling of events.
        /// </summary>
        public EventHandlerThread(string name, ThreadPriority priority, bool isBackground = true)
        {
            // CreateThread returns only after the new thread has published its dispatcher, so
            // events can be posted to it immediately.
            _dispatcher = ThreadFactory.CreateThread(name, priority, isBackground);
            _eventDispatcher = new DataEventDispatcher(this, _dispatcher, DispatcherPriority.Normal);

            var lockTaken = false;
            _lock.Enter(ref lockTaken);
            _threadList.Add(this);
            _lock.Exit(false);
        }

        /// <summary>
        ///     Interface for HandleDataEvent.
        /// </summary>
        public virtual void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            Logger.LogInformation("Unhandled Event received: " + dataEvent.Name);
        }

        /// <summary>
        ///     Optional to implement. Called before terminate thread
        /// </summary>
        protected virtual void OnTerminate()
        {
        }

        /// <summary>
        ///     Terminate the thread.
        /// </summary>
        public void Terminate()
        {
            // OnTerminate runs on the calling thread. Shutdown is only queued, and this method
            // does not wait for the thread to end.
            OnTerminate();
            _dispatcher?.BeginInvokeShutdown(DispatcherPriority.Normal);
            var lockTaken = false;
            _lock.Enter(ref lockTaken);
            _threadList.Remove(this);
            _lock.Exit(false);
        }

        /// <summary>
        ///     Terminate all threads managed by this helper class
        /// </summary>
        public static void TerminateAllThreads()
        {
            var lockTaken = false;
            _lock.Enter(ref lockTaken);
            // A copy is taken under the lock because Terminate takes the same non-reentrant lock
            // and removes items from _threadList, which cannot happen while that list is being
            // enumerated.
            var list = new List<EventHandlerThread>(_threadList);
            _lock.Exit(false);

            foreach (var thread in list)
            {
                thread.Terminate();
            }
        }

        /// <summary>
        ///     Returns a data event dispatcher interface, which can be used to send events to this thread
        /// </summary>
        public DataEventDispatcher DataEventDispatcher => _eventDispatcher;

        /// <summary>
        ///     Dispatcher interface to the thread.
        /// </summary>
        public Dispatcher Dispatcher => _dispatcher;
    }
}
