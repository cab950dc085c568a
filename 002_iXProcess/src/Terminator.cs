/*
 * Keeps a process-wide registry of shutdown work: cancellation sources to cancel and actions to
 * run, filled by callers during normal work. OnTerminate snapshots both lists, cancels every
 * registered source first and then runs the actions in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DalveRix.Logging;

namespace iXProcess
{
    static class Terminator
    {
        public static void AddJob(Action job)
        {
            lock (_jobList)
            {
                _jobList.Add(job);
            }
        }

        /// <summary>
        /// Removal goes by the list's equality check, so pass the same delegate that was given to
        /// AddJob.
        /// </summary>
        public static void RemoveJob(Action job)
        {
            lock (_jobList)
            {
                _jobList.Remove(job);
            }
        }

        public static void AddCancelJob(CancellationTokenSource job)
        {
            lock (_cancelList)
            {
                _cancelList.Add(job);
            }
        }

        public static void RemoveCancelJob(CancellationTokenSource job)
        {
            lock (_cancelList)
            {
                _cancelList.Remove(job);
            }
        }

        public static void OnTerminate()
        {
            // Both lists are copied under their locks and worked on outside them, so cancellation
            // callbacks or jobs can call the add and remove methods without blocking or changing a
            // list that is being iterated.
            var cancelJobCopy = new List<Action>();
            var copyCancelTokens = new List<CancellationTokenSource>();

            lock (_cancelList)
            {
                foreach (var job in _cancelList)
                {
                    copyCancelTokens.Add(job);
                }
            }

            lock (_jobList)
            {
                foreach (var job in _jobList)
                {
                    cancelJobCopy.Add(job);
                }
            }

            foreach (var cancelTokenSource in copyCancelTokens)
            {
                if (cancelTokenSource != null)
                {
                    // A failed cancellation is only logged, so the remaining sources and jobs
                    // still get their turn; a job that throws, by contrast, ends the job loop and
                    // passes the exception to the caller.
                    try
                    {
                        if (!cancelTokenSource.IsCancellationRequested)
                        {
                            cancelTokenSource.Cancel();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogDebug("Cancellation failed: " + e.Message);
                    }
                }
            }

            foreach (var job in cancelJobCopy)
            {
                job();
            }
        }

        private static List<Action> _jobList = new List<Action>();
        private static List<CancellationTokenSource> _cancelList = new List<CancellationTokenSource>();
    }
}
