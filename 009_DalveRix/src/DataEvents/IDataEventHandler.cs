namespace DalveRix.DataEvents
{
    /// <summary>
    /// Receives the data events that a DataEventDispatcher delivers on its dispatcher's thread.
    /// </summary>
    public interface IDataEventHandler
    {
        void HandleDataEvent(int clientId, DataEventBase dataEvent);
    }

    /// <summary>
    /// Decides whether a value may be set on a DataEvent; ToString describes the rule.
    /// </summary>
    public interface IDataEventValidator<T>
    {
        bool IsValid(T data);
    }

    /// <summary>
    /// The thread whose dispatcher runs a subscribed action.
    /// </summary>
    public enum ThreadKind
    {
        MainUI,
        CurrentThread
    }
}
