/*
 * Times a using block: the stopwatch starts on construction and stops on Dispose, which then
 * passes the elapsed time to the optional callback.
 */
using System;
using System.Diagnostics;

namespace iXProcess.Export
{
    public class ScopedStopwatch : IDisposable
    {
        public Stopwatch Stopwatch = new Stopwatch();

        /// <summary>
        /// Used for non-scoped stopwatch using <see cref="IDisposable"/>
        /// </summary>
        protected Action<TimeSpan> elapsedTimeSpanCallback;

        public ScopedStopwatch(Action<TimeSpan> elapsedTimeSpan = null)
        {
            elapsedTimeSpanCallback = elapsedTimeSpan;
            Stopwatch.Start();
        }

        /// <summary>
        /// With no callback, the elapsed time can still be read through the public Stopwatch field
        /// after disposal.
        /// </summary>
        public void Dispose()
        {
            Stopwatch.Stop();
            if (elapsedTimeSpanCallback != null)
            {
                elapsedTimeSpanCallback(Stopwatch.Elapsed);
            }
        }
    }
}
