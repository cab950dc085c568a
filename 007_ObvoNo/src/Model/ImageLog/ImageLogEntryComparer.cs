/*
 * Compares two lists of timestamped image log entries, entry by entry at the same index, and logs
 * every mismatch. For each pair it checks the whole entry as JSON, then the timestamp, then each
 * scalar field, nested time and camera fields, footprint corners and centre, one by one.
 * `CompareProperties` appends readable lines to a static buffer, which is flushed to the log and
 * counted after each entry. The total ends up in the public static `_differenceCount`, which
 * callers read after the call. Because both buffer and counter are static, calls must not overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using DalveRix.Logging;

namespace ObvoNo.Model.ImageLog;

public static class ImageLogEntryComparer
{
    /// <summary>
    /// Holds the result of the most recent comparison: on a count mismatch, the gap in list
    /// lengths; otherwise, the number of difference lines over all entries.
    /// </summary>
    public  static   int       _differenceCount = 0;
    /// <summary>
    /// Collects the difference lines for the entry being compared. It is emptied after each entry
    /// is logged.
    /// </summary>
    static  List<string>       differences = new ();
    /// <summary>
    /// Limits how deep `CompareProperties` recurses. Only its list-of-coordinates branch recurses.
    /// </summary>
    const   int                MaxRecursionDepth = 5;

    public static bool CompareTimestampedLogEntries(this List<TimestampedImageLogEntry> originalEntries, List<TimestampedImageLogEntry> outputEntries)
    {
        // Different lengths end the comparison at once. For example, 10 entries against 7 sets the
        // counter to 3 and returns false without comparing any entry.
        if (originalEntries.Count != outputEntries.Count)
        {
            Logger.LogInformation($"Entry lists have different counts: {originalEntries.Count} vs {outputEntries.Count}");
            _differenceCount = Math.Abs(originalEntries.Count - outputEntries.Count);
            return false;   // no need to compare individual items
        }

        // Resets the counter so totals from an earlier call do not carry over.
        _differenceCount = 0;
        for (int n = 0; n < originalEntries.Count; n++)
        {
            TimestampedImageLogEntry originalTimestampedEntry      = originalEntries[n];
            ImageLogEntry            originalEntry                 = originalTimestampedEntry.ImageLogEntry;
            string                   originalTimestamp             = originalTimestampedEntry.TimeString;
            
            TimestampedImageLogEntry outputTimestampedEntry        = outputEntries[n];
            ImageLogEntry            outputEntry                   = outputTimestampedEntry.ImageLogEntry;
            string                   outputTimestamp               = outputTimestampedEntry.TimeString;

            Logger.LogInformation($"Log entry {n}: comparing Original at {originalTimestamp} with Output at {outputTimestamp}");

            // Compares the whole entry through its JSON text. This catches any serialized
            // difference, including a different number of footprint corners, which the per-corner
            // loop below does not report. A changed field therefore shows up twice: once here and
            // once on its own line.
            CompareProperties(originalEntry, outputEntry, nameof(ImageLogEntry));
            CompareProperties(originalTimestampedEntry.TimeString, outputTimestampedEntry.TimeString, nameof(TimestampedImageLogEntry.TimeString));

            // Scalar pairs arrive boxed. Types such as int, long and double count as primitive, so
            // they are compared with `Equals`.
            CompareProperties(originalEntry.NumInLine,           outputEntry.NumInLine,            nameof(ImageLogEntry.NumInLine));
            CompareProperties(originalEntry.LineNum,             outputEntry.LineNum,              nameof(ImageLogEntry.LineNum));
            CompareProperties(originalEntry.ImageID,             outputEntry.ImageID,              nameof(ImageLogEntry.ImageID));
            CompareProperties(originalEntry.State,               outputEntry.State,                nameof(ImageLogEntry.State));
            CompareProperties(originalEntry.EventId,             outputEntry.EventId,              nameof(ImageLogEntry.EventId));
            CompareProperties(originalEntry.RawFilePath,         outputEntry.RawFilePath,          nameof(ImageLogEntry.RawFilePath));
            CompareProperties(originalEntry.PreviewPath,         outputEntry.PreviewPath,          nameof(ImageLogEntry.PreviewPath));
            CompareProperties(originalEntry.CameraModel, outputEntry.CameraModel, nameof(ImageLogEntry.CameraModel));
            CompareProperties(originalEntry.CameraSerialNo, outputEntry.CameraSerialNo, nameof(ImageLogEntry.CameraSerialNo));
            CompareProperties(originalEntry.ImageCollectionIndex, outputEntry.ImageCollectionIndex, nameof(ImageLogEntry.ImageCollectionIndex));
            CompareProperties(originalEntry.MissionFolder, outputEntry.MissionFolder, nameof(ImageLogEntry.MissionFolder));
            CompareProperties(originalEntry.GroundSpeed, outputEntry.GroundSpeed, nameof(ImageLogEntry.GroundSpeed));
            CompareProperties(originalEntry.GroundTrack, outputEntry.GroundTrack, nameof(ImageLogEntry.GroundTrack));
            CompareProperties(originalEntry.VerticalSpeed, outputEntry.VerticalSpeed, nameof(ImageLogEntry.VerticalSpeed));
            CompareProperties(originalEntry.ShutterSpeed, outputEntry.ShutterSpeed, nameof(ImageLogEntry.ShutterSpeed));
            CompareProperties(originalEntry.ISO, outputEntry.ISO, nameof(ImageLogEntry.ISO));
            CompareProperties(originalEntry.Aperture, outputEntry.Aperture, nameof(ImageLogEntry.Aperture));
            // Position, Time, CameraConfiguration, its hardware configuration, Fov and Sensor are
            // dereferenced without null checks. Every entry must carry all of them, or these lines
            // throw.
            CompareProperties(originalEntry.Position.Latitude,   outputEntry.Position.Latitude,    "Position.Latitude");
            CompareProperties(originalEntry.Position.Longitude,  outputEntry.Position.Longitude,   "Position.Longitude");
            CompareProperties(originalEntry.Position.Pitch,      outputEntry.Position.Pitch,       "Position.Pitch");
            CompareProperties(originalEntry.Position.Yaw,        outputEntry.Position.Yaw,         "Position.Yaw");
            CompareProperties(originalEntry.Position.Roll,       outputEntry.Position.Roll,        "Position.Roll");
            // Each nested object is compared as a whole first, then member by member, so one
            // change inside it yields two difference lines.
            CompareProperties(originalEntry.Time,                outputEntry.Time,                 $"{nameof(ImageLogEntry.Time)}Info");
            CompareProperties(originalEntry.Time.GpsWeeks,       outputEntry.Time.GpsWeeks,        "TimeInfo.GpsWeeks");
            CompareProperties(originalEntry.Time.GPSWeekSeconds, outputEntry.Time.GPSWeekSeconds,  "TimeInfo.GPSWeekSeconds");
            CompareProperties(originalEntry.Time.GPSHours,       outputEntry.Time.GPSHours,        "TimeInfo.GPSHours");
            CompareProperties(originalEntry.Time.GPSMinutes,     outputEntry.Time.GPSMinutes,      "TimeInfo.GPSMinutes");
            CompareProperties(originalEntry.Time.GPSSeconds,     outputEntry.Time.GPSSeconds,      "TimeInfo.GPSSeconds");
            CompareProperties(originalEntry.Time.Day,            outputEntry.Time.Day,             "TimeInfo.Day");
            CompareProperties(originalEntry.Time.Month,          outputEntry.Time.Month,           "TimeInfo.Month");
            CompareProperties(originalEntry.Time.Year,           outputEntry.Time.Year,            "TimeInfo.Year");
            CompareProperties(originalEntry.CameraConfiguration, outputEntry.CameraConfiguration,  $"{nameof(ImageLogEntry.CameraConfiguration)}");
            CompareProperties(originalEntry.CameraConfiguration.Id, outputEntry.CameraConfiguration.Id, "CameraConfiguration.Id");
            CompareProperties(originalEntry.CameraConfiguration.Name, outputEntry.CameraConfiguration.Name, "CameraConfiguration.Name");
            CompareProperties(originalEntry.CameraConfiguration.Position, outputEntry.CameraConfiguration.Position, "CameraConfiguration.Position");
            CompareProperties(originalEntry.CameraConfiguration.ColorType, outputEntry.CameraConfiguration.ColorType, "CameraConfiguration.ColorType");
            CompareProperties(originalEntry.CameraConfiguration.Orientation, outputEntry.CameraConfiguration.Orientation, "CameraConfiguration.Orientation");
            CompareProperties(originalEntry.CameraConfiguration.Pitch, outputEntry.CameraConfiguration.Pitch, "CameraConfiguration.Pitch");
            CompareProperties(originalEntry.CameraConfiguration.Yaw, outputEntry.CameraConfiguration.Yaw, "CameraConfiguration.Yaw");
            CompareProperties(originalEntry.CameraConfiguration.Roll, outputEntry.CameraConfiguration.Roll, "CameraConfiguration.Roll");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration, outputEntry.CameraConfiguration.HwCameraConfiguration, "CameraConfiguration.HwCameraConfiguration");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration.CameraId, outputEntry.CameraConfiguration.HwCameraConfiguration.CameraId, "CameraConfiguration.HwCameraConfiguration.CameraId");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration.CameraModel, outputEntry.CameraConfiguration.HwCameraConfiguration.CameraModel, "CameraConfiguration.HwCameraConfiguration.CameraModel");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration.FocalLength, outputEntry.CameraConfiguration.HwCameraConfiguration.FocalLength, "CameraConfiguration.HwCameraConfiguration.FocalLength");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration.Fov, outputEntry.CameraConfiguration.HwCameraConfiguration.Fov, "CameraConfiguration.HwCameraConfiguration.Fov");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration.Fov.DiagonalDegree, outputEntry.CameraConfiguration.HwCameraConfiguration.Fov.DiagonalDegree, "CameraConfiguration.HwCameraConfiguration.Fov.DiagonalDegree");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration.Fov.HeightDegree, outputEntry.CameraConfiguration.HwCameraConfiguration.Fov.HeightDegree, "CameraConfiguration.HwCameraConfiguration.Fov.HeightDegree");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration.Fov.WidthDegree, outputEntry.CameraConfiguration.HwCameraConfiguration.Fov.WidthDegree, "CameraConfiguration.HwCameraConfiguration.Fov.WidthDegree");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration.Sensor, outputEntry.CameraConfiguration.HwCameraConfiguration.Sensor, "CameraConfiguration.HwCameraConfiguration.Sensor");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration.Sensor.PixelSizeUm, outputEntry.CameraConfiguration.HwCameraConfiguration.Sensor.PixelSizeUm, "CameraConfiguration.HwCameraConfiguration.Sensor.PixelSizeUm");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration.Sensor.WidthMm, outputEntry.CameraConfiguration.HwCameraConfiguration.Sensor.WidthMm, "CameraConfiguration.HwCameraConfiguration.Sensor.WidthMm");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration.Sensor.HeightMm, outputEntry.CameraConfiguration.HwCameraConfiguration.Sensor.HeightMm, "CameraConfiguration.HwCameraConfiguration.Sensor.HeightMm");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration.Sensor.PixelsHeight, outputEntry.CameraConfiguration.HwCameraConfiguration.Sensor.PixelsHeight, "CameraConfiguration.HwCameraConfiguration.Sensor.PixelsHeight");
            CompareProperties(originalEntry.CameraConfiguration.HwCameraConfiguration.Sensor.PixelsWidth, outputEntry.CameraConfiguration.HwCameraConfiguration.Sensor.PixelsWidth, "CameraConfiguration.HwCameraConfiguration.Sensor.PixelsWidth");

            // If either list is null, the corners are skipped here. A null list against a filled
            // one still differs in the whole-entry JSON comparison above.
            if (originalEntry.FootprintCorners != null && outputEntry.FootprintCorners != null)
            {
                // Loops up to the shorter list's count and indexes both lists at the same
                // positions.
                for (int m = 0; m < Math.Min(originalEntry.FootprintCorners.Count, outputEntry.FootprintCorners.Count); m++)
                {
                    CompareProperties(originalEntry.FootprintCorners[m], outputEntry.FootprintCorners[m], $"{nameof(ImageLogEntry.FootprintCorners)}[{m}]");
                }
            }
            
            // If only one side has a centre, the null branch records it. If both have one, the two
            // are compared through their JSON.
            CompareProperties(originalEntry.FootprintCenter, outputEntry.FootprintCenter, nameof(ImageLogEntry.FootprintCenter));

            // Logs this entry's differences as one block, adds their number to the total and
            // empties the buffer before the next entry.
            if (differences.Count > 0)
            {
                Logger.LogInformation("Differences...");
                Logger.LogInformation(String.Join(Environment.NewLine, differences));
                Logger.LogInformation("");
                _differenceCount += differences.Count;
                differences.Clear();
            }
        }

        // True only when no entry produced a difference line.
        return (_differenceCount == 0);
    }
    
    // Comparing properties with maximum depth
    private static void CompareProperties(object obj1, object obj2, string propertyPath, int depth = 0)
    {
        // Stops recursion silently beyond the limit, so any differences deeper down are not
        // reported.
        if (depth > MaxRecursionDepth) return;

        // A null first value is treated as plain `object`. It skips the primitive branch and
        // reaches the null check below.
        Type type1 = obj1?.GetType() ?? typeof(object);
        var comparer = EqualityComparer<object>.Default;

        // Strings and primitives are compared by value. For example, boxed 2.5 against 2.5 is
        // equal, while a string against null is recorded as a difference.
        if (type1.IsPrimitive || type1 == typeof(string))
        {
            if (!comparer.Equals(obj1, obj2))
            {
                differences.Add($"- {propertyPath}: {obj1} != {obj2}");
            }
            return;
        }

        if (depth == 0 && obj1 is ICollection collection)
        {
            if (collection != obj2)
            {
                differences.Add($"- {propertyPath}: {collection?.Count} != {(obj2 as ICollection)?.Count}");
            }
        }

        // Handle non-primitive types
        if (obj1 == null || obj2 == null)
        {
            // Two nulls count as equal. Only a null paired with a value is recorded, with the
            // missing side shown as "null".
            if (obj1 != obj2)
            {
                differences.Add($"- {propertyPath}: {obj1 ?? "null"} => {obj2 ?? "null"}");
            }
        }
        else if (obj1 is List<GeoCoordinate> list1 && obj2 is List<GeoCoordinate> list2)
        {
            // Coordinate lists of different lengths are logged as whole lists. Equal lengths are
            // compared item by item one level deeper, with the index added to the path.
            if (list1.Count != list2.Count)
            {
                differences.Add($"- {propertyPath}: {string.Join(", ", list1)} => {string.Join(", ", list2)}");
            }
            else
            {
                for (int n = 0; n < list1.Count && depth < MaxRecursionDepth; n++)
                {
                    GeoCoordinate item1 = list1[n];
                    GeoCoordinate item2 = list2[n];
                    CompareProperties(item1, item2, $"{propertyPath}[{n}]", depth + 1);
                }
            }
        }
        else if (type1 != obj2?.GetType())
        {
            // Both values are non-null here, since nulls were handled above. Different runtime
            // types are always reported, with both values shown as JSON.
            differences.Add($"- {propertyPath}: {JsonSerializer.Serialize(obj1)} => {JsonSerializer.Serialize(obj2)}");
            return;
        }
        else
        {
            string json1 = JsonSerializer.Serialize(obj1);
            string json2 = JsonSerializer.Serialize(obj2);
            // A difference needs both `Equals` and the JSON text to disagree. `ImageLogEntry` and
            // `GeoCoordinate` define no `Equals`, so it falls back to reference equality, and for
            // them the JSON text decides. For example, two separate coordinates with the same
            // latitude and longitude count as equal.
            if (!comparer.Equals(obj1, obj2) && json1 != json2)
            {
                differences.Add($"- {propertyPath}: {json1} => {json2}");
            }
        }
    }
}
