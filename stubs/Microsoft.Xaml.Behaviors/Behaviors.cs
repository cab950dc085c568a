// Stands in for Microsoft.Xaml.Behaviors.Wpf: the attached-object and event-trigger bases that the
// program derives from. A trigger runs its actions when its event fires.
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    public abstract class Behavior : DependencyObject, IAttachedObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }
    }

    public abstract class TriggerAction
    {
        public abstract void Invoke(object parameter);
    }

    public abstract class EventTriggerBase<T> : DependencyObject, IAttachedObject where T : DependencyObject
    {
        public Collection<TriggerAction> Actions { get; } = new();

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        protected abstract string GetEventName();

        protected virtual void OnEvent(EventArgs eventArgs)
        {
            foreach (var action in Actions)
                action.Invoke(eventArgs);
        }
    }
}

namespace Microsoft.Xaml.Behaviors.Core
{
    /// <summary>A command that runs the given action.</summary>
    public sealed class ActionCommand(System.Action action) : System.Windows.Input.ICommand
    {
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => action();
    }
}
