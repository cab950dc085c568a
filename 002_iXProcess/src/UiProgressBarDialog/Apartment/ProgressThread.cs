using System;
using System.Threading;
using System.Windows.Threading;
using DalveRix.Logging;

namespace iXProcess.UiProgressBarDialog.Apartment
{
    /// <summary>
    /// Owns a dedicated STA thread whose Dispatcher hosts the progress window, so that window stays
    /// responsive while the main interface thread is busy.
    /// </summary>
    class ProgressThread
    {
        private readonly Thread _thread;
        private readonly AutoResetEvent _isStarted = new AutoResetEvent(false);
        private bool _shouldClose;

        /// <summary>
        /// start up a new thread with its own
        /// Dispatcher and message queue and process
        /// this thread alone
        /// </summary>
        public ProgressThread()
        {
            _thread = new Thread(ThreadMain);
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Priority = ThreadPriority.Normal;
            // Background so this thread does not keep the process alive at exit.
            _thread.IsBackground = true;
            _thread.Name = "ProgressThread";
            _thread.Start();

            // Blocks the creating thread so Dispatcher is set before the constructor returns.
            _isStarted.WaitOne(); // wait until the Dispatcher was created
        }

        private void ThreadMain()
        {
            Dispatcher = Dispatcher.CurrentDispatcher; // the Dispatcher is created

            if (_shouldClose)
                return;

            _isStarted.Set();

            // Blocks this thread until the dispatcher is shut down through Exit.
            Dispatcher.Run(); // start the processing loop
        }

        public void Test(string msg)
        {
            Dispatcher.BeginInvoke(new Action(() => Logger.LogDebug(msg)));
        }

        public void Exit()
        {
            // Asynchronous; the loop in ThreadMain ends once the queued shutdown is processed.
            Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
        }

        public Dispatcher Dispatcher { get; private set; }
    }
}
