/*
 * Converts ProjectData to and from a single JSON object, field by field. Read walks the tokens of
 * one object and matches each property name to a field of a fresh ProjectData, so keys may come in
 * any order. Defaults are set on that object first, so keys missing from the file keep them. Write
 * emits every property in one fixed order. Most nested values go through the serializer options
 * the caller passes in, while a few use a private options set that holds extra converters.
 */
using SolviZa;
using iXProcess.ColorBalancing;
using iXProcess.EventGroups;
using iXProcess.OrganizeImages;
using iXProcess.Project;
using VelvaTo.CameraSystem;
using DalveRix.Logging;
using P1WindowsFoundation.ProjectLog;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace iXProcess.JsonConverters
{
    /// <summary>
    /// Reading accepts older layouts for SelectedCamera and ExcludedAreaColorBalancing, but writing
    /// only produces the current layout. Loading an old file and saving it again therefore rewrites
    /// it in the new form.
    /// </summary>
    class ProjectDataJsonConverter : JsonConverter<ProjectData>
    {
        /// <summary>
        /// Options built once per converter instance, separate from the options the caller passes
        /// in. They carry the camera orientation, polygon, overlap and excluded-area converters.
        /// They are used only for RegionsOfInterest, ExcludedAreaColorBalancing and the
        /// SelectedCamera number.
        /// </summary>
        private readonly JsonSerializerOptions _options;

        public ProjectDataJsonConverter()
        {
            // WriteIndented only matters when the serializer creates its own writer. Write hands
            // the caller's Utf8JsonWriter to Serialize, so indentation there follows how that
            // writer was created.
            _options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Converters =
                {
                    new VelvaTo.JsonConverters.CameraOrientationTypeJsonConverter(),
                    new GeoPolygonJsonConverter(),
                    new OverlapJsonConverter(),
                    new ExcludedAreaColorBalancingJsonConverter()
                }
            };
        }

        /// <summary>
        /// The reader must be on the opening brace of the project object. The method returns with
        /// the reader on the matching closing brace, which is where the serializer expects a
        /// converter to leave it.
        /// </summary>
        public override ProjectData Read(ref Utf8JsonReader reader,
             Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                // Any other starting token, such as null, an array or a bare value, is rejected
                // before a ProjectData is created.
                throw new JsonException("bad ProjectData json format");
            }
            // Remembers the depth of the opening brace so the loop can tell the project's own
            // closing brace from nested ones. For example, a top-level project object sits at
            // depth 0, while the closing brace of ImageProjectProperties, consumed by Deserialize
            // below, sits at depth 1.
            int currentDepth = reader.CurrentDepth;
            // The object is created and given its defaults before any token is decoded. Values
            // read from the file then overwrite those defaults; in the other order, loaded values
            // would be replaced by defaults.
            var projectData = new ProjectData();
            InitValuesThatMightNotExists(ref projectData);

            // Decode
            while (reader.Read())
            {
                // Only property-name tokens drive decoding. Any other token reached here is left
                // alone and passed over by the next Read, for example the value of a name that has
                // no case.
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    string propertyName = reader.GetString();
                    // Moves from the name to its value token, because every case below starts on
                    // the value. For objects and arrays, Deserialize leaves the reader on the
                    // value's last token, so the outer loop continues after it.
                    reader.Read();

                    // Names are matched exactly and case-sensitively. Because there is no default
                    // branch, an unknown name is ignored and the loop steps through its value
                    // token by token.
                    switch (propertyName)
                    {
                        case ("ProjectFormat"):
                            projectData.ProjectFormat = reader.GetString();
                            break;

                        case ("iXProcessVersion"):
                            projectData.iXProcessVersion = reader.GetString();
                            break;

                        case ("iXProcessBuild"):
                            projectData.iXProcessBuild = reader.GetString();
                            break;

                        case ("iXProcessEnforceVersionCheck"):
                            // The enforcement setting is resolved through the caller's options, so
                            // its JSON shape depends on the converters registered there.
                            projectData.iXProcessEnforceVersionCheck = JsonSerializer.Deserialize<ProjectData.VersionEnforcement>(ref reader, options);
                            break;

                        case ("ProjectType"):
                            // ProjectType is also read with the caller's options, so a string form
                            // such as "ImageProject" needs a matching converter there.
                            projectData.ProjectType = JsonSerializer.Deserialize<ProjectType>(ref reader, options);
                            break;

                        case ("FlightPlanFolder"):
                            projectData.FlightPlanFolder = reader.GetString();
                            break;

                        case ("FlightPlanName"):
                            projectData.FlightPlanName = reader.GetString();
                            break;

                        case ("SelectedCamera"): // Special case: Try to convert older project files
                            // A string in this slot marks an older layout, and it is mapped to
                            // camera 1 whatever the string says. For example, "SelectedCamera":
                            // "Front" gives 1, while "SelectedCamera": 2 gives 2.
                            if (reader.TokenType == JsonTokenType.String)
                            {
                                projectData.SelectedCamera = 1;
                                break;
                            }
                            else
                                projectData.SelectedCamera = reader.GetInt32();

                            break;

                        case ("RequiredCameraSystem"):
                            projectData.RequiredCameraSystem = JsonSerializer.Deserialize<CameraSystems>(ref reader, options);
                            break;

                        case ("MissionFolders"):
                            // String lists use the caller's options. A JSON null here sets the
                            // field to null rather than to an empty list.
                            projectData.MissionFolders = JsonSerializer.Deserialize<List<string>>(ref reader, options);
                            break;

                        case ("MapSourceFiles"):
                            projectData.MapSourceFiles = JsonSerializer.Deserialize<List<string>>(ref reader, options);
                            break;

                        case ("ImageSearchPath"):
                            projectData.ImageSearchPath = JsonSerializer.Deserialize<List<string>>(ref reader, options);
                            break;

                        case ("RegionsOfInterest"):
                            // Polygons are read with the private options because the polygon
                            // converter is registered only there.
                            projectData.RegionsOfInterest = JsonSerializer.Deserialize<List<GeoPolygon>>(ref reader, this._options);
                            break;

                        case ("ExcludedAreaColorBalancing"):
                            // Try getting a dictionary first
                            try
                            {
                                // The current layout is an object keyed by integer ids, for
                                // example {"1": {...}, "2": {...}}. If the value has that shape,
                                // this one call fills the field, and break skips the upgrade path.
                                projectData.ExcludedAreaColorBalancing = JsonSerializer.Deserialize<Dictionary<int, ExcludedAreaColorBalancing>>(ref reader, this._options);
                                break;
                            } // Fallback on list
                            catch (Exception ex)
                            {
                                // Logged only at debug level, because an old file with a list here
                                // is expected to take this path.
                                Logger.LogDebug("ProjectJsonSerializer: upgrading old excluded area list. " + ex.Message);
                            }

                            // Try converting old list to new form (upgrading projects)
                            try
                            {
                                // This second attempt reads the same value again and relies on the
                                // reader still being at the start of that value after the first
                                // attempt failed. The old layout is a plain JSON array of excluded
                                // areas.
                                var excludedAreaColorBalancings = JsonSerializer.Deserialize<List<ExcludedAreaColorBalancing>>(ref reader, this._options);
                                projectData.ExcludedAreaColorBalancing = new Dictionary<int, ExcludedAreaColorBalancing>();
                                // Ids are handed out from 1 in list order, and any id stored in
                                // the old items is not carried over. For example, a three-item
                                // list becomes keys 1, 2 and 3, so Add cannot meet a duplicate
                                // key.
                                int id = 1;
                                foreach (var item in excludedAreaColorBalancings)
                                {
                                    // Each old entry is rebuilt with its new id and its polygon,
                                    // and its Name, Description and Threshold are copied across.
                                    // No other member of the old entry is carried over.
                                    ExcludedAreaColorBalancing newColorBalancing = new ExcludedAreaColorBalancing(id, item.Polygon) 
                                        { Name = item.Name, Description = item.Description, Threshold = item.Threshold };
                                    projectData.ExcludedAreaColorBalancing.Add(newColorBalancing.Id, newColorBalancing);
                                    id++;
                                }
                            }
                            catch (Exception ex)
                            {
                                // When both shapes fail, the error is only logged and the load
                                // goes on. If the list itself could not be read, the field keeps
                                // whatever the new ProjectData held.
                                Logger.LogWarning("ProjectJsonSerializer: failed upgrading old excluded area list. " + ex.Message);
                            }
                            break;

                        case ("Reviewer"):
                            projectData.Reviewer = reader.GetString();
                            break;

                        case ("Approved"):
                            // GetBoolean accepts only the true and false tokens. Anything else,
                            // such as a quoted "true", throws, and that exception leaves Read,
                            // since only the excluded-area case catches exceptions.
                            projectData.Approved = reader.GetBoolean();
                            break;

                        case ("Notes"):
                            projectData.Notes = reader.GetString();
                            break;

                        case ("LogoPath"):
                            projectData.LogoPath = reader.GetString();
                            break;

                        case ("CompanyName"):
                            projectData.CompanyName = reader.GetString();
                            break;

                        case ("Location"):
                            projectData.Location = reader.GetString();
                            break;

                        case ("Aircraft"):
                            projectData.Aircraft = reader.GetString();
                            break;

                        case ("Customer"):
                            projectData.Customer = reader.GetString();
                            break;

                        case ("Date"):
                            projectData.Date = reader.GetString();
                            break;

                        case ("Operator"):
                            projectData.Operator = reader.GetString();
                            break;

                        case ("IsRequiredMinAltitude"):
                            // Each requirement is stored as an IsRequired flag plus a value, and
                            // the two keys are read independently. The value is loaded even when
                            // its flag is false, and either key may be missing and keep its
                            // default.
                            projectData.IsRequiredMinAltitude = reader.GetBoolean();
                            break;

                        case ("RequiredMinAltitude"):
                            // GetDouble reads any JSON number, such as 120 or 120.5. A string or
                            // null token throws.
                            projectData.RequiredMinAltitude = reader.GetDouble();
                            break;

                        case ("IsRequiredMaxAltitude"):
                            projectData.IsRequiredMaxAltitude = reader.GetBoolean();
                            break;

                        case ("RequiredMaxAltitude"):
                            projectData.RequiredMaxAltitude = reader.GetDouble();
                            break;

                        case ("IsRequiredMinSunAngle"):
                            projectData.IsRequiredMinSunAngle = reader.GetBoolean();
                            break;

                        case ("RequiredMinSunAngle"):
                            projectData.RequiredMinSunAngle = reader.GetDouble();
                            break;

                        case ("IsRequiredMaxSpeed"):
                            projectData.IsRequiredMaxSpeed = reader.GetBoolean();
                            break;

                        case ("RequiredMaxSpeed"):
                            projectData.RequiredMaxSpeed = reader.GetDouble();
                            break;

                        case ("IsRequiredMinGsd"):
                            projectData.IsRequiredMinGsd = reader.GetBoolean();
                            break;

                        case ("RequiredMinGsd"):
                            projectData.RequiredMinGsd = reader.GetDouble();
                            break;

                        case ("IsRequiredMaxGsd"):
                            projectData.IsRequiredMaxGsd = reader.GetBoolean();
                            break;

                        case ("RequiredMaxGsd"):
                            projectData.RequiredMaxGsd = reader.GetDouble();
                            break;

                        case ("IsRequiredMaxPitchDeviation"):
                            projectData.IsRequiredMaxPitchDeviation = reader.GetBoolean();
                            break;

                        case ("RequiredMaxPitchDeviation"):
                            projectData.RequiredMaxPitchDeviation = reader.GetDouble();
                            break;

                        case ("IsRequiredMaxRollDeviation"):
                            projectData.IsRequiredMaxRollDeviation = reader.GetBoolean();
                            break;

                        case ("RequiredMaxRollDeviation"):
                            projectData.RequiredMaxRollDeviation = reader.GetDouble();
                            break;

                        case ("IsRequiredMaxYawDeviation"):
                            projectData.IsRequiredMaxYawDeviation = reader.GetBoolean();
                            break;

                        case ("RequiredMaxYawDeviation"):
                            projectData.RequiredMaxYawDeviation = reader.GetDouble();
                            break;

                        case ("IsRequiredNadirOverlap"):
                            projectData.IsRequiredNadirOverlap = reader.GetBoolean();
                            break;

                        case ("RequiredNadirOverlap"):
                            // Overlap and sidelap values are read as whole numbers. A value like
                            // 60.5 throws instead of being rounded.
                            projectData.RequiredNadirOverlap = reader.GetInt32();
                            break;

                        case ("IsRequiredNadirSidelap"):
                            projectData.IsRequiredNadirSidelap = reader.GetBoolean();
                            break;

                        case ("RequiredNadirSidelap"):
                            projectData.RequiredNadirSidelap = reader.GetInt32();
                            break;

                        case ("IsRequiredObliqueOverlap"):
                            projectData.IsRequiredObliqueOverlap = reader.GetBoolean();
                            break;

                        case ("RequiredObliqueOverlap"):
                            projectData.RequiredObliqueOverlap = reader.GetInt32();
                            break;

                        case ("IsRequiredObliqueSidelap"):
                            projectData.IsRequiredObliqueSidelap = reader.GetBoolean();
                            break;

                        case ("RequiredObliqueSidelap"):
                            projectData.RequiredObliqueSidelap = reader.GetInt32();
                            break;

                        case ("FlightPlanOverlapRequirement"):
                            // The flight-plan overlap and sidelap requirements are also read as
                            // Int32, with the same rule against fractions.
                            projectData.FlightPlanOverlapRequirement = reader.GetInt32();
                            break;

                        case ("FlightPlanSidelapRequirement"):
                            projectData.FlightPlanSidelapRequirement = reader.GetInt32();
                            break;

                        case ("VisibleMapLayers"):
                            projectData.VisibleMapLayers = JsonSerializer.Deserialize<List<string>>(ref reader, options);
                            break;

                        case ("DefaultVisibleMapLayers"):
                            projectData.DefaultVisibleMapLayers = JsonSerializer.Deserialize<List<string>>(ref reader, options);
                            break;

                        case ("MapIndex"):
                            // Map index tables use string keys and int values. The object's
                            // property names become the keys as they stand.
                            projectData.MapIndex = JsonSerializer.Deserialize<Dictionary<string, int>>(ref reader, options);
                            break;

                        case ("DefaultMapIndex"):
                            projectData.DefaultMapIndex = JsonSerializer.Deserialize<Dictionary<string, int>>(ref reader, options);
                            break;

                        case ("ImageData"):
                            // Image records, comments and jobs are read through the caller's
                            // options. Their element converters must therefore be registered by
                            // whoever calls the serializer.
                            projectData.ImageData = JsonSerializer.Deserialize<List<StoredImageData>>(ref reader, options);
                            break;

                        case ("GeoComments"):
                            projectData.GeoComments = JsonSerializer.Deserialize<List<GeoComment>>(ref reader, options);
                            break;

                        case ("ShouldFlipCameraImages"):
                            // Read with the caller's options, so the orientation converter in the
                            // private options is not applied to this dictionary.
                            projectData.ShouldFlipCameraImages = JsonSerializer.Deserialize<Dictionary<string, CameraOrientation>>(ref reader, options);
                            break;

                        case ("ShowAllImagesOfSameColorTypeOnMap"):
                            projectData.ShowAllImagesOfSameColorTypeOnMap = reader.GetBoolean();
                            break;

                        case ("NumberOfRunTests"):
                            // Each property name in the JSON object becomes a key, and true or
                            // false becomes its value.
                            projectData.NumberOfRunTests = JsonSerializer.Deserialize<Dictionary<string, bool>>(ref reader, options);
                            break;

                        case ("ExtraPoints"):
                            projectData.ExtraPoints = reader.GetInt32();
                            break;

                        case ("ProjectFolder"):
                            projectData.ProjectFolder = reader.GetString();
                            break;

                        case ("DuplicateList"):
                            // Each key maps to a list of strings. A JSON null value for a key
                            // gives a null list under that key.
                            projectData.DuplicateList = JsonSerializer.Deserialize<Dictionary<string, List<string>>>(ref reader, options);
                            break;

                        case ("ProcessJobs"):
                            projectData.ProcessJobs = JsonSerializer.Deserialize<List<ProcessJob>>(ref reader, options);
                            break;

                        case ("ColorBalanceJobs"):
                            projectData.ColorBalanceJobs = JsonSerializer.Deserialize<List<ColorBalanceJob>>(ref reader, options);
                            break;

                        case ("OverlapsList"):
                            projectData.OverlapsList = JsonSerializer.Deserialize<List<Overlap>>(ref reader, options);
                            break;

                        case ("AdjustmentsPreviewSetId"):
                            projectData.AdjustmentsPreviewSetId = reader.GetString();
                            break;

                        case ("PreviewAnalysisPreviewSetId"):
                            projectData.PreviewAnalysisPreviewSetId = reader.GetString();
                            break;

                        case ("NewIIQPreviewSetId"):
                            projectData.NewIIQPreviewSetId = reader.GetString();
                            break;

                        case ("ProofReadPreviewSetId"):
                            projectData.ProofReadPreviewSetId = reader.GetString();
                            break;

                        case ("ProcessedPreviewSetId"):
                            projectData.ProcessedPreviewSetId = reader.GetString();
                            break;

                        case ("ImageProjectProperties"):
                            // A nested object read with the caller's options. Its closing brace is
                            // at a deeper level than the project's own, so the depth check below
                            // does not stop on it.
                            projectData.ImageProjectProperties = JsonSerializer.Deserialize<ImageProjectInput>(ref reader, options);
                            break;

                        case ("SelectedAdjustmentTemplate"):
                            projectData.SelectedAdjustmentTemplate = reader.GetString();
                            break;

                        case ("ProjectLogList"):
                            // Log entries are read with the caller's options. This is the last
                            // known key, but keys may come in any order.
                            projectData.ProjectLogList = JsonSerializer.Deserialize<List<LogEntry>>(ref reader, options);
                            break;
                    }
                }
                // Only the closing brace at the starting depth ends the read. Closing braces of
                // nested objects reached while stepping through ignored values are passed over.
                if (reader.TokenType == JsonTokenType.EndObject && reader.CurrentDepth == currentDepth)
                {
                    return projectData;
                }
            }

            // Reached when the input ends before the project's closing brace, for example in a
            // truncated file.
            throw new JsonException("couldn't load ProjectData json");
        }

        // This method is to set any default values that might not exist in old project data
        private void InitValuesThatMightNotExists(ref ProjectData projectData)
        {
            // A file that has no FlightPlanName key keeps this text. A file containing
            // "FlightPlanName": "North" replaces it with North when that key is read.
            projectData.FlightPlanName = "Unknown Flight Plan";
        }

        /// <summary>
        /// Every property is written on each call, whatever its value, and in a fixed order. A null
        /// string is written as JSON null, which GetString in Read turns back into null.
        /// </summary>
        public override void Write(
            Utf8JsonWriter writer,
            ProjectData value,
            JsonSerializerOptions options) 
        {
            writer.WriteStartObject();
            writer.WriteString("ProjectFormat", value.ProjectFormat);
            writer.WriteString("iXProcessVersion", value.iXProcessVersion);
            writer.WriteString("iXProcessBuild", value.iXProcessBuild);
            writer.WritePropertyName("iXProcessEnforceVersionCheck");
            // Written with the caller's options, so the output shape matches what Read expects
            // only if the caller uses the same converters for both directions.
            JsonSerializer.Serialize<ProjectData.VersionEnforcement>(writer, value.iXProcessEnforceVersionCheck, options);
            writer.WritePropertyName("ProjectType");
            JsonSerializer.Serialize<ProjectType>(writer, value.ProjectType, options);
            writer.WriteString("FlightPlanFolder", value.FlightPlanFolder);
            writer.WriteString("FlightPlanName", value.FlightPlanName);
            writer.WritePropertyName("SelectedCamera");
            // SelectedCamera is always written as a number. The string branch in Read therefore
            // applies only to files not produced by this method.
            JsonSerializer.Serialize<int>(writer, value.SelectedCamera, this._options);
            writer.WritePropertyName("RequiredCameraSystem");
            JsonSerializer.Serialize<CameraSystems>(writer, value.RequiredCameraSystem, options);
            writer.WritePropertyName("MissionFolders");
            JsonSerializer.Serialize(writer, value.MissionFolders, options);
            writer.WritePropertyName("MapSourceFiles");
            JsonSerializer.Serialize(writer, value.MapSourceFiles, options);
            writer.WritePropertyName("ImageSearchPath");
            JsonSerializer.Serialize(writer, value.ImageSearchPath, options);
            writer.WritePropertyName("RegionsOfInterest");
            // Written with the private options so that the polygon converter used on read also
            // shapes the output.
            JsonSerializer.Serialize<List<GeoPolygon>>(writer, value.RegionsOfInterest, this._options);
            writer.WriteString("Reviewer", value.Reviewer);
            // WriteBoolean emits the true or false tokens that GetBoolean accepts on read.
            writer.WriteBoolean("Approved", value.Approved);
            writer.WriteString("Notes", value.Notes);
            writer.WriteString("LogoPath", value.LogoPath);
            writer.WriteString("CompanyName", value.CompanyName);
            writer.WriteString("Location", value.Location);
            writer.WriteString("Aircraft", value.Aircraft);
            writer.WriteString("Customer", value.Customer);
            writer.WriteString("Date", value.Date);
            writer.WriteString("Operator", value.Operator);
            // Each requirement is written as its flag followed by its value, and both are written
            // even when the flag is false.
            writer.WriteBoolean("IsRequiredMinAltitude", value.IsRequiredMinAltitude);
            writer.WriteNumber("RequiredMinAltitude", value.RequiredMinAltitude);
            writer.WriteBoolean("IsRequiredMaxAltitude", value.IsRequiredMaxAltitude);
            writer.WriteNumber("RequiredMaxAltitude", value.RequiredMaxAltitude);
            writer.WriteBoolean("IsRequiredMinSunAngle", value.IsRequiredMinSunAngle);
            writer.WriteNumber("RequiredMinSunAngle", value.RequiredMinSunAngle);
            writer.WriteBoolean("IsRequiredMaxSpeed", value.IsRequiredMaxSpeed);
            writer.WriteNumber("RequiredMaxSpeed", value.RequiredMaxSpeed);
            writer.WriteBoolean("IsRequiredMinGsd", value.IsRequiredMinGsd);
            writer.WriteNumber("RequiredMinGsd", value.RequiredMinGsd);
            writer.WriteBoolean("IsRequiredMaxGsd", value.IsRequiredMaxGsd);
            writer.WriteNumber("RequiredMaxGsd", value.RequiredMaxGsd);
            writer.WriteBoolean("IsRequiredMaxPitchDeviation", value.IsRequiredMaxPitchDeviation);
            writer.WriteNumber("RequiredMaxPitchDeviation", value.RequiredMaxPitchDeviation);
            writer.WriteBoolean("IsRequiredMaxRollDeviation", value.IsRequiredMaxRollDeviation);
            writer.WriteNumber("RequiredMaxRollDeviation", value.RequiredMaxRollDeviation);
            writer.WriteBoolean("IsRequiredMaxYawDeviation", value.IsRequiredMaxYawDeviation);
            writer.WriteNumber("RequiredMaxYawDeviation", value.RequiredMaxYawDeviation);
            writer.WriteBoolean("IsRequiredNadirOverlap", value.IsRequiredNadirOverlap);
            // Overlap and sidelap are written as integers, which keeps them readable by GetInt32
            // on load.
            writer.WriteNumber("RequiredNadirOverlap", value.RequiredNadirOverlap);
            writer.WriteBoolean("IsRequiredNadirSidelap", value.IsRequiredNadirSidelap);
            writer.WriteNumber("RequiredNadirSidelap", value.RequiredNadirSidelap);
            writer.WriteBoolean("IsRequiredObliqueOverlap", value.IsRequiredObliqueOverlap);
            writer.WriteNumber("RequiredObliqueOverlap", value.RequiredObliqueOverlap);
            writer.WriteBoolean("IsRequiredObliqueSidelap", value.IsRequiredObliqueSidelap);
            writer.WriteNumber("RequiredObliqueSidelap", value.RequiredObliqueSidelap);
            writer.WriteNumber("FlightPlanOverlapRequirement", value.FlightPlanOverlapRequirement);
            writer.WriteNumber("FlightPlanSidelapRequirement", value.FlightPlanSidelapRequirement);
            writer.WritePropertyName("VisibleMapLayers");
            JsonSerializer.Serialize<List<string>>(writer, value.VisibleMapLayers, options);
            writer.WritePropertyName("DefaultVisibleMapLayers");
            JsonSerializer.Serialize<List<string>>(writer, value.DefaultVisibleMapLayers, options);
            writer.WritePropertyName("MapIndex");
            JsonSerializer.Serialize<Dictionary<string, int>>(writer, value.MapIndex, options);
            writer.WritePropertyName("DefaultMapIndex");
            JsonSerializer.Serialize<Dictionary<string, int>>(writer, value.DefaultMapIndex, options);
            writer.WritePropertyName("ImageData");
            JsonSerializer.Serialize<List<StoredImageData>>(writer, value.ImageData, options);
            writer.WritePropertyName("GeoComments");
            JsonSerializer.Serialize<List<GeoComment>>(writer, value.GeoComments, options);
            writer.WritePropertyName("ExcludedAreaColorBalancing");
            // Written as an object keyed by each entry's integer id in string form. That is the
            // layout the first attempt in Read accepts, so saved files never need the list
            // upgrade.
            JsonSerializer.Serialize<Dictionary<int, ExcludedAreaColorBalancing>>(writer, value.ExcludedAreaColorBalancing, this._options);
            writer.WritePropertyName("ShouldFlipCameraImages");
            JsonSerializer.Serialize<Dictionary<string, CameraOrientation>>(writer, value.ShouldFlipCameraImages, options);
            // Written as a bare boolean property, between the two dictionaries it sits beside.
            writer.WriteBoolean("ShowAllImagesOfSameColorTypeOnMap", value.ShowAllImagesOfSameColorTypeOnMap);
            writer.WritePropertyName("NumberOfRunTests");
            JsonSerializer.Serialize<Dictionary<string, bool>>(writer, value.NumberOfRunTests, options);
            writer.WriteNumber("ExtraPoints", value.ExtraPoints);
            writer.WriteString("ProjectFolder", value.ProjectFolder);
            writer.WritePropertyName("DuplicateList");
            // Each key is written with its list of strings, which Read restores as the same
            // dictionary shape.
            JsonSerializer.Serialize<Dictionary<string, List<string>>>(writer, value.DuplicateList, options);
            writer.WritePropertyName("ProcessJobs");
            JsonSerializer.Serialize<List<ProcessJob>>(writer, value.ProcessJobs, options);
            writer.WritePropertyName("ColorBalanceJobs");
            JsonSerializer.Serialize<List<ColorBalanceJob>>(writer, value.ColorBalanceJobs, options);
            writer.WritePropertyName("OverlapsList");
            JsonSerializer.Serialize<List<Overlap>>(writer, value.OverlapsList, options);
            writer.WriteString("AdjustmentsPreviewSetId", value.AdjustmentsPreviewSetId);
            writer.WriteString("PreviewAnalysisPreviewSetId", value.PreviewAnalysisPreviewSetId);
            writer.WriteString("NewIIQPreviewSetId", value.NewIIQPreviewSetId);
            writer.WriteString("ProofReadPreviewSetId", value.ProofReadPreviewSetId);
            writer.WriteString("ProcessedPreviewSetId", value.ProcessedPreviewSetId);
            writer.WritePropertyName("ImageProjectProperties");
            // Nested object written with the caller's options, matching how Read deserializes it.
            JsonSerializer.Serialize<ImageProjectInput>(writer, value.ImageProjectProperties, options);
            writer.WriteString("SelectedAdjustmentTemplate", value.SelectedAdjustmentTemplate);
            writer.WritePropertyName("ProjectLogList");
            JsonSerializer.Serialize<List<LogEntry>>(writer, value.ProjectLogList, options);
            // Closes the object, so a file produced here ends with the closing brace at the depth
            // Read compares against.
            writer.WriteEndObject();
        }
    }
}
