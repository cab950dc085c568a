/*
 * Converts ImageProjectInput, the set of inputs for an image project, to and from JSON. Image
 * folders, map files and EO files are string lists; the project file, flight plan file and image
 * log file are single paths. Read fills a new instance by property name and passes the caller's
 * options to the list deserialization. Write emits the three single paths first and the three
 * lists after them. Read does not throw for input that ends before the closing brace; it returns
 * whatever it has read so far.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using iXProcess.OrganizeImages;

namespace iXProcess.JsonConverters
{
    class ImageProjectInputJsonConverter : JsonConverter<ImageProjectInput>
    {
        public override ImageProjectInput Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"bad StoredImageData json format");
            }

            var storedImageData = new ImageProjectInput();
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    // Moves onto the value. The list cases need the reader on the opening bracket
                    // for Deserialize, which leaves it on the closing bracket.
                    reader.Read();
                    switch (propertyName)
                    {
                        case nameof(storedImageData.ImageFolders):
                            // A JSON null gives a null list rather than an empty one.
                            storedImageData.ImageFolders = JsonSerializer.Deserialize<System.Collections.Generic.List<string>>(ref reader, options);
                            break;
                        case nameof(storedImageData.ProjectFile):
                            storedImageData.ProjectFile = reader.GetString();
                            break;
                        case nameof(storedImageData.MapFiles):
                            storedImageData.MapFiles = JsonSerializer.Deserialize<System.Collections.Generic.List<string>>(ref reader, options);
                            break;
                        case nameof(storedImageData.EOFiles):
                            storedImageData.EOFiles = JsonSerializer.Deserialize<System.Collections.Generic.List<string>>(ref reader, options);
                            break;
                        case nameof(storedImageData.FlightPlanFile):
                            storedImageData.FlightPlanFile = reader.GetString();
                            break;
                        case nameof(storedImageData.ImageLogFile):
                            storedImageData.ImageLogFile = reader.GetString();
                            break;
                    }
                }
                else if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return storedImageData;
                }
            }

            // Reached only when reading stops before the object's closing brace; the instance is
            // returned holding just the properties seen so far.
            return storedImageData;
        }

        public override void Write(Utf8JsonWriter writer, ImageProjectInput value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            
            writer.WriteString(nameof(value.ProjectFile), value.ProjectFile);
            writer.WriteString(nameof(value.FlightPlanFile), value.FlightPlanFile);
            writer.WriteString(nameof(value.ImageLogFile), value.ImageLogFile);

            writer.WritePropertyName(nameof(value.ImageFolders));
            // The lists go through the caller's options, the same options Read uses for them, so
            // any list settings apply in both directions.
            JsonSerializer.Serialize(writer,value.ImageFolders, options);

            writer.WritePropertyName(nameof(value.MapFiles));
            JsonSerializer.Serialize(writer,value.MapFiles, options);

            writer.WritePropertyName(nameof(value.EOFiles));
            JsonSerializer.Serialize(writer,value.EOFiles, options);

            writer.WriteEndObject();
        }
    }
}
