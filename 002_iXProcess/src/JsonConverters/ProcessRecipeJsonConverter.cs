/*
 * Reads and writes a ProcessRecipe as a JSON object. Read starts from a new ProcessRecipe and
 * overwrites only the properties it finds, so missing keys keep the recipe's defaults and a
 * repeated key keeps its last value. Nested values go through the caller's options, so the enums
 * and head configs take whatever shape the converters in those options give them. The file and
 * folder name tokens are stored as one string each, produced by the name services'
 * SerializeUsedBlocks and parsed back by their DeserializeBlocks.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using iXProcess.Utils;

namespace iXProcess.JsonConverters;

internal class ProcessRecipeJsonConverter : JsonConverter<ProcessRecipe>
{
    /// <summary>
    /// Shared by Read and Write, so the token property names cannot differ between the two.
    /// </summary>
    private const string FILE_NAME_TOKENS = "FileNameTokens";
    private const string FOLDER_NAME_TOKENS = "FolderNameTokens";

    public override ProcessRecipe Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The reader must be on the recipe's opening brace when this is called.
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("bad process recipe json format");
        }

        // Every property not present in the JSON keeps the value this constructor gives it. The
        // name services it holds are filled in place by the token cases.
        var recipe = new ProcessRecipe();

        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                var propertyName = reader.GetString();
                // Each case moves the reader onto the value before reading it. Names that have no
                // case change nothing on the recipe.
                switch (propertyName)
                {
                    case "Name":
                        reader.Read();
                        recipe.Name = reader.GetString()!;
                        break;
                    case "DestinationRootDirectory":
                        reader.Read();
                        recipe.DestinationRootDirectory = reader.GetString();
                        break;
                    case "OutputColorDepth":
                        reader.Read();
                        // Read with the caller's options, so whether this enum appears as a number
                        // or a name depends on the converters registered there. Write uses the
                        // same options, which keeps the two sides consistent.
                        recipe.OutputColorDepth = JsonSerializer.Deserialize<ProcessRecipe.ColorDepth>(ref reader, options);
                        break;
                    case "OutputFileType":
                        reader.Read();
                        recipe.OutputFileType = JsonSerializer.Deserialize<ProcessRecipe.FileType>(ref reader, options);
                        break;
                    case "ExecutionOption":
                        reader.Read();
                        recipe.ExecutionOption = JsonSerializer.Deserialize<ProcessRecipe.ProcessExecutionOption>(ref reader, options);
                        break;
                    case "SingleHeadConfig":
                        reader.Read();
                        // Head configurations are read whole by Deserialize, which leaves the
                        // reader on their closing brace, so the EndObject check below does not
                        // fire on it.
                        recipe.SingleHeadConfig = JsonSerializer.Deserialize<SingleHeadConfig>(ref reader, options);
                        break;
                    case "DualHeadConfig":
                        reader.Read();
                        recipe.DualHeadConfig = JsonSerializer.Deserialize<DualHeadConfig>(ref reader, options);
                        break;
                    case "TripleHeadConfig":
                        reader.Read();
                        recipe.TripleHeadConfig = JsonSerializer.Deserialize<TripleHeadConfig>(ref reader, options);
                        break;
                    case "OverwriteExistingOutputFiles":
                        reader.Read();
                        recipe.OverwriteExistingOutputFiles = reader.GetBoolean();
                        break;
                    case "OutputTileSize":
                        reader.Read();
                        recipe.OutputTileSize = JsonSerializer.Deserialize<ProcessRecipe.TileSize>(ref reader, options);
                        break;
                    case "UseGeometricCorrection":
                        reader.Read();
                        recipe.UseGeometricCorrection = reader.GetBoolean();
                        break;
                    case "PressureCompensation":
                        reader.Read();
                        recipe.PressureCompensation = reader.GetBoolean();
                        break;
                    case "PressureValue":
                        reader.Read();
                        // Stored as a float, and GetSingle throws if the token is not a number.
                        recipe.PressureValue = reader.GetSingle();
                        break;
                    case "JpegQuality":
                        reader.Read();
                        recipe.JpegQuality = reader.GetInt32();
                        break;
                    case "IsPanaSystem":
                        reader.Read();
                        recipe.IsPanaSystem = reader.GetBoolean();
                        break;
                    case FILE_NAME_TOKENS:
                        reader.Read();
                        // No recipe property is set from this string. It goes to
                        // FileNameService.DeserializeBlocks, the reverse of SerializeUsedBlocks in
                        // Write.
                        recipe.FileNameService.DeserializeBlocks(reader.GetString()!);
                        break;
                    case FOLDER_NAME_TOKENS:
                        reader.Read();
                        recipe.FolderNameService.DeserializeBlocks(reader.GetString()!);
                        break;
                    case "UseLevelling":
                        reader.Read();
                        recipe.UseLevelling = reader.GetBoolean();
                        break;
                    case "IncludeUniqueId":
                        reader.Read();
                        recipe.IncludeUniqueId = reader.GetBoolean();
                        break;
                    case "ExportDestinationFile":
                        reader.Read();
                        recipe.ExportDestinationFile = reader.GetString();
                        break;
                    case "ExportFormat":
                        reader.Read();
                        recipe.ExportFormat = reader.GetInt32();
                        break;
                    case "ProcessIIQ":
                        reader.Read();
                        recipe.ProcessIIQ = reader.GetBoolean();
                        break;
                    case "OutputRotation":
                        reader.Read();
                        // OutputRotation uses the image SDK's OrientationMode type and is read
                        // with the caller's options, like the other enums.
                        recipe.OutputRotation = JsonSerializer.Deserialize<P1.ImageSdk.OrientationMode>(ref reader, options);
                        break;
                }
            }
            else if (reader.TokenType == JsonTokenType.EndObject)
            {
                return recipe;
            }
        }

        // Reached only when the input ends before the recipe's closing brace.
        throw new JsonException("couldn't load geo comment");
    }

    /// <summary>
    /// Writes every property in a fixed order. Read matches by name, so it does not rely on that
    /// order.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, ProcessRecipe value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteString("Name", value.Name);
        // A null DestinationRootDirectory is written as JSON null, and Read's GetString returns
        // null for it, so the null survives a round trip.
        writer.WriteString("DestinationRootDirectory", value.DestinationRootDirectory);
        writer.WritePropertyName("OutputColorDepth");
        JsonSerializer.Serialize(writer, value.OutputColorDepth, options);
        writer.WritePropertyName("OutputFileType");
        JsonSerializer.Serialize(writer, value.OutputFileType, options);
        writer.WritePropertyName("ExecutionOption");
        JsonSerializer.Serialize(writer, value.ExecutionOption, options);
        writer.WritePropertyName("SingleHeadConfig");
        JsonSerializer.Serialize(writer, value.SingleHeadConfig, options);
        writer.WritePropertyName("DualHeadConfig");
        JsonSerializer.Serialize(writer, value.DualHeadConfig, options);
        writer.WritePropertyName("TripleHeadConfig");
        JsonSerializer.Serialize(writer, value.TripleHeadConfig, options);
        writer.WriteBoolean("OverwriteExistingOutputFiles", value.OverwriteExistingOutputFiles);
        writer.WritePropertyName("OutputTileSize");
        JsonSerializer.Serialize(writer, value.OutputTileSize, options);
        writer.WriteBoolean("UseGeometricCorrection", value.UseGeometricCorrection);
        writer.WriteBoolean("PressureCompensation", value.PressureCompensation);
        writer.WriteNumber("PressureValue", value.PressureValue);
        writer.WriteNumber("JpegQuality", value.JpegQuality);
        writer.WriteBoolean("IsPanaSystem", value.IsPanaSystem);
        // Only the blocks in use are written, and Read passes this string to DeserializeBlocks on
        // the same service.
        writer.WriteString(FILE_NAME_TOKENS, value.FileNameService.SerializeUsedBlocks());
        writer.WriteString(FOLDER_NAME_TOKENS, value.FolderNameService.SerializeUsedBlocks());
        writer.WriteBoolean("UseLevelling", value.UseLevelling);
        writer.WriteBoolean("IncludeUniqueId", value.IncludeUniqueId);
        writer.WriteString("ExportDestinationFile", value.ExportDestinationFile);
        writer.WriteNumber("ExportFormat", value.ExportFormat);
        writer.WriteBoolean("ProcessIIQ", value.ProcessIIQ);
        writer.WritePropertyName("OutputRotation");
        // Written with the caller's options, matching the Deserialize call in Read.
        JsonSerializer.Serialize(writer, value.OutputRotation, options);
        writer.WriteEndObject();
    }
}
