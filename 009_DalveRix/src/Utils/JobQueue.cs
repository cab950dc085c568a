/*
 * Runs queued actions one at a time, in order, on a single dedicated thread fed by a
 * BlockingCollection. On Termination.Terminate it first stops taking new jobs and drops pending
 * ones, then waits up to five seconds for a running job to finish.
 */
using DalveRix.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace DalveRix.Utils
{
    public class JobQueue
    {
        Thread _thread;
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>(); // thread -safe

        public JobQueue()
        {
            // New threads are foreground by default, so this one keeps the process alive until the
            // queue is completed.
            _thread = new Thread(Worker);
            _thread.Start();

            Termination.OnBeginTerminate += new Termination.PreTerminate(() => Terminate(false));                
            Termination.OnTerminate += new Termination.PostTerminate(() => Terminate());                
        }

        ~JobQueue()
        {
            Terminate(false);
        }

        /// <summary>
        /// Pending jobs are discarded before CompleteAdding, so only a job already running finishes
        /// before the worker loop ends.
        /// </summary>
        public void Terminate(bool waitCompleted = true)
        {
            Clear();
            _queue.CompleteAdding();

            if (waitCompleted && _thread != null)
                _thread.Join(new TimeSpan(0, 0, 0, 5));
        }

        /// <summary>
        /// Spins until a marker job runs, by which point every job added before it has finished. It
        /// depends on the queue still accepting jobs and on not being called from the worker
        /// thread; otherwise the marker never runs.
        /// </summary>
        public void Flush()
        {
            var done = false;

            Add(() =>
            {
                Volatile.Write(ref done, true);
            });

            do { } while (!Volatile.Read(ref done));
        }

        public void Add(Action job)
        {
            // IsCompleted becomes true only after CompleteAdding, once the queue is empty; from
            // then on jobs are logged and not queued.
            if (!_queue.IsCompleted)
                _queue.Add(job);
            else
                Logger.LogWarning("Job queue is marked as complete");
        }

        public void Clear()
        {
            while (_queue.TryTake(out Action job));
        }

        /// <summary>
        /// Matches by delegate equality, so every job equal to cancelJob is removed and the others
        /// are re-added in their original order.
        /// </summary>
        public void Cancel(Action cancelJob)
        {
            // Cancelling a job becoss very ugly, since we cannot remove while enumerating

            List<Action> jobs = new List<Action>();

            // Take all jobs, skipping the matching job
            while (_queue.TryTake(out Action job))
            {
                if (job != cancelJob)
                    jobs.Add(job);
            }

            // Add back all jobs except the canceld job
            jobs.ForEach(job => _queue.Add(job));
        }

        void Worker()
        {
            // Blocks while the queue is empty, and ends once adding is completed and the queue is
            // drained.
            foreach (var job in _queue.GetConsumingEnumerable())
                job();
        }
    }
}
