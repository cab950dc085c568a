namespace iXProcess.UndoRedo
{
    /// <summary>Kind of a recorded event: a data event with a value, or a trigger.</summary>
    public enum LogType
    {
        DataEvent,
        Trigger,
    }
}
