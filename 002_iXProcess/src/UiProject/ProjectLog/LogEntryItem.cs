/*
 * Adapts a LogEntry for display. Every entry property is read through from the wrapped entry. The
 * constructor maps the entry's severity once to a colour indicator that the view binds as an
 * integer. Selection state and an optional content view model are added on top.
 */
#nullable enable
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using P1WindowsFoundation.ProjectLog;
using static P1WindowsFoundation.ProjectLog.LogEntry;

namespace iXProcess.UiProject.ProjectLog;

public class LogEntryItem : LogEntry
{
    /// <summary>
    /// The numeric values reach the view through IndicatorColorNo: Error is -1, Warning 0 and Good
    /// 1.
    /// </summary>
    protected enum IndicatorColorType
    {
        Error = -1,
        Warning = 0,
        Good = 1
    }

    bool _isSelected;
    LogEntry _logEntry;
    IndicatorColorType _indicatorColor = IndicatorColorType.Good;
    public LogEntryItem(LogEntry logEntry)
    {
        _logEntry = logEntry;
        SetIndicator();
    }

    public override string Title => _logEntry.Title;
    public override DateTime Time => _logEntry.Time;
    public override SeverityType Severity => _logEntry.Severity;
    public override EntryType Entry => _logEntry.Entry;
    public override string? Notes => _logEntry.Notes;
    public override string? Src => _logEntry.Src;

    /// <summary>
    /// Severity is fixed by the wrapped entry, so this runs only from the constructor. Information
    /// and any unlisted severity both map to Good.
    /// </summary>
    void SetIndicator()
    {
        switch (Severity)
        {
            case SeverityType.Information:
                IndicatorColor = IndicatorColorType.Good;
                break;
            case SeverityType.Warning:
                IndicatorColor = IndicatorColorType.Warning;
                break;
            case SeverityType.Error:
                IndicatorColor = IndicatorColorType.Error;
                break;
            default:
                IndicatorColor = IndicatorColorType.Good;
                break;
        }
    }

    public int IndicatorColorNo => (int)_indicatorColor;
    protected IndicatorColorType IndicatorColor
    {
        // The getter goes through the integer form, which casts back to the same enum value.
        get { return (IndicatorColorType)IndicatorColorNo; }
        set
        {
            // Also update IndicatorColorNo, which is bound to the view.
            if (Set(ref _indicatorColor, value))
                NotifyOfPropertyChange(() => IndicatorColorNo);
        }
    }
    /// <summary>
    /// Information entries show no indicator, even though they are coloured Good.
    /// </summary>
    public bool ShowIndicator => Severity != SeverityType.Information;
    public PropertyChangedBase? Content { get; set; }
    public bool IsSelected
    {
        get => _isSelected;
        // Unlike the Set-based properties, this raises a notification on every assignment, even
        // when the value is unchanged.
        set { _isSelected = value; NotifyOfPropertyChange(() => IsSelected); }
    }
}
