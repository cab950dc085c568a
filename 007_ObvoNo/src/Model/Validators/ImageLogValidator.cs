/*
 * Decides quickly whether a file looks like a JSON image log and extracts the key fields of its
 * first entry. IsImageLogJson reads at most the first 16 KB into a pooled buffer and skips a
 * byte-order mark. It then either checks the header properties Type, Format and Images in that
 * order or, for line-based exports, jumps to the first '{'. Only the first entry is parsed:
 * FindCasingMismatches and Traverse report names whose casing differs from the expected ones, and
 * the entry is deserialized into ImageLogEntry with each key field recorded as an InputData.
 * Exceptions are logged, and every failure path returns without setting IsValid to true.
 */
using System.Buffers;
using System.Buffers.Text;
using System.IO;
using System.Text.Json;

using ObvoNo.Model.ImageLog;
using DalveRix.Logging;

namespace ObvoNo.Model.Validators
{
    internal static class ImageLogValidator
    {
        public static ValidationResult IsImageLogJson(string fileName)
        {
            var result = new ValidationResult();
            // A missing or empty path returns the result untouched, before anything is rented from
            // the pool.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return result;
            }

            // Reuse a pooled buffer; 16 KB is enough for most log headers.
            var buffer = ArrayPool<byte>.Shared.Rent(16 * 1024);
            // The span and the JSON reader point into the rented buffer, so all parsing happens
            // inside this try, before finally returns the buffer.
            try
            {
                int read;
                using (var fs = new FileStream(
                    fileName,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    bufferSize: 16 * 1024,
                    options: FileOptions.SequentialScan))
                {
                    // Only the bytes this single Read returns are examined; the count is capped at
                    // 16 KB explicitly because Rent may hand back a larger array.
                    read = fs.Read(buffer, 0, 16 * 1024);
                }

                // An empty file gives nothing to check.
                if (read <= 0) return result;

                var span = new ReadOnlySpan<byte>(buffer, 0, read);

                // Skip BOM if present
                int start = SkipBom(span);
                if (start < 0) return result;

                // The program's own exports hold one "HH:mm:ss.fff {entry}" line per image: their
                // first entry is checked like the first item of the Images array.
                bool isLineLog = span.Length > start && span[start] != (byte)'{';
                // Example: a line starting '12:00:01.250 {' begins with a digit, so parsing starts
                // at the first '{' and the header checks are skipped.
                if (isLineLog)
                {
                    int brace = span.Slice(start).IndexOf((byte)'{');
                    // No brace within the first 16 KB means there is no entry to check.
                    if (brace < 0) return result;
                    start += brace;
                }

                // Parse minimal prefix: object + properties in order + first image item
                var reader = new Utf8JsonReader(
                    span.Slice(start),
                    new JsonReaderOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });

                // The header must open with exactly these three properties in this order;
                // ReadProperty compares names case-sensitively, so a file starting with "format"
                // or putting Images first is rejected.
                if (!isLineLog)
                {
                    if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
                        return result;

                    if (!ReadProperty(ref reader, nameof(ImageLogFile.Type), out var vType)) return result;
                    if (vType != JsonTokenType.String || !reader.GetString().Equals("ImageLog", StringComparison.Ordinal)) return result;

                    if (!ReadProperty(ref reader, nameof(ImageLogFile.Format), out var vFormat)) return result;
                    // TryGetInt32 fails for non-integral numbers such as 1.5, so only the integer
                    // 1 is accepted.
                    if (vFormat != JsonTokenType.Number || !TryGetInt32(ref reader, out var format) || format != 1) return result;

                    if (!ReadProperty(ref reader, nameof(ImageLogFile.Images), out var vImages)) return result;
                    if (vImages != JsonTokenType.StartArray) return result;
                }

                // First array item
                if (!reader.Read()) return result; // move to first element
                // For an object log the reader sat on the Images StartArray, so the Read above
                // lands on the first element; for a line log it lands on the first entry's '{' and
                // can never be EndArray.
                if (reader.TokenType == JsonTokenType.EndArray) return result; // empty images

                // Parse the first ImageLogEntry fully
                using var doc = JsonDocument.ParseValue(ref reader);
                // ParseValue consumes one complete value; the reader treats the span as the final
                // block, so an entry cut off by the 16 KB limit throws and ends in the outer
                // catch.
                var json = doc.RootElement.GetRawText();
                if (!string.IsNullOrEmpty(json))
                {
                    // Errors while checking or deserializing the entry are reported in Info, while
                    // errors in reading the header are only logged.
                    try
                    {
                        // Choose the exact casing you expect, e.g. the actual "Name" in StateReading and "Id" in CameraConfiguration
                        var expected = new HashSet<string>(StringComparer.Ordinal)
                        {
                            "LineNumber", "NumInLine", "LineNum", "Position", "ImageID", "State", "Time", "GpsWeeks", "GPSWeekSeconds", "GPSHours", "GPSMinutes", "GPSSeconds", "Day", "Month", "Year", "EventId", "RawFilePath", "PreviewPath", "LowResPreviewPath", "CameraModel", "CameraSerialNo", "ImageCollectionIndex", "MissionFolder", "GroundSpeed", "GroundTrack", "VerticalSpeed", "CameraConfiguration", "ColorType",
                            "HwCameraConfiguration", "CameraId", "FocalLength", "Fov", "DiagonalDegree", "HeightDegree", "WidthDegree", "Orientation", "Sensor", "HeightMm", "PixelSizeUm", "PixelsHeight", "PixelsWidth", "WidthMm", "ShutterSpeedBias", "Id", "Name",
                            "Latitude", "Longitude", "Altitude", "Pitch", "Roll", "Yaw", "FootprintCenter", "FootprintCorners",
                            "ShutterSpeed", "ISO", "Aperture",
                        };

                        // Find all differences (CI-equal but different case)
                        var mismatches = FindCasingMismatches(json, expected, traverseArrays: true);

                        // Print report
                        var sb = new System.Text.StringBuilder();
                        foreach (var m in mismatches)
                        {
                            var info = $"Casing mismatch: Found '{m.ActualName}' at {m.JsonPath}";
                            // Each mismatch becomes an error item named by the expected spelling,
                            // so it can be matched against Data item names below.
                            result.Errors.Add(new InputData(InputData.InputType.Generic, m.ExpectedName, info, false));
                            Logger.LogWarning(info);
                        }

                        result.Info = sb.ToString();
                        // With default options the serializer matches names case-sensitively, so a
                        // miscased property stays unbound and its field keeps its default, which
                        // the checks below treat as missing.
                        var image = JsonSerializer.Deserialize<ImageLogEntry>(json)!;
                        Logger.LogDebug("ImageLogEntry parsed " + image.CameraSerialNo);

                        if (!string.IsNullOrEmpty(image.CameraSerialNo))
                        {
                            result.SerialNoList.Add(image.CameraSerialNo);
                        }

                        // Unlike the CSV path, every item is added whether valid or not; invalid
                        // ones are pruned below only when a casing mismatch explains them.
                        result.Data.Add(CheckString(InputData.InputType.CameraSerial, null, image.CameraSerialNo));
                        result.Data.Add(CheckString(InputData.InputType.CameraConfiguration, null, image.CameraConfiguration?.Name));
                        result.Data.Add(CheckString(InputData.InputType.RawFilePath, null, image.RawFilePath));
                        result.Data.Add(CheckDouble(InputData.InputType.Longitude, null, image.Position.Longitude));
                        result.Data.Add(CheckDouble(InputData.InputType.Latitude, null, image.Position.Latitude));
                        result.Data.Add(CheckDouble(InputData.InputType.Altitude, null, image.Position.Altitude));
                        result.Data.Add(CheckDouble(InputData.InputType.Pitch, null, image.Position.Pitch));
                        result.Data.Add(CheckDouble(InputData.InputType.Yaw, null, image.Position.Yaw));
                        result.Data.Add(CheckDouble(InputData.InputType.Roll, null, image.Position.Roll));
                        result.Data.Add(CheckDouble(InputData.InputType.GpsWeekSeconds, "GPSWeekSeconds", image.Time.GPSWeekSeconds));
                        result.Data.Add(CheckDouble(InputData.InputType.GpsWeeks, null, image.Time.GpsWeeks));

                        // Get a list of all the failed data items
                        // It should get all items that are invalid and are also part of a mismatch
                        var failedData = new List<InputData>();
                        foreach (InputData data in result.Data)
                        {
                            if (!data.IsValid)
                            {
                                // Example: an entry with "latitude" yields a mismatch whose
                                // ExpectedName is "Latitude". Latitude then stays 0, so its item
                                // is invalid and named "Latitude"; it is removed here and only the
                                // error remains. An invalid item with no matching mismatch stays
                                // in Data.
                                var mismatch = mismatches.Find(t => t.ExpectedName == data.Name);
                                if (mismatch != null) failedData.Add(data);
                            }
                        }

                        // Remove the failed data items from the result data list
                        foreach (var data in failedData)
                        {
                            // Removal runs after the scan because a List cannot be changed while
                            // foreach enumerates it.
                            result.Data.Remove(data);
                        }

                        // The file is accepted even with casing mismatches; they are carried in
                        // Errors.
                        result.IsValid = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning($"Exception: {ex.Message}");
                        result.Info = $"Unable to parse the ImageLog entries: {ex.Message}";
                        return result;
                    }
                    return result;

                }
                return result;
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception: {ex.Message}");
                return result;
            }
            finally
            {
                // Runs on every path after the rent, including the early returns inside the try.
                ArrayPool<byte>.Shared.Return(buffer);
            }
        }

        /// <summary>
        /// A null or empty value leaves the item invalid with empty Info, and a null or empty name
        /// is replaced by the enum name.
        /// </summary>
        private static InputData CheckString(InputData.InputType type, string name, string value)
        {
            InputData data = new(type, name, "", false);
            if (string.IsNullOrEmpty(name))
            {
                data.Name = type.ToString();
            }
            if (!string.IsNullOrEmpty(value))
            {
                data.Info = value;
                data.IsValid = true;
            }
            return data;
        }

        /// <summary>
        /// Zero is treated as missing, so a real value of 0 yields an invalid item.
        /// </summary>
        private static InputData CheckDouble(InputData.InputType type, string name, double value)
        {
            InputData data = new(type, name, "", false);
            if (string.IsNullOrEmpty(name))
            {
                data.Name = type.ToString();
            }
            if (value != 0)
            {
                data.Info = $"{value}";
                data.IsValid = true;
            }
            return data;
        }

        /// <summary>
        /// Returns how many leading bytes form a byte-order mark, or 0 when none matches, so the
        /// JSON reader can start past them.
        /// </summary>
        private static int SkipBom(ReadOnlySpan<byte> s)
        {
            // EF BB BF
            if (s.Length >= 3 && s[0] == 0xEF && s[1] == 0xBB && s[2] == 0xBF) return 3;
            // FF FE
            if (s.Length >= 2 && s[0] == 0xFF && s[1] == 0xFE) return 2;
            // FE FF
            if (s.Length >= 2 && s[0] == 0xFE && s[1] == 0xFF) return 2;
            // FF FE 00 00
            if (s.Length >= 4 && s[0] == 0xFF && s[1] == 0xFE && s[2] == 0x00 && s[3] == 0x00) return 4;
            // 00 00 FE FF
            if (s.Length >= 4 && s[0] == 0x00 && s[1] == 0x00 && s[2] == 0xFE && s[3] == 0xFF) return 4;
            // no BOM
            return 0; // assume UTF-8 if no BOM
        }

        /// <summary>
        /// Advances and requires a property named exactly expectedName (ordinal, case-sensitive),
        /// then steps onto its value and reports that value's token type. On success the reader is
        /// left on the value, so the caller can read it or, for an array, step into it.
        /// </summary>
        private static bool ReadProperty(ref Utf8JsonReader reader, string expectedName, out JsonTokenType valueTokenType)
        {
            valueTokenType = JsonTokenType.None;
            if (!reader.Read() || reader.TokenType != JsonTokenType.PropertyName) return false;
            if (!reader.ValueTextEquals(expectedName)) return false;
            if (!reader.Read()) return false;
            valueTokenType = reader.TokenType;
            return true;
        }

        /// <summary>
        /// Fails for numbers that are not integers within Int32 range.
        /// </summary>
        private static bool TryGetInt32(ref Utf8JsonReader reader, out int value)
        {
            return reader.TryGetInt32(out value);
        }

        // --- Model: describes one detected case-mismatch ---
        public sealed record CasingMismatch(string JsonPath, string ExpectedName, string ActualName);
        // --- Public API ---

        /// <summary>
        /// Scans the JSON and returns every property that is CI-equal to an expected name
        /// but whose actual name has different casing (e.g., "TIME" instead of "Time").
        /// Uses a single global <paramref name="expectedNames"/> set applied at all objects.
        /// </summary>
        public static List<CasingMismatch> FindCasingMismatches(
            string json,
            ISet<string> expectedNames,
            bool traverseArrays = true)
        {
            using var doc = JsonDocument.Parse(json);
            var results = new List<CasingMismatch>();

            // Fallback to empty set when no expected names are given
            var expected = expectedNames ?? new HashSet<string>(StringComparer.Ordinal);
            // The root path is "$" and each nested property adds ".Name" or "[index]", e.g.
            // "$.Position.latitude"; a null set falls back to an empty one, which matches nothing
            // and gives an empty result.
            Traverse(doc.RootElement, "$", expected, perPathExpected: null, results, traverseArrays);
            return results;
        }

        /// <summary>
        /// Per-path expected names. Keys are full dot-paths (e.g. "$", "$.time", "$.images[0]"),
        /// values are the per-path expected name sets, merged onto the names inherited from the parent object.
        /// </summary>
        public static List<CasingMismatch> FindCasingMismatches(
            string json,
            IReadOnlyDictionary<string, ISet<string>> perPathExpected,
            bool traverseArrays = true)
        {
            using var doc = JsonDocument.Parse(json);
            var results = new List<CasingMismatch>();
            // The "$" entry seeds the root set; without it the root starts empty and only per-path
            // entries can add names.
            var root = perPathExpected != null && perPathExpected.TryGetValue("$", out var s) ? s : new HashSet<string>(StringComparer.Ordinal);
            Traverse(doc.RootElement, "$", root, perPathExpected, results, traverseArrays);
            return results;
        }

        // --- Core traversal ---

        private static void Traverse(
            JsonElement element,
            string path,
            ISet<string> inheritedExpected,
            IReadOnlyDictionary<string, ISet<string>>? perPathExpected,
            List<CasingMismatch> results,
            bool traverseArrays)
        {
            // Only objects and arrays are examined; strings, numbers and other primitives end the
            // recursion.
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    // If we have a per-path override for this object, merge onto inherited set
                    var expectedHere = inheritedExpected;
                    // Per-path sets add to the inherited names and never replace them, and the
                    // merged set passes on to this object's children. Keys are compared with paths
                    // built from the actual property names, so their casing must match the JSON.
                    if (perPathExpected != null && perPathExpected.TryGetValue(path, out var local))
                    {
                        var union = new HashSet<string>(inheritedExpected, StringComparer.Ordinal);
                        foreach (var n in local) union.Add(n);
                        expectedHere = union;
                    }

                    foreach (var prop in element.EnumerateObject())
                    {
                        // 1) If this property is CI-equal to an expected name but not exactly equal, report it
                        if (IsExpectedName(prop.Name, expectedHere, out var expectedCanonical) &&
                            !prop.Name.Equals(expectedCanonical, StringComparison.Ordinal))
                        {
                            // The path uses the name as found, so the report shows where the
                            // miscased spelling sits.
                            results.Add(new CasingMismatch(
                                JsonPath: $"{path}.{prop.Name}",
                                ExpectedName: expectedCanonical!,
                                ActualName: prop.Name));
                        }

                        // 2) Recurse into its value with the same expected set + any per-path override for the child key path
                        Traverse(prop.Value, $"{path}.{prop.Name}", expectedHere, perPathExpected, results, traverseArrays);
                    }
                    break;

                case JsonValueKind.Array:
                    // With traverseArrays false, nothing inside arrays is checked.
                    if (!traverseArrays) break;
                    int i = 0;
                    foreach (var item in element.EnumerateArray())
                    {
                        // Items get the array's inherited set; a per-path entry such as "$.x[0]"
                        // still applies when that item is an object.
                        Traverse(item, $"{path}[{i}]", inheritedExpected, perPathExpected, results, traverseArrays);
                        i++;
                    }
                    break;
            }
        }

        /// <summary>
        /// Scans the set linearly for each property and returns the first member equal to actual
        /// ignoring case, in the set's enumeration order; the caller checks exact equality
        /// separately.
        /// </summary>
        private static bool IsExpectedName(string actual, ISet<string> expectedSet, out string? expectedCanonical)
        {
            // CI compare: first match wins
            foreach (var cand in expectedSet)
            {
                if (actual.Equals(cand, StringComparison.OrdinalIgnoreCase))
                {
                    expectedCanonical = cand;
                    return true;
                }
            }
            expectedCanonical = null;
            return false;
        }
    }
}
