/*
 * Lets a behaviours trigger fire its actions on a WPF routed event named in RoutedEvent. When
 * attached, it finds a FrameworkElement, either directly or through the element a Behavior is
 * attached to, and registers a handler that passes each raised event to OnEvent.
 */
using System;
using System.Windows;

using Microsoft.Xaml.Behaviors;


namespace iXProcess.UiSettings.DataObjectSettings
{
    public class RoutedEventTrigger : EventTriggerBase<DependencyObject>
    {
        private RoutedEvent _routedEvent;


        public RoutedEvent RoutedEvent
        {

            get { return _routedEvent; }
            set { _routedEvent = value; }
        }


        protected override void OnAttached()
        {
            Behavior behavior = AssociatedObject as Behavior;

            FrameworkElement associatedElement = AssociatedObject as FrameworkElement;

            // When the trigger sits inside a Behavior, the element is taken from that behavior's
            // own AssociatedObject and replaces the direct cast.
            if (behavior != null)
            {
                associatedElement = ((IAttachedObject)behavior).AssociatedObject as FrameworkElement;
            }

            if (associatedElement == null)
            {
                throw new ArgumentException("Routed Event trigger can only be associated to framework elements");
            }

            if (RoutedEvent != null)
            {
                associatedElement.AddHandler(RoutedEvent, new RoutedEventHandler(this.OnRoutedEvent));
            }
        }

        private void OnRoutedEvent(object sender, RoutedEventArgs args)
        {
            OnEvent(args);
        }

        protected override string GetEventName()
        {
            return (this.RoutedEvent.Name);
        }
    }
}
