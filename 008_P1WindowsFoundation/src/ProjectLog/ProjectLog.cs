using System;
using System.Collections.Generic;
using System.Text;
using DalveRix.Logging;
using System.IO;

namespace P1WindowsFoundation.ProjectLog;

/// <summary>
/// Holds the entries of one project and notifies listeners as entries arrive.
/// </summary>
public class ProjectLog
{
    public List<LogEntry> LogEntries { get; set; }

    public ProjectLog()
    {
        LogEntries = new List<LogEntry>();
    }

    public event EventHandler<LogEntry> OnNewEntry;
    public event EventHandler<List<LogEntry>> OnNewEntryList;

    /// <summary>
    /// If logging is enabled, logging everything to the main logger too. Could be usefull if a project has debugging problems
    /// </summary>
    public bool EnableLogging { get; set; } = false;

    /// <summary>
    /// Only empties the list; no event is raised, so views must clear themselves.
    /// </summary>
    public void Close()
    {
        LogEntries.Clear();
    }

    /// <summary>
    /// Adds one log entry
    /// </summary>
    /// <param name="logEntry"></param>
    public void Add(LogEntry logEntry)
    {
        // Mirrors single entries to the main logger only; AddRange does not.
        if (EnableLogging)
        {
            Logger.LogInformation("ProjectLog: " + logEntry.ToString());
        }

        LogEntries.Add(logEntry);
        // Raised after the entry is stored, so handlers already see it in LogEntries.
        OnNewEntry?.Invoke(this, logEntry);
    }

    /// <summary>
    /// Adds a list of log entries
    /// </summary>
    /// <param name="logEntryList"></param>
    public void AddRange(List<LogEntry> logEntryList)
    {
        // Listeners get OnNewEntryList once for the batch, never OnNewEntry per item.
        LogEntries.AddRange(logEntryList);

        OnNewEntryList?.Invoke(this, logEntryList);
    }

    /// <summary>
    /// Dumps all log entries to the logger
    /// </summary>
    public void Dump()
    {
        foreach (LogEntry e in LogEntries)
        {
            Logger.LogInformation(e.ToString());
        }
    }

    /// <summary>
    /// Saves a text file with all log entries
    /// </summary>
    ///<param name="path">Full path including the file name</param>
    /// <returns>returns true if all entries were written to the file</returns>
    public bool SaveToFile(string path)
    {
        try
        {
            // An empty log writes no file and returns false, the same result as a failure.
            if (LogEntries.Count > 0)
            {
                StringBuilder entries = new StringBuilder();
                foreach (LogEntry entry in LogEntries)
                {
                    // ToString already ends with ';', so each line ends with ";;".
                    entries.AppendLine(entry.ToString() + ";");
                }

                // Overwrites any existing file at path.
                File.WriteAllText(path, entries.ToString());
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            Logger.LogDebug("Could not export calibration file. " + ex.Message);
            return false;
        }
    }
}
