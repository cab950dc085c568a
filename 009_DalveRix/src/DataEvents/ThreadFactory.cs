using System.Threading;
using System.Windows.Threading;
using DalveRix.Logging;

namespace DalveRix.DataEvents
{
    /// <summary>
    ///     A factory which can create a thread asynchronously. Note a lock is used to prevent return of the new dispatcher
    ///     before the dispatcher is active and ready to accept incoming messages
    /// </summary>
    public static class ThreadFactory
    {
        /// <summary>
        ///     Create a thread asynchronously
        /// </summary>
        /// <param name="name">Thread name</param>
        /// <param name="priority">Thread priority</param>
        /// <param name="isBackground">Is a backgroudn thread</param>
        /// <returns>Dispatcher which can be used to interact with the thread</returns>
        public static Dispatcher CreateThread(string name, ThreadPriority priority = ThreadPriority.Normal,
            bool isBackground = true)
        {
            var theLock = new object();
            Dispatcher dispatcher = null;
            // The creator holds theLock until Monitor.Wait releases it, so the new thread cannot
            // Pulse before the creator is waiting, and the signal cannot be lost.
            lock (theLock)
            {
                var thread = new Thread(() =>
                {
                    lock (theLock)
                    {
                        dispatcher = Dispatcher.CurrentDispatcher;
                        Monitor.Pulse(theLock);
                    }

                    // Dispatcher.Run blocks until the dispatcher shuts down, so the log line marks
                    // the thread's exit.
                    Dispatcher.Run();
                    Logger.LogInformation("Thread terminated");
                })
                {
                    Name = name,
                    IsBackground = isBackground,
                    Priority = priority
                };
                thread.Start();
                Monitor.Wait(theLock);
            }

            return dispatcher;
        }
    }
}
