/*
 * One project log record that serializes through LogEntryJsonConverter and renders as a
 * semicolon-separated line. The static Information, Warning and Error helpers build an entry with
 * the matching severity and, by default, the Generic entry type. Time is stamped with the local
 * time when the object is created.
 */
using Caliburn.Micro;
using DalveRix.Logging;
using P1WindowsFoundation.JsonConverters;
using System;
using System.Globalization;
using System.Text.Json.Serialization;

namespace P1WindowsFoundation.ProjectLog;

[JsonConverter(typeof(LogEntryJsonConverter))]
public class LogEntry : PropertyChangedBase
{
    public virtual DateTime Time { get; set; } = DateTime.Now;
    public enum EntryType
    {
        Generic,
        CameraProperty
    }

    /// <summary>
    /// Explicit values keep the severities ordered from least to most serious.
    /// </summary>
    public enum SeverityType
    {
        Information = 0,
        Warning = 1,
        Error = 2
    }


    public virtual EntryType Entry { get; set; }
    public virtual string Notes { get; set; }
    public virtual string Title { get; set; }
    public virtual SeverityType Severity { get; set; }
    public virtual string Src { get; set; }

    public override string ToString()
    {
        // Every field, including the last, is followed by a semicolon. Time uses the current
        // culture's general format, so the text differs between machine locales.
        return $"{Severity};{Title};{Entry};{Time.ToString("G", CultureInfo.CurrentCulture)};{Src};{Notes};";
    }

    public static LogEntry Information(string source, string title, string notes = "", EntryType entry = EntryType.Generic)
    {
        return new LogEntry { Title = title, Notes = notes, Src = source, Severity = SeverityType.Information, Entry = entry };
    }

    public static LogEntry Warning(string source, string title, string notes = "", EntryType entry = EntryType.Generic)
    {
        return new LogEntry { Title = title, Notes = notes, Src = source, Severity = SeverityType.Warning, Entry = entry };
    }

    public static LogEntry Error(string source, string title, string notes = "", EntryType entry = EntryType.Generic)
    {
        return new LogEntry { Title = title, Notes = notes, Src = source, Severity = SeverityType.Error, Entry = entry };
    }
}
