/*
 * Maps a CameraConfiguration to a flat JSON object and back, matching properties by exact name so
 * their order in the input does not matter. Scalars are read straight from the reader. Nested
 * values go to JsonSerializer: Position uses a private options instance built once per converter,
 * and every other nested value uses the options the caller passed in, so converters for those
 * types must be reachable from the caller's options. Read constructs the object with a null
 * argument, and CameraSystemConfigurationJsonConverter later calls SetParentCameraSystem on each
 * camera it reads.
 */
using VelvaTo.CameraSystem;
using System.Diagnostics.Tracing;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelvaTo.JsonConverters
{
    internal class CameraConfigurationJsonConverter : JsonConverter<CameraConfiguration>
    {
        /// <summary>
        /// Used only for Position, in both Read and Write, so Position ignores whatever converters
        /// the caller registered.
        /// </summary>
        private readonly JsonSerializerOptions _options;

        public CameraConfigurationJsonConverter() 
        {
            _options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Converters = { new CameraOrientationTypeJsonConverter() }
            };
        }

        public override CameraConfiguration Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("bad HwCameraConfiguration json format");
            }

            // Properties missing from the JSON keep whatever this constructor sets.
            var cameraConfiguration = new CameraConfiguration(null);

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    break;
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    // Moves from the property name onto its value. Every case below starts there
                    // and must leave the reader on the value's last token, so the next Read lands
                    // on the following property or the closing brace.
                    reader.Read();
                    switch (propertyName)
                    {
                        case "Id":
                            // GetInt32 throws if the value is not a JSON number or does not fit in
                            // an int, for example 3000000000.
                            cameraConfiguration.Id = reader.GetInt32();
                            break;
                        case "Name":
                            cameraConfiguration.Name = reader.GetString();
                            break;
                        case "Position":
                            cameraConfiguration.Position = JsonSerializer.Deserialize<CameraPosition>(ref reader, _options);
                            break;
                        case "ColorType":
                            cameraConfiguration.ColorType = JsonSerializer.Deserialize<CameraColor>(ref reader, options);
                            break;
                        case "Orientation":
                            cameraConfiguration.Orientation = JsonSerializer.Deserialize<CameraOrientation>(ref reader, options);
                            break;
                        case "Yaw":
                            cameraConfiguration.Yaw = reader.GetDouble();
                            break;
                        case "Pitch":
                            cameraConfiguration.Pitch = reader.GetDouble();
                            break;
                        case "Roll":
                            cameraConfiguration.Roll = reader.GetDouble();
                            break;
                        case "HwCameraConfiguration":
                            cameraConfiguration.HwCameraConfiguration = JsonSerializer.Deserialize<HwCameraConfiguration>(ref reader, options);
                            break;
                        case "HwCameraSerial":
                            cameraConfiguration.HwCameraSerial = reader.GetString();
                            break;
                        // Skip consumes a whole object or array value, so an unknown nested
                        // property cannot end the loop early on its inner EndObject.
                        default:
                            // Ignorez les propriétés non reconnues
                            reader.Skip();
                            break;
                    }
                }
            }

            return cameraConfiguration;
        }

        public override void Write(Utf8JsonWriter writer, CameraConfiguration value, JsonSerializerOptions options)
        {
            // Property order here is free because Read matches by name. A null Name or
            // HwCameraSerial is written as JSON null, which GetString reads back as null.
            writer.WriteStartObject();

            writer.WriteNumber("Id", value.Id);
            writer.WriteString("Name", value.Name);
            writer.WritePropertyName("Position");
            JsonSerializer.Serialize(writer, value.Position, _options);
            writer.WritePropertyName("ColorType");
            JsonSerializer.Serialize(writer, value.ColorType, options);
            writer.WritePropertyName("HwCameraConfiguration");
            JsonSerializer.Serialize(writer, value.HwCameraConfiguration, options);
            writer.WritePropertyName("Orientation");
            JsonSerializer.Serialize(writer, value.Orientation, options);
            // WriteNumber rejects NaN and infinities with ArgumentException, so Yaw, Pitch and
            // Roll must be finite to serialize.
            writer.WriteNumber("Yaw", value.Yaw);
            writer.WriteNumber("Pitch", value.Pitch);
            writer.WriteNumber("Roll", value.Roll);
            writer.WriteString("HwCameraSerial", value.HwCameraSerial);

            writer.WriteEndObject();
        }
    }
}
