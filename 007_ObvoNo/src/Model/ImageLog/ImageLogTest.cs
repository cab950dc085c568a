/*
 * Round-trip checks for the image log format, run against files in the working directory. Each
 * method deserializes a reference log and returns false on zero entries or differing entry counts.
 * Otherwise it compares text or entries through `ImageLogEntryComparer`, logs the number of
 * differences and returns whether there were none.
 */
using System.IO;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using DalveRix.Logging;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;

namespace ObvoNo.Model.ImageLog;

public static class ImageLogTest
{
    public static bool CompareSerializedImageLogWithOriginal()
    {
        string originalFileName = "ImageLog2 - Iceland.txt";
        string outputFileName   = "ImageLogOutput.txt";
        Logger.LogInformation("CompareSerializedImageLogWithOriginal: " + originalFileName + " vs " + outputFileName);

        // A relative file name is resolved against the process's current working directory.
        string jsonText = System.IO.File.ReadAllText(originalFileName);

        var    originalLogEntries  = ImageLogSerializer.Deserialize(jsonText);
        // Check if the deserialization process worked as expected
        if (originalLogEntries.Count == 0)
        {
            return false;
        }

        IProgressBarJobGroup pBarJobGroup = MultiProgressBar.Create("Add LogEntry", false, null);
        var                  outputJson   = ImageLogSerializer.Serialize(outputFileName, originalLogEntries, pBarJobGroup);
        pBarJobGroup.Done(false);

        // If the re-serialized text equals the source text exactly, the entry-level comparison is
        // skipped.
        if(jsonText.Equals(outputJson)) {
            Logger.LogInformation("JSON texts match exactly!");
            return true;
        }
        
        // Reads the output back from disk rather than reusing `outputJson`, so the check covers
        // what was actually written to the file.
        jsonText = System.IO.File.ReadAllText(outputFileName);
        var    compareLogEntries  = ImageLogSerializer.Deserialize(jsonText);
        if(compareLogEntries.Count != originalLogEntries.Count) {
            return false;
        }
        // The return value is not used; the result comes from the static difference counter, which
        // is zero only when the comparer would have returned true.
        ImageLogEntryComparer.CompareTimestampedLogEntries(originalLogEntries, compareLogEntries);
        Logger.LogInformation($"LogEntryComparer found {ImageLogEntryComparer._differenceCount} differences\n");
        return (ImageLogEntryComparer._differenceCount == 0);
    }

    public static bool CompareEditedImageLogWithOriginal()
    {
        string originalFileName = "ImageLog2 - Iceland.txt";
        string outputFileName   = "ImageLog2 - Iceland2.txt";
        Logger.LogInformation("CompareEditedImageLogWithOriginal: " + originalFileName + " vs " + outputFileName);

        string jsonText = System.IO.File.ReadAllText(originalFileName);
        var    originalLogEntries  = ImageLogSerializer.Deserialize(jsonText);
        // Check if the deserialization process worked as expected
        if (originalLogEntries.Count == 0)
            return false;

        // Reads the edited copy named by `outputFileName`, which must already exist, since this
        // method writes nothing.
        jsonText = System.IO.File.ReadAllText("ImageLog2 - Iceland2.txt");
        var    compareLogEntries  = ImageLogSerializer.Deserialize(jsonText);
        if(compareLogEntries.Count != originalLogEntries.Count) {
            return false;
        }

        // A false result here always comes with a non-zero counter, which is then logged.
        var comparisonResults = ImageLogEntryComparer.CompareTimestampedLogEntries(originalLogEntries, compareLogEntries);
        if (!comparisonResults)
        {
            Logger.LogInformation($"LogEntryComparer found {ImageLogEntryComparer._differenceCount} differences\n");
            return false;
        }
        return true;
    }
}
