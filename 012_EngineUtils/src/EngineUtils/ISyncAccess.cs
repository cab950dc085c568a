/*
 * Disposable contract for running actions or functions against a wrapped object, either on a
 * chosen task scheduler or asynchronously, with tasks reporting completion or results.
 */
using System;
using System.Threading.Tasks;

namespace EngineUtils
{
    public interface ISyncAccess<out TObject> : IDisposable
	{
        Task PerformInContext(Action<TObject> action, TaskScheduler context = null);
        Task<TResult> PerformInContext<TResult>(Func<TObject, TResult> function, TaskScheduler context = null);
        Task PerformAsync(Action<TObject> action);
        Task<TResult> PerformAsync<TResult>(Func<TObject, TResult> function);
    }
}
