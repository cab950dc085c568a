/*
 * A task counts as successful only when it has completed without fault or cancellation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace System.Threading.Tasks
{
    public static class TaskExtensions
    {
        public static bool IsCompletedSuccessfully(this Task task)
        {
            return task.IsCompleted && !task.IsFaulted && !task.IsCanceled;
        }
    }
}
