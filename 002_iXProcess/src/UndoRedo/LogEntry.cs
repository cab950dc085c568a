/*
 * One JSON log line: event name, entry kind and serialized event data.
 */
namespace iXProcess.UndoRedo
{
    class LogEntry
    {
        public LogType Type { get; set; }
        public string Name { get; set; }
        public string Data { get; set; }
    }
}
