/*
 * Screen holding a name and text for a camera log entry.
 */
using Caliburn.Micro;

namespace iXProcess.UiProject.ProjectLog;

class LogEntryCameraViewModel : Screen
{
    public string? Name { get; set; }
    public string? Text { get; set; }
}
