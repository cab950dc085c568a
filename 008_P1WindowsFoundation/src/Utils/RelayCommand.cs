/*
 * Adapts an action delegate and an optional predicate to WPF's ICommand. CanExecuteChanged
 * subscriptions are forwarded to CommandManager.RequerySuggested, so WPF re-queries CanExecute on
 * its own triggers or when RaiseCanExecuteChanged is called.
 */
namespace P1WindowsFoundation.Utils {
    using System;
    using System.Diagnostics;
    using System.Windows.Input;
    using Caliburn.Micro;

    public class RelayCommand : ICommand {
        private readonly Action<object> _execute;

        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null) {
            _execute = execute ?? throw new ArgumentNullException("execute");
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter) {
            // A null predicate means the command is always enabled.
            return _canExecute?.Invoke(parameter) ?? true;
        }

        public event EventHandler CanExecuteChanged {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        protected static void RaiseCanExecuteChanged() {
            // Invalidation is marshalled to the UI thread through Caliburn.Micro, and it
            // re-queries every command, not just this one.
            Caliburn.Micro.Execute.OnUIThread(CommandManager.InvalidateRequerySuggested);
        }

        public void Execute(object parameter) {
            _execute(parameter);
        }
    }
}
