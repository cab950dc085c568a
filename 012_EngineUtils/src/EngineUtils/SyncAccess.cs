using System;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace EngineUtils
{
    public static class SyncAccess
    {
        public static ISyncAccess<T> For<T>(T objectToSync)
        {
            // TaskScheduler.Default runs the queue on the thread pool.
            return new SyncAccessImpl<T>(objectToSync, TaskScheduler.Default);
        }

        public static ISyncAccess<T> For<T>(T objectToSync, TaskScheduler scheduler)
        {
            return new SyncAccessImpl<T>(objectToSync, scheduler);
        }

        private class SyncAccessImpl<TObject> : Disposable, ISyncAccess<TObject>
        {
            private readonly TaskScheduler _context;
            private ActionBlock<Action<TObject>> _actionQueue;
            private readonly Action<Action<TObject>> _objectAction;

            public SyncAccessImpl(TObject o, TaskScheduler scheduler)
            {
                _context = scheduler;

                // Every action receives the same object instance.
                _objectAction = action => action(o);
                // One action at a time and one per task, so each action is dispatched separately
                // on the scheduler.
                _actionQueue = new ActionBlock<Action<TObject>>(_objectAction, new ExecutionDataflowBlockOptions
                {
                    TaskScheduler = scheduler,
                    MaxDegreeOfParallelism = 1, // To make sure only one exeutes at a time for the action crash to be isolated in the syncAccessInstance
                    MaxMessagesPerTask = 1 // To run one action per task
                });
            }

            /// <summary>
            /// Perform specified action in the current context.
            /// </summary>
            /// <param name="action">Deleate to execute in a synchronized context.</param>
            /// <param name="context">The syncronization context in which to execute the action.</param>
            /// <returns></returns>
            public Task PerformInContext(Action<TObject> action, TaskScheduler context = null)
            {
                // Outside any task, TaskScheduler.Current is TaskScheduler.Default.
                if (context == null)
                    context = TaskScheduler.Current;

                // Runs inline only when already on this object's scheduler; the inline call is not
                // ordered against actions still in the queue.
                if (context != _context)
                    return PerformAsync(action);

                Task result = null;
                try
                {
                    _objectAction(action);
                    result = Task.CompletedTask;
                }
                catch (Exception ex)
                {
                    // Exceptions become a faulted task so both paths report failure the same way.
                    result = Task.FromException(ex);
                }

                return result;
            }

            /// <summary>
            /// Perform specified function in the current context.
            /// </summary>
            /// <param name="function">Function to execute in a synchronized context.</param>
            /// <param name="context">The syncronization context in which to execute the action.</param>
            /// <returns></returns>
            public Task<TResult> PerformInContext<TResult>(Func<TObject, TResult> function, TaskScheduler context = null)
            {
                if (context == null)
                    context = TaskScheduler.Current;

                if (context != _context)
                    return PerformAsync(function);

                Task<TResult> result = null;
                try
                {
                    // The result is captured through the closure because _objectAction returns
                    // nothing.
                    _objectAction(o => result = Task.FromResult(function(o)));
                }
                catch (Exception ex)
                {
                    result = Task.FromException<TResult>(ex);
                }

                return result;
            }

            /// <summary>
            /// Perform specified action in a synchronized context.
            /// </summary>
            /// <param name="action">Deleate to execute in a synchronized context.</param>
            /// <returns></returns>
            public Task PerformAsync(Action<TObject> action)
            {
                // Reuses the function path; the bool result is discarded.
                return PerformAsync(o =>
                {
                    action(o);
                    return true;
                });
            }

            /// <summary>
            /// Perform specified function in a synchronized context.
            /// </summary>
            /// <param name="function">Function to execute in a synchronized context.</param>
            /// <returns></returns>
            public Task<TResult> PerformAsync<TResult>(Func<TObject, TResult> function)
            {
                var tcs = new TaskCompletionSource<TResult>();
                // Exceptions are caught inside the queued action so the block does not fault and
                // later actions still run.
                _actionQueue.Post(o =>
                {
                    try
                    {
                        var result = function(o);
                        tcs.SetResult(result);
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                });

                return tcs.Task;
            }

            protected override void DisposeManagedResources()
            {
                // Complete stops new posts; the wait blocks until actions already queued have
                // finished.
                _actionQueue.Complete();
                _actionQueue.Completion.Wait();
                _actionQueue = null;
            }

            protected override void DisposeUnmanagedResources()
            {
                // NOP
            }
        }
    }
}
