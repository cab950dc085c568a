/*
 * Writes a review summary of the current project to a timestamped, indented JSON file in the
 * project folder, then shows that file in Explorer. GenerateSummary opens the file and streams one
 * root object through a Utf8JsonWriter. It fills the object in a fixed order: review data,
 * requirement values, images, flight lines, geo comments, duplicates and overlaps. Before each
 * section StepUpdate checks the cancellation token and raises a progress event, so cancelling
 * stops the export at the next section boundary. Every exit raises the finished event: when the
 * file cannot be opened, when an exception occurs, and when the export completes.
 */
using ImageEngine;
using iXProcess.Project;
using iXProcess.UiInfo.UiWorkflow;
using iXProcess.Utils;
using VelvaTo.FlightManagement.PostFlight;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Windows.Forms;

namespace iXProcess.SummaryExport
{
    class JsonSummaryCreator : BaseSummaryCreator
    {
        /// <summary>
        /// Plain settable property bag that fulfils IReportDataHolder, with no logic of its own.
        /// </summary>
        private class ReportDataHolderImpl : IReportDataHolder
        {
            public string CompanyName {
                get; set; }
            public string Location {
                get; set; }
            public string Aircraft {
                get; set; }
            public string Customer {
                get; set; }
            public string Date { get; set; }
            public string Operator { get; set; }
            public bool Approved { get; set; }
            public string Notes { get; set; }
            public string ReviewdBy { get; set; }
        }

        /// <summary>
        /// Shared by every JsonSerializer.Serialize call in the export, so each embedded section is
        /// indented and written with relaxed escaping, which leaves non-ASCII and HTML-sensitive
        /// characters unescaped.
        /// </summary>
        JsonSerializerOptions _jsonOptions;
        /// <summary>
        /// Source of the user's chosen altitude and speed units, read once per export to convert
        /// requirement values.
        /// </summary>
        EventGroups.UiConfigurationEventGroup _uiConfigurationEventGroup;
        public JsonSummaryCreator(ProjectManager projectManager, EventGroups.ProjectEventGroup projectEventGroup, EventGroups.UiConfigurationEventGroup uiConfigurationEventGroup) : base(projectManager, projectEventGroup)
        {
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            // The figure matches the eight StepUpdate calls in GenerateSummary, seven before
            // sections and one after saving.
            ProgressSteps = 8; // 2 + one per object in Json file
            _jsonOptions = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        }
        /// <summary>
        /// Section names written here are the JSON property names a reader sees, so renaming them
        /// changes the file format. TestJson matches on some of them.
        /// </summary>
        public override void GenerateSummary(IReportDataHolder data, CancellationToken token, bool useFullSet)
        {
            // A call at 14:07:09 on 5 March gives "05-03_14-07-09", so the file becomes
            // JsonSummary_05-03_14-07-09.json.
            var timeAndDate = DateTime.Now.ToString("dd-MM_HH-mm-ss");
            var filePath = _projectManager.CreateProjectFolder() + "\\JsonSummary_" + timeAndDate + ".json";
            System.IO.FileStream fs;
            try
            {
                // If opening fails, the method logs a warning, raises the finished event and
                // returns before any progress step, so no progress is reported.
                fs = System.IO.File.Open(filePath, System.IO.FileMode.OpenOrCreate);
            }
            catch (Exception ex)
            {
                Logger.LogWarning("JsonSummaryCreator: Could not open file. " + ex.Message);
                RaiseFinishedEvent();
                return;
            }

            System.Text.Json.Utf8JsonWriter jsonWriter;
            JsonWriterOptions options = new()
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                Indented = true
            };
            // The writer gets the same relaxed escaping and indentation as _jsonOptions, so tokens
            // written directly match the formatting of the serialized sections.
            jsonWriter = new Utf8JsonWriter(fs, options);

            try
            {
                jsonWriter.WriteStartObject();
                List<string> duplicatedImages = new();

                // Update progress
                StepUpdate(token, "Adding Review Summary...");

                jsonWriter.WritePropertyName("ReviewSummary");
                // Serializing through the declared IReportDataHolder type takes the properties
                // from the interface, not from the runtime class of data.
                JsonSerializer.Serialize(jsonWriter, data, _jsonOptions);

                // Update progress
                StepUpdate(token, "Adding Project Requirements...");

                // The altitude unit setting is applied to both altitude requirements, and the
                // speed unit to the speed requirement.
                DistanceUnit distanceUnit = _uiConfigurationEventGroup.AltitudeUnitDataEvent.Data;
                SpeedUnit speedUnit = _uiConfigurationEventGroup.SpeedUnitDataEvent.Data;
                //Project Requirements
                void WriteDouble(string name, bool isRequired, double value)
                {
                    jsonWriter.WritePropertyName(name);
                    if (isRequired)
                    {
                        jsonWriter.WriteNumberValue(value);
                    }
                    else
                    {
                        jsonWriter.WriteNullValue();
                    }
                }

                WriteDouble("PitchRequirement", _projectEventGroup.IsRequiredMaxPitchDeviation.Data, _projectEventGroup.RequiredMaxPitchDeviation.Data);
                WriteDouble("RollRequirement", _projectEventGroup.IsRequiredMaxRollDeviation.Data, _projectEventGroup.RequiredMaxRollDeviation.Data);
                WriteDouble("YawRequirement", _projectEventGroup.IsRequiredMaxYawDeviation.Data, _projectEventGroup.RequiredMaxYawDeviation.Data);
                // The stored altitude is converted to the UI unit, then rounded to a whole number,
                // so a converted 120.6 is written as 121.
                WriteDouble("MaxAltitudeRequirement", _projectEventGroup.IsRequiredMaxAltitude.Data, Math.Round(StandardToUiUnitConverter.GetDistance(_projectEventGroup.RequiredMaxAltitude.Data, distanceUnit)));
                WriteDouble("MinAltitudeRequirement", _projectEventGroup.IsRequiredMinAltitude.Data, Math.Round(StandardToUiUnitConverter.GetDistance(_projectEventGroup.RequiredMinAltitude.Data, distanceUnit)));
                // The unit label is written only when at least one altitude requirement is
                // enabled, so it is absent when both are null.
                if (_projectEventGroup.IsRequiredMaxAltitude.Data || _projectEventGroup.IsRequiredMinAltitude.Data)
                {
                    jsonWriter.WritePropertyName("AltitudeUnit");
                    jsonWriter.WriteStringValue(StandardToUiUnitConverter.GetDistanceUnitText(distanceUnit));
                }
                WriteDouble("MinSunAngleRequirement", _projectEventGroup.IsRequiredMinSunAngle.Data, _projectEventGroup.RequiredMinSunAngle.Data);
                // Here rounding happens before the unit conversion, so the written speed can still
                // carry fractional digits.
                WriteDouble("MaxSpeedRequirement", _projectEventGroup.IsRequiredMaxSpeed.Data, StandardToUiUnitConverter.GetSpeedInUnit(Math.Round(_projectEventGroup.RequiredMaxSpeed.Data), speedUnit));
                if (_projectEventGroup.IsRequiredMaxSpeed.Data)
                {
                    jsonWriter.WritePropertyName("SpeedUnit");
                    jsonWriter.WriteStringValue(StandardToUiUnitConverter.GetSpeedUnitText(speedUnit));
                }
                WriteDouble("NadirOverlapRequirement", _projectEventGroup.IsRequiredNadirOverlap.Data, _projectEventGroup.RequiredNadirOverlap.Data);
                WriteDouble("NadirSidelapRequirement", _projectEventGroup.IsRequiredNadirSidelap.Data, _projectEventGroup.RequiredNadirSidelap.Data);
                WriteDouble("ObliqueOverlapRequirement", _projectEventGroup.IsRequiredObliqueOverlap.Data, _projectEventGroup.RequiredObliqueOverlap.Data);
                WriteDouble("ObliqueSidelapRequirement", _projectEventGroup.IsRequiredObliqueSidelap.Data, _projectEventGroup.RequiredObliqueSidelap.Data);

                // Update progress
                StepUpdate(token, "Adding Selected Images...");

                jsonWriter.WritePropertyName("SelectedImages");
                // The full set writes each image's Data with its logged time. The working set
                // instead writes a flattened record per image built from the logged position, raw
                // file name and overlap scores.
                if (useFullSet)
                {
                    JsonSerializer.Serialize(jsonWriter, _projectManager.FullSet.Images.Values.Select(i => new { i.Data, Time = i.LoggedImage.Time }), _jsonOptions);
                }
                else
                {
                    JsonSerializer.Serialize(jsonWriter, _projectManager.WorkingSet.Images.Values.Select(i =>
                    {
                        var s = i.Data;
                        var lat = i.LoggedImage.Position.Latitude;
                        var lon = i.LoggedImage.Position.Longitude;
                        // Image altitude is always converted to feet and rounded to a whole
                        // number, whatever the UI distance unit.
                        var alt = Math.Round(StandardToUiUnitConverter.GetDistance(i.LoggedImage.Position.Altitude, DistanceUnit.Foot));
                        var yaw = i.LoggedImage.Position.Yaw;
                        var pitch = i.LoggedImage.Position.Pitch;
                        var roll = i.LoggedImage.Position.Roll;
                        string rawName = System.IO.Path.GetFileName(i.RawFilePath);
                        // GPS seconds are rounded and zero-padded to two digits, so 7.6 becomes
                        // "08". Math.Round rounds halves to even, so 2.5 gives "02".
                        string time = $"{i.LoggedImage.Time.ShortDateAndTime()}:{((int)Math.Round(i.LoggedImage.Time.GPSSeconds)).ToString("D2")}";
                        // Null unless both forward and backward overlaps exist. The sidelap text
                        // on the next line follows the same rule for left and right.
                        string fwdBckwdScore = (i.ForwardOverlap != null && i.BackwardOverlap != null) ? $"Forward {i.ForwardOverlap.OverlapScore}, backward {i.BackwardOverlap.OverlapScore}" : null;
                        string leftRightScore = (i.LeftSidelap != null && i.RightSidelap != null) ? $"Left {i.LeftSidelap.OverlapScore}, right {i.RightSidelap.OverlapScore}" : null;
                        return new { s, lat, lon, alt, yaw, pitch, roll, rawName, time, fwdBckwdScore, leftRightScore };
                    }), _jsonOptions);
                }

                // Update progress
                StepUpdate(token, "Adding Selected Lines...");

                jsonWriter.WritePropertyName("SelectedLines");


                // Produces an array of arrays, one inner array per mission execution. An execution
                // whose lines have no working-set images still appears as an empty array.
                JsonSerializer.Serialize(jsonWriter, _projectManager.MissionExecutions.Select(lines =>
                {
                    // A logged line is kept only if some working-set image has both the same line
                    // number and the same pass. Each line test scans all working-set images.
                    return lines.LoggedLines.Where(line => _projectManager.WorkingSet.Images.Values.Any(i => i.LineNumber == line.LineNumber && i.LinePass == line.LinePass))
                    .Select(line =>
                    {
                        var lineNum = line.LineNumber;
                        var pass = line.LinePass;
                        // Lines without Info get a fixed text instead of times, so the start and
                        // end fields are never null.
                        string lineStart = line.Info == null ? "Data is not available" : $"{line.Info.Start.ShortDateAndTime()}:{((int)Math.Round(line.Info.Start.GPSSeconds)).ToString("D2")}";
                        string lineEnd = line.Info == null ? "Data is not available" : $"{line.Info.End.ShortDateAndTime()}:{((int)Math.Round(line.Info.End.GPSSeconds)).ToString("D2")}";
                        return new { lineNum, pass, lineStart, lineEnd };
                    });
                }), _jsonOptions);

                // Update progress
                StepUpdate(token, "Adding GeoComments...");

                jsonWriter.WritePropertyName("GeoComments");
                JsonSerializer.Serialize(jsonWriter, _projectManager.GeoComments.Values, _jsonOptions);

                // Update progress
                StepUpdate(token, "Adding duplicates info..");

                jsonWriter.WritePropertyName("DuplicatedImages");
                JsonSerializer.Serialize(jsonWriter, duplicatedImages, _jsonOptions);

                // Update progress
                StepUpdate(token, "Adding overlaps..");

                // Duplicates are removed as judged by OverlapComparer. The resulting sequence is
                // enumerated twice: once by Count and again by Serialize.
                var overlaps = _projectManager.Overlaps.Distinct(new OverlapComparer());
                jsonWriter.WritePropertyName("Overlaps");
                // With no overlaps the property is written as null rather than as an empty array.
                if (overlaps.Count() > 0)
                {
                    JsonSerializer.Serialize(jsonWriter, overlaps, _jsonOptions);
                }
                else
                {
                    jsonWriter.WriteNullValue();
                }
                jsonWriter.WriteEndObject();

                // Flushing and closing here puts all bytes on disk before Explorer is asked to
                // show the file. The finally block disposes the same objects again.
                jsonWriter.Flush();
                jsonWriter.Dispose();
                fs.Close();
                fs.Dispose();

                // Update progress
                StepUpdate(token, "Saved json file, opening folder..");

                System.Threading.Thread.Sleep(500);
                string argument = "/select, \"" + filePath + "\"";
                // The /select argument opens Explorer with the new file highlighted. The path is
                // quoted so spaces in the project folder do not split it.
                System.Diagnostics.Process.Start("explorer.exe", argument);

                Logger.LogDebug("JsonSummaryCreator: finished json creation");
            }
            catch (Exception e)
            {
                Logger.LogDebug("JsonSummaryCreator: " + e.Message);
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the caller always receives
                // the finished event once the file was opened.
                jsonWriter.Dispose();
                fs.Dispose();
                RaiseFinishedEvent();
                Logger.LogDebug("JsonSummaryCreator: json creation task ended");
            }
        }
        /// <summary>
        /// The cancellation check comes before the progress event, so a cancelled export reports no
        /// further step text.
        /// </summary>
        void StepUpdate(CancellationToken token, string text)
        {
            token.ThrowIfCancellationRequested();
            RaiseProgressUpdateEvent(text);
            Logger.LogDebug("JsonSummaryCreator: " + text);
        }
        /// <summary>
        /// Reads a written summary back token by token. It skips the ReviewSummary,
        /// DuplicatedImages and Overlaps values. It deserializes SelectedImages and GeoComments
        /// into lists and discards the results.
        /// </summary>
        private void TestJson(string fileName)
        {
            var jsonString = System.IO.File.ReadAllText(fileName);
            var utfReader = new Utf8JsonReader(System.Text.Encoding.UTF8.GetBytes(jsonString));
            // The loop ends at the first EndObject token it reaches, whatever its nesting depth.
            while (utfReader.Read())
            {
                if (utfReader.TokenType == JsonTokenType.PropertyName)
                {
                    var value = utfReader.GetString();
                    switch (value)
                    {
                        case "ReviewSummary":
                        case "DuplicatedImages":
                        case "Overlaps":
                            //Read the next Token in The reader.
                            utfReader.Skip();
                            continue;
                        case "SelectedImages":
                            // Moves from the property name onto the array start, because
                            // Deserialize reads the value at the reader's current token.
                            utfReader.Read();
                            JsonSerializer.Deserialize<List<StoredImageData>>(ref utfReader);
                            break;
                        case "GeoComments":
                            utfReader.Read();
                            JsonSerializer.Deserialize<List<GeoComment>>(ref utfReader);
                            break;
                    }
                }
                else if (utfReader.TokenType == JsonTokenType.EndObject)
                {
                    break;
                }

            }
        }
    }
}
