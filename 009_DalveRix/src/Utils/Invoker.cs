/*
 * Wraps delegates so that calling them posts the work to a WPF Dispatcher with BeginInvoke instead
 * of running it on the caller's thread. The dispatcher is fixed when the wrapper is built and
 * defaults to the current Application's; if there is none, calling the wrapper does nothing.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace DalveRix.Utils
{
    public class Invoker
    {
        public Action Action { get; }

        /// <summary>
        /// The wrapper returns as soon as the work is queued, and action later runs on the
        /// dispatcher's thread.
        /// </summary>
        private Invoker(Action action, Dispatcher dispatcher = null)
        {
            dispatcher ??= Application.Current?.Dispatcher;
            Action = () =>
            {
                dispatcher?.BeginInvoke(action);
            };
        }

        /// <summary>
        /// Keeps action as it is, so calling Action runs it synchronously on the caller's thread.
        /// </summary>
        private Invoker(Action action, bool synchronous)
        {
            Action = action;
        }

        public static Action Dispatch(Action action, Dispatcher dispatcher = null)
        {
            return new Invoker(action, dispatcher).Action;
        }

        /// <summary>
        /// Calls the wrapper at once, but that only queues action, so it may not have run yet when
        /// this returns.
        /// </summary>
        public static void DispatchNow(Action action, Dispatcher dispatcher = null)
        {
            new Invoker(action, dispatcher).Action.Invoke();
        }
    }

    public class Invoker<T>
    {
        public Action<T> Action { get; }

        private Invoker(Action<T> action, Dispatcher dispatcher = null)
        {
            dispatcher ??= Application.Current?.Dispatcher;
            Action = (arg) =>
            {
                // The argument is taken when the wrapper is called and passed to action when the
                // dispatcher runs it.
                dispatcher?.BeginInvoke(action, arg);
            };
        }

        private Invoker(Action<T> action, bool synchronous)
        {
            Action = action;
        }

        public static Action<T> Dispatch(Action<T> action, Dispatcher dispatcher = null)
        {
            return new Invoker<T>(action, dispatcher).Action;
        }
    }

    public class Invoker<T1, T2>
    {
        public Action<T1, T2> Action { get; }

        private Invoker(Action<T1, T2> action, Dispatcher dispatcher = null)
        {
            dispatcher ??= Application.Current?.Dispatcher;
            Action = (arg1, arg2) =>
            {
                dispatcher?.BeginInvoke(action, arg1, arg2);
            };
        }

        private Invoker(Action<T1, T2> action, bool synchronous)
        {
            Action = action;
        }

        public static Action<T1, T2> Dispatch(Action<T1, T2> action, Dispatcher dispatcher = null)
        {
            return new Invoker<T1, T2>(action, dispatcher).Action;
        }
    }
}
