/*
 * Converts HwCameraConfiguration to and from a JSON object. CameraId, CameraModel and FocalLength
 * are read and written directly. Fov and Sensor go to JsonSerializer with the caller's options, so
 * whichever converter those options resolve for FieldOfView and Sensor is the one used. Properties
 * are matched by exact name, so their order in the input does not matter.
 */
using VelvaTo.CameraSystem;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelvaTo.JsonConverters
{
    internal class HwCameraConfigurationJsonConverter : JsonConverter<HwCameraConfiguration>
    {
        public override HwCameraConfiguration Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("bad HwCameraConfiguration json format");
            }

            // Missing properties keep the defaults this constructor sets.
            var hwCameraConfiguration = new HwCameraConfiguration();

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    break;
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    reader.Read();
                    switch (propertyName)
                    {
                        case "CameraId":
                            // CameraId is a JSON string here, unlike the integer Id of
                            // CameraConfiguration; a number in its place makes GetString throw.
                            hwCameraConfiguration.CameraId = reader.GetString();
                            break;
                        case "CameraModel":
                            hwCameraConfiguration.CameraModel = reader.GetString();
                            break;
                        case "Fov":
                            // Deserialize consumes the whole Fov object and leaves the reader on
                            // its EndObject, so the outer loop resumes at the next property.
                            hwCameraConfiguration.Fov = JsonSerializer.Deserialize<FieldOfView>(ref reader, options);
                            break;
                        case "Sensor":
                            hwCameraConfiguration.Sensor = JsonSerializer.Deserialize<Sensor>(ref reader, options);
                            break;
                        case "FocalLength":
                            hwCameraConfiguration.FocalLength = reader.GetDouble();
                            break;
                        default:
                            // Ignorez les propriétés non reconnues
                            break;
                    }
                }
            }

            return hwCameraConfiguration;
        }

        public override void Write(Utf8JsonWriter writer, HwCameraConfiguration value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            // A null CameraId or CameraModel is written as JSON null and reads back as null.
            writer.WriteString("CameraId", value.CameraId);
            writer.WriteString("CameraModel", value.CameraModel);
            writer.WritePropertyName("Fov");
            JsonSerializer.Serialize(writer, value.Fov, options);
            writer.WritePropertyName("Sensor");
            JsonSerializer.Serialize(writer, value.Sensor, options);
            writer.WriteNumber("FocalLength", value.FocalLength);

            writer.WriteEndObject();
        }
    }
}
