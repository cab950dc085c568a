/*
 * Writes image log entries as a text file with one entry per line and reads such text back into
 * entries. Each line is the timestamp text, a space, then the entry as compact JSON. `Serialize`
 * reports progress through a job added to the given group and closes that job when done.
 * `Deserialize` splits the text into lines, uses a regex to separate timestamp from JSON, and
 * silently drops lines that do not match.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;
using P1WindowsFoundation.UiProgressBar;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;

namespace ObvoNo.Model.ImageLog;

public static class ImageLogSerializer
{
    public static string Serialize(string                        logName,
                                   List<TimestampedImageLogEntry> logEntries,
                                   IProgressBarJobGroup?          jobGroup)
    {
        string     jsonText = "";
        // Adds a progress job for this write, sized to the number of entries. The job is closed
        // after the file is written.
        IProgressBar pBar   = jobGroup.AddJob("Write ImageLog");
        
        pBar.SetMax(logEntries.Count);
        
        for (int n = 0; n < logEntries.Count; n++)
        {
            var timestampedImageLog = logEntries[n];
            string strJsonImageLog = ToJson(timestampedImageLog);
            // Lines are joined with "\n" and the file has no trailing newline, so the output text
            // matches input in that form exactly.
            if (n > 0)
                jsonText += "\n";
            jsonText += strJsonImageLog;
            // Updates the bar only every 100 entries (0, 100, 200, and so on), which keeps
            // progress calls infrequent on long logs.
            if (n % 100 == 0) pBar.SetProgress(n);
        }

        System.IO.File.WriteAllText(logName, jsonText);
        pBar.Close();
        return jsonText;
    }

    private static string ToJson(TimestampedImageLogEntry timestampedImageLog)
    {
        return timestampedImageLog.TimeString + " " + JsonSerializer.Serialize(timestampedImageLog.ImageLogEntry,
            new JsonSerializerOptions { WriteIndented = false });
    }

    public static List<TimestampedImageLogEntry> Deserialize(string jsonText)
    {
        // Splitting on "\n" alone leaves any "\r" on the JSON part. Blank lines are dropped.
        string[] lines = jsonText.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
        var logEntries = new List<TimestampedImageLogEntry>();

        // Regex to separate the timestamp and JSON content
        var regex = new Regex(@"(?sm)^(?<Timestamp>\d{2}:\d{2}:\d{2}\.\d{3})\s*(?<Json>(?:(?!\bTimestamp\b).)*)$");

        for (int n = 0; n < lines.Length; n++)
        {
            Match match = regex.Match(lines[n]);
            if (match.Success)
            {
                string timeString = match.Groups["Timestamp"].Value; // Extract the timestamp
                
                ImageLogEntry imageEntry = JsonSerializer.Deserialize<ImageLogEntry>(match.Groups["Json"].Value);
                // Puts an empty list back where the JSON had an explicit null, so later code can
                // iterate corners without a null check.
                if (imageEntry.FootprintCorners == null)
                    imageEntry.FootprintCorners = new List<GeoCoordinate>(); 

                var timestampedLog = new TimestampedImageLogEntry()
                {
                    TimeString      = timeString,
                    ImageLogEntry   = imageEntry
                };
                
                logEntries.Add(timestampedLog);
            }
        }

        return logEntries;
    }
}
