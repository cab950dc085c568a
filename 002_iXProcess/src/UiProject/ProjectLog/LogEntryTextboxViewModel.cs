/*
 * Detail text for a log entry that ignores null or empty assignments, keeping the default message.
 */
using Caliburn.Micro;

namespace iXProcess.UiProject.ProjectLog;

class LogEntryTextboxViewModel : Screen
{
    public LogEntryTextboxViewModel()
    {
    }

    string _text = "No further information available";
    public string Text
    {
        get { return _text; }
        set { if (!String.IsNullOrEmpty(value)) Set(ref _text, value); }
    }

}
