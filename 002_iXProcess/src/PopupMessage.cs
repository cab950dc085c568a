/*
 * Routes popup requests through one static IMessageBoxService and defers them until a service has
 * been set by Init and the ready flag is true. Each public Show method logs its arguments and
 * wraps the matching service call in a lambda. It passes that lambda to Execute, which either runs
 * it at once or queues it and returns MessageBoxResult.None. Only setting AppIsReady replays the
 * queue, so the expected order is Init, then AppIsReady = true; Init alone flushes nothing.
 */
using iXProcess.UiMessageBox;
using DalveRix.Logging;
using System.ComponentModel;
using System.Windows;
using System.Diagnostics;
using ImageEngine;

namespace iXProcess
{
    public sealed class PopupMessage
    {
        /// <summary>
        /// Null until Init runs; while it is null, every request is queued instead of shown.
        /// </summary>
        private static IMessageBoxService? _service = null;
        private static List<Func<Task<MessageBoxResult>>> _queue = new List<Func<Task<MessageBoxResult>>>();

        public static void Init(IMessageBoxService service)
        {
            // A second Init replaces the service, and queued requests run against whichever
            // service is set when the queue is drained.
            _service = service;
        }

        public static Task<MessageBoxResult> Show(string title, string message, Window? window = null)
        {
            // Debug.WriteLine is conditional on DEBUG, so these traces disappear from release
            // builds.
            Debug.WriteLine($"PopupMessage.Show->('{title}', '{message}')");
            return Execute(() => _service.Show(title, message, window));
        }

        public static Task<MessageBoxResult> ShowOK(string title, string message, Action okAction,
            Window? window = null)
        {
            Debug.WriteLine($"PopupMessage.ShowOK->('{title}', '{message}')");
            return Execute(() => _service.ShowOK(title, message, okAction, window));
        }

        public static Task<MessageBoxResult> ShowOKCancel(string title, string message, Action okAction, Action cancelAction,
            Window? window = null)
        {
            Debug.WriteLine($"PopupMessage.ShowOKCancel->('{title}', '{message}')");
            return Execute(() => _service.ShowOKCancel(title, message, okAction, cancelAction, window));
        }

        public static Task<MessageBoxResult> ShowYesNo(string title, string message, Action yesAction, Action noAction, Window? window = null)
        {
            Debug.WriteLine($"PopupMessage.ShowYesNo->('{title}', '{message}')");
            return Execute(() => _service.ShowYesNo(title, message, yesAction, noAction, window));
        }

        public static Task<MessageBoxResult> ShowYesNoCancel(string title, string message, Action yesAction, Action noAction, Action cancelAction, Window? window = null)
        {
            Debug.WriteLine($"PopupMessage.ShowYesNoCancel->('{title}', '{message}')");
            return Execute(() => _service.ShowYesNoCancel(title, message, yesAction, noAction, cancelAction, window));
        }

        public static Task<MessageBoxResult> ShowWithContent(string title, INotifyPropertyChanged contentView, Window? window = null)
        {
            Debug.WriteLine($"PopupMessage.ShowWithContent->('{title}', '{contentView}')");
            return Execute(() => _service.ShowWithContent(title, contentView, window));
        }

        public static Task<MessageBoxResult> ShowYesNoWithContent(string title, INotifyPropertyChanged contentView, Action yesAction, Action noAction, Window? window = null)
        {
            Debug.WriteLine($"PopupMessage.ShowYesNoWithContent->('{title}', '{contentView}')");
            return Execute(() => _service.ShowYesNoWithContent(title, contentView, yesAction, noAction, window));
        }

        public static Task<MessageBoxResult> ShowOkWithContent(string title, INotifyPropertyChanged contentView, Action okAction, Window? window = null)
        {
            Debug.WriteLine($"PopupMessage.ShowOkWithContent->('{title}', '{contentView}')");
            return Execute(() => _service.ShowOkWithContent(title, contentView, okAction, window));
        }

        public static Task<MessageBoxResult> ShowOkWithButton(string title, string message, List<MessageBoxList> list, Window? window = null)
        {
            Debug.WriteLine($"PopupMessage.ShowOkWithButton->('{title}', '{message}, {list}')");
            return Execute(() =>
            {
                // The view model is built inside the lambda, so for a queued request it is created
                // only when the queue is replayed.
                var viewModel = new PopupWithListViewModel(message, list);
                return _service.ShowOkWithButton(title, viewModel, window);
            });
        }

        private static Task<MessageBoxResult> Execute(Func<Task<MessageBoxResult>> action)
        {
            // Example: Show called before Init is queued and returns None; after Init and
            // AppIsReady = true, the same call returns the service's own task.
            if (_service != null && AppIsReady)
            {
                return action();
            }
            _queue.Add(action);
            // A queued caller gets None now and never the eventual result, because the task
            // produced on replay is discarded.
            return Task.FromResult(MessageBoxResult.None);
        }

        public static bool AppIsReady
        {
            // The flag lives as a static on IMessageBoxService itself, so this property reads and
            // writes the same value other code sees there.
            get => IMessageBoxService.AppIsReady;
            // Every set, including setting false, drains the queue once the service is set.
            set
            {
                IMessageBoxService.AppIsReady = value;
                // With no service yet, the flag is still stored but the queue is kept for a later
                // set.
                if (_service == null)
                {
                    return;
                }
                foreach (var item in _queue)
                {
                    // Each replayed call is started but its task is not awaited, so the next call
                    // starts without waiting and every result is dropped.
                    item();
                }
                // Emptied only after every item has been started, so each queued request is
                // replayed once.
                _queue.Clear();
            }
        }
    }
}
