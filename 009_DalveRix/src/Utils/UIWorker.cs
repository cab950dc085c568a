using System;
using System.Windows;

namespace DalveRix.Utils
{
    public static class UIWorker
    {
        // Reduces work by running all UIOnly backgound jobs in a single thread to reduce dispatcher / thread switching
        private static JobQueue _jobQueue;
        public static JobQueue JobQueue {
            get
            {
                // Created lazily on first use; this is not thread-safe, so two first callers could
                // create two queues.
                _jobQueue ??= new JobQueue();

                return _jobQueue;
            }
        }
        public static void ValidateIsUIThread()
        {
            // Throws NullReferenceException when there is no WPF Application.
            if (System.Threading.Thread.CurrentThread != Application.Current.Dispatcher.Thread)
                throw new Exception("Current thread is not main UI thread!");
        }
    }
}
