/*
 * Ties an ActivityMonitor entry to an object's lifetime: the constructor starts it, Dispose
 * reports it done and Cancel reports it cancelled.
 */
using System;
using DalveRix.Logging;

namespace iXProcess.Utils
{
    class ScopedActivity : IDisposable
    {
        private int _id;

        public ScopedActivity(string message)
        {
            _id = ActivityMonitor.Start(message);
        }

        public void Cancel()
        {
            ActivityMonitor.Cancelled(_id);
        }

        public void Dispose()
        {
            ActivityMonitor.Done(_id);
        }
    }
}
