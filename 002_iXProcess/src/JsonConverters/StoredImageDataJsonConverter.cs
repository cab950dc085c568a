/*
 * Converts StoredImageData to and from JSON. Read walks the object's properties, fills a fresh
 * instance and records one bit per required property in a mask; it fails unless all eleven
 * required bits are set by the closing brace. Optional properties may be absent and keep their
 * defaults. Write always emits the full set in one fixed order, so its output passes Read's
 * required check. Geo points, enums and some nested types go through a private options set with
 * its own converters, and the rest through the caller's options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Input;
using iXProcess.Project;
using static iXProcess.UiImageTree.FlightItem;
using SolviZa;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.TerralensExtension;
using static VelvaTo.FlightManagement.TerralensExtension.FootPrintCalculator;

namespace iXProcess.JsonConverters;

internal class StoredImageDataJsonConverter : JsonConverter<StoredImageData>
{
    /// <summary>
    /// Private options with the geo point, geo point list and string enum converters, used for the
    /// values that need them instead of the caller's options.
    /// </summary>
    private readonly JsonSerializerOptions _options;

    public StoredImageDataJsonConverter()
    {
        _options = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters = { new GeoPointJsonConverter(), new GeoPointListConverter(), new JsonStringEnumConverter() }
        };
    }

    /// <summary>
    /// Reading must start on the object's opening brace; any other token is rejected.
    /// </summary>
    public override StoredImageData Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("bad StoredImageData json format");
        }

        // Each required property owns one bit, from bit 0 for Key to bit 10 for Tags.
        const int Key = 1 << 0;
        const int IncludedState = 1 << 1;
        const int Notes = 1 << 2;
        const int FootPrintCorners = 1 << 3;
        const int FootprintCenter = 1 << 4;
        const int IsInRoi = 1 << 5;
        const int IsDuplicate = 1 << 6;
        const int DuplicateState = 1 << 7;
        const int IsRequiredPositionOk = 1 << 8;
        const int IsPositionApproved = 1 << 9;
        const int Tags = 1 << 10;

        // The mask of all required bits is 2047. The variable below gathers the bits seen as a
        // mask, not a count, so a repeated property changes nothing.
        const int required = Key | IncludedState | Notes | FootPrintCorners | FootprintCenter |
                       IsInRoi | IsDuplicate | DuplicateState | IsRequiredPositionOk | IsPositionApproved | Tags;
        //when new members are added to StoredImageData, add them in the switch - together with a bit flag in the Read method
        //if the new member should be required when loading Json, add a corresponding flag above. FlightPlanName is a sample for an optional key

        short expectedPropertyCount = 0;
        var imageData = new StoredImageData();
        // Defaults for optional properties are set before reading, so values present in the JSON
        // overwrite them.
        InitValuesThatMightNotExists(imageData);

        while (reader.Read())
        {
            // Tokens other than property names and the final closing brace are passed over. Nested
            // values are consumed by the Deserialize calls below, which leave the reader on the
            // value's last token.
            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                var propertyName = reader.GetString();
                // Moves onto the value so the getters below read it directly.
                reader.Read();
                switch (propertyName)
                {
                    case "Key":
                        // A JSON null Key gives null from GetString and still sets its bit.
                        imageData.Key = reader.GetString();
                        expectedPropertyCount |= Key;
                        break;

                    case "IncludedState":
                        // Uses the private options so the enum can be read from its name through
                        // JsonStringEnumConverter.
                        imageData.IncludedState = JsonSerializer.Deserialize<IncludedType>(ref reader, _options);
                        expectedPropertyCount |= IncludedState;
                        break;

                    case "Notes":
                        imageData.Notes = reader.GetString();
                        expectedPropertyCount |= Notes;
                        break;

                    case "FootPrintCorners":
                        // Corners and center go through the private options that carry the geo
                        // point converters.
                        imageData.FootPrintCorners = JsonSerializer.Deserialize<List<GeoPoint>>(ref reader, _options);
                        expectedPropertyCount |= FootPrintCorners;
                        break;

                    case "FootprintCenter":
                        imageData.FootprintCenter = JsonSerializer.Deserialize<GeoPoint>(ref reader, _options);
                        expectedPropertyCount |= FootprintCenter;
                        break;

                    case "IsInROI":
                        imageData.IsInROI = reader.GetBoolean();
                        expectedPropertyCount |= IsInRoi;
                        break;

                    case "IsDuplicate":
                        // GetBoolean does not advance the reader, so both properties take the same
                        // value.
                        imageData.IsDuplicate = reader.GetBoolean();
                        // this is a copy of IsDuplicate (old is fine)
                        imageData.IsDuplicateInWorkingSet = reader.GetBoolean();
                        expectedPropertyCount |= IsDuplicate;
                        break;

                    case "DuplicateState":
                        // GetInt32 throws for a fraction or a value outside int range, and that
                        // fails the whole load.
                        imageData.DuplicateState = reader.GetInt32();
                        expectedPropertyCount |= DuplicateState;
                        break;

                    case "IsRequiredPositionOK":
                        imageData.IsRequiredPositionOK = reader.GetBoolean();
                        expectedPropertyCount |= IsRequiredPositionOk;
                        break;

                    case "IsPositionApproved":
                        imageData.IsPositionApproved = reader.GetBoolean();
                        expectedPropertyCount |= IsPositionApproved;
                        break;

                    case "Tags":
                        // Lists of strings use the caller's options, not the private ones.
                        imageData.Tags = JsonSerializer.Deserialize<List<string>>(ref reader, options);
                        expectedPropertyCount |= Tags;
                        break;

                    // Not required: a missing FlightPlanName keeps "Unknown Flight Plan".
                    case "FlightPlanName":
                        imageData.FlightPlanName = reader.GetString();
                        break;
                    case "SerializedConfigData":
                        imageData.SerializedConfigData = reader.GetString();
                        break;
                    case "ProblemTags":
                        imageData.ProblemTags = JsonSerializer.Deserialize<List<string>>(ref reader, options);
                        break;

                    case "IsCheckImageApproved":
                        imageData.IsCheckImageApproved = reader.GetBoolean();
                        break;

                    case "PreviewSetIds":
                        imageData.PreviewSetIds = JsonSerializer.Deserialize<List<string>>(ref reader, options);
                        // Puts "Original" first when it is missing, then drops repeats while
                        // keeping first occurrences. For example, ["B","B"] becomes
                        // ["Original","B"], while ["B","Original"] keeps its order. A JSON null
                        // leaves the list null.
                        if (imageData.PreviewSetIds != null)
                        {
                            if (!imageData.PreviewSetIds.Contains("Original"))
                            {
                                imageData.PreviewSetIds.Insert(0, "Original");
                            }

                            imageData.PreviewSetIds = imageData.PreviewSetIds.Distinct().ToList();
                        }

                        break;

                    case "InvalidatePreview":
                        imageData.InvalidatePreview = reader.GetBoolean();
                        break;
                    
                    case "Rotation":
                        imageData.Rotation = JsonSerializer.Deserialize<CameraOrientation>(ref reader, _options);
                        break;
                    case "IsProcessed":
                        imageData.IsProcessed = reader.GetBoolean();
                        break;
                    case "ProcessJobIds":
                        // Job ids are read as GUID strings through the private options.
                        imageData.ProcessJobIds = JsonSerializer.Deserialize<List<Guid>>(ref reader, _options);
                        break;
                    case "ThumbnailAdjustments":
                        imageData.ThumbnailAdjustments =
                            JsonSerializer.Deserialize<ThumbnailAdjustments>(ref reader, options);
                        break;
                    case "Iso":
                        imageData.Iso = reader.GetInt32();
                        break;
                    case "Aperture":
                        imageData.Aperture = reader.GetDouble();
                        break;
                    case "ShutterSpeed":
                        imageData.ShutterSpeed = reader.GetDouble();
                        break;
                    case "LensName":
                        imageData.LensName = reader.GetString();
                        break;
                    case "FirmwareVersion":
                        imageData.FirmwareVersion = reader.GetString();
                        break;
                    case "RotationInMetadata":
                        imageData.RotationInMetadata = reader.GetString();
                        break;
                    case "RightRotationInMetadata":
                        imageData.RightRotationInMetadata = reader.GetString();
                        break;
                    case "FootprintEdges":
                        imageData.FootprintEdges = 
                            JsonSerializer.Deserialize<FootprintEdges>(ref reader, options);
                        break;
                    case "RightImgFootprintEdges":
                        imageData.RightImgFootprintEdges = 
                            JsonSerializer.Deserialize<FootprintEdges>(ref reader, options);
                        break;
                    case "LeftImgFootprintEdges":
                        imageData.LeftImgFootprintEdges = 
                            JsonSerializer.Deserialize<FootprintEdges>(ref reader, options);
                        break;
                    case "CaptureVector":
                        imageData.CaptureVector =
                            JsonSerializer.Deserialize<CaptureVector>(ref reader, _options);
                        break;
                    case "GsdFromFootprint":
                        imageData.GsdFromFootprint = reader.GetDouble();
                        break;
                    case "RightImgGsdFromFootprint":
                        imageData.RightImgGsdFromFootprint = reader.GetDouble();
                        break;
                    case "LeftImgGsdFromFootprint":
                        imageData.LeftImgGsdFromFootprint = reader.GetDouble();
                        // A name not listed here gets no case, and a scalar value is simply passed
                        // over by the next Read.
                        break;
                }
            }

            else if (reader.TokenType == JsonTokenType.EndObject)
            {
                // Checked only at the closing brace. Without Tags, for example, the mask is 2047 -
                // 1024 = 1023, which differs from required and fails the load.
                if (required != expectedPropertyCount)
                {
                    throw new JsonException("couldn't load StoredImageData json. missing info");
                }

                // Returning on the closing brace leaves the reader on the object's last token, as
                // a converter's Read must.
                return imageData;
            }
        }

        // Reached when the input ends before the object's closing brace.
        throw new JsonException("couldn't load StoredImageData json");
    }

    /// <summary>
    /// Holds defaults for properties the JSON may omit; at present only FlightPlanName.
    /// </summary>
    private void InitValuesThatMightNotExists(StoredImageData imageData)
    {
        imageData.FlightPlanName = "Unknown Flight Plan";
    }

    /// <summary>
    /// Writes every property, required and optional, in a fixed order. IsDuplicateInWorkingSet is
    /// not written; Read sets it from IsDuplicate.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, StoredImageData value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteString("Key", value.Key);
        writer.WritePropertyName("IncludedState");
        // The private options write the enum as its name, which Read accepts through the same
        // options.
        JsonSerializer.Serialize(writer, value.IncludedState, _options);
        writer.WriteString("Notes", value.Notes);
        writer.WritePropertyName("FootPrintCorners");
        JsonSerializer.Serialize(writer, value.FootPrintCorners, _options);
        writer.WritePropertyName("FootprintCenter");
        JsonSerializer.Serialize(writer, value.FootprintCenter, _options);
        writer.WriteBoolean("IsInROI", value.IsInROI);
        writer.WriteBoolean("IsDuplicate", value.IsDuplicate);
        writer.WriteNumber("DuplicateState", value.DuplicateState);
        writer.WriteBoolean("IsRequiredPositionOK", value.IsRequiredPositionOK);
        writer.WriteBoolean("IsPositionApproved", value.IsPositionApproved);
        writer.WritePropertyName("Tags");
        // Tags and the other plain lists use the caller's options, as Read does when parsing them.
        JsonSerializer.Serialize(writer, value.Tags, options);
        // WriteString writes JSON null for a null string, and Read's GetString turns that back
        // into null.
        writer.WriteString("FlightPlanName", value.FlightPlanName);
        writer.WriteString("SerializedConfigData", value.SerializedConfigData);
        writer.WritePropertyName("ProblemTags");
        JsonSerializer.Serialize(writer, value.ProblemTags, options);
        writer.WriteBoolean("IsCheckImageApproved", value.IsCheckImageApproved);
        writer.WritePropertyName("PreviewSetIds");
        JsonSerializer.Serialize(writer, value.PreviewSetIds, options);
        writer.WriteBoolean("InvalidatePreview", value.InvalidatePreview);
        writer.WritePropertyName("Rotation");
        JsonSerializer.Serialize(writer, value.Rotation, options);
        writer.WriteBoolean("IsProcessed", value.IsProcessed);
        writer.WritePropertyName("ProcessJobIds");
        JsonSerializer.Serialize(writer, value.ProcessJobIds, options);
        writer.WritePropertyName("ThumbnailAdjustments");
        JsonSerializer.Serialize(writer, value.ThumbnailAdjustments, options);
        writer.WriteNumber("Iso", value.Iso);
        writer.WriteNumber("Aperture", value.Aperture);
        writer.WriteNumber("ShutterSpeed", value.ShutterSpeed);
        writer.WriteString("LensName", value.LensName);
        writer.WriteString("FirmwareVersion", value.FirmwareVersion);
        writer.WriteString("RotationInMetadata", value.RotationInMetadata);
        writer.WriteString("RightRotationInMetadata", value.RightRotationInMetadata);
        writer.WritePropertyName("FootprintEdges");
        JsonSerializer.Serialize(writer, value.FootprintEdges, _options);
        writer.WritePropertyName("RightImgFootprintEdges");
        JsonSerializer.Serialize(writer, value.RightImgFootprintEdges, _options);
        writer.WritePropertyName("LeftImgFootprintEdges");
        JsonSerializer.Serialize(writer, value.LeftImgFootprintEdges, _options);
        writer.WritePropertyName("CaptureVector");
        JsonSerializer.Serialize(writer, value.CaptureVector, _options);
        writer.WriteNumber("GsdFromFootprint", value.GsdFromFootprint);
        writer.WriteNumber("RightImgGsdFromFootprint", value.RightImgGsdFromFootprint);
        writer.WriteNumber("LeftImgGsdFromFootprint", value.LeftImgGsdFromFootprint);
        writer.WriteEndObject();
    }
}
