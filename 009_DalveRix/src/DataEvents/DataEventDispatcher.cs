using DalveRix.Logging;
using System;
using System.Windows.Threading;

/// <summary>
/// This class is used when subscribing to data events using Windows UI Thread queue to avoid simultaneous DataEvent callbacks
/// Note DataEvent already emits parallel callback events
/// </summary>
namespace DalveRix.DataEvents
{
    public class DataEventDispatcher
    {
        private IDataEventHandler _owner;
        private Dispatcher _dispatcher;
        private DispatcherPriority _priority;

        public DataEventDispatcher(IDataEventHandler? owner, Dispatcher dispatcher, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            _owner = owner;
            _dispatcher = dispatcher;
            _priority = priority;
        }

        public DataEventDispatcher(IDataEventHandler owner) : this(owner, Dispatcher.CurrentDispatcher)
        {
        }

        public DataEventDispatcher(IDataEventHandler owner, DispatcherObject dispatcherOwner, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            _owner = owner;
            _dispatcher = dispatcherOwner.Dispatcher;
            _priority = priority;
        }

        private void HandleDataEventDispatcher(int key, int clientId, DataEventBase dataEvent, Action<DataEventBase?> action)
        {
            // The link is disabled until the queued call runs, so repeated signals in between are
            // skipped rather than queued again.
            dataEvent.SetEnableLink(key, false);
            _dispatcher.BeginInvoke(_priority, new Action(delegate ()
             {
                 // The link is enabled again before the handlers run, so a change they make can
                 // signal this subscriber once more.
                 dataEvent.SetEnableLink(key, true);
                 try
                 {
                     _owner?.HandleDataEvent(clientId, dataEvent);
                 }
                 catch (Exception e)
                 {
                     Logger.LogError(e, "DataEvent: handling {0} failed", dataEvent.Name);
                 }
                 // The action must run, since it counts down the event's completion.
                 action?.Invoke(dataEvent);
             }));
        }
        public DataEventBase.DataEventDelegate GetDelegate()
        {
            return HandleDataEventDispatcher;
        }

    }
}
