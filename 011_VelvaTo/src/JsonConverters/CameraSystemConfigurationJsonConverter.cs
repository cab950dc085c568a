/*
 * Reads and writes a camera system as an object with a Name and a Cameras array, and a list of
 * systems as a JSON array of such objects. Each camera goes to JsonSerializer with the caller's
 * options, so the CameraConfiguration converter must be resolvable there. Each camera that is read
 * is added to the system and then given the system as its parent. After the object closes,
 * UpdateCamerasIdCount runs once, whether or not any cameras were read.
 */
using VelvaTo.CameraSystem;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelvaTo.JsonConverters
{
    internal class CameraSystemConfigurationJsonConverter : JsonConverter<CameraSystemConfiguration>
    {
        public override CameraSystemConfiguration Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("bad HwCameraConfiguration json format");
            }

            var cameraSystemConfig = new CameraSystemConfiguration();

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
                        case "Name":
                            cameraSystemConfig.Name = reader.GetString();
                            break;
                        case "Cameras":
                            // Steps from StartArray to the first element, or straight to EndArray
                            // for [], in which case the loop body never runs.
                            reader.Read();
                            while (reader.TokenType != JsonTokenType.EndArray)
                            {
                                // Deserialize leaves the reader on the camera's EndObject, and the
                                // Read at the end of the loop then moves to the next element or to
                                // EndArray.
                                var camera = JsonSerializer.Deserialize<CameraConfiguration>(ref reader, options);
                                // Called once per element, in document order. The camera is added
                                // before SetParentCameraSystem links it back to this system.
                                cameraSystemConfig.AddAndSubscribeToCamera(camera);
                                camera.SetParentCameraSystem(cameraSystemConfig);
                                reader.Read();
                            }
                            break;
                        default:
                            // Ignorez les propriétés non reconnues
                            reader.Skip();
                            break;
                    }
                }
            }

            // health check
            cameraSystemConfig.UpdateCamerasIdCount();
            return cameraSystemConfig;
        }

        public override void Write(Utf8JsonWriter writer, CameraSystemConfiguration value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            writer.WriteString("Name", value.Name);
            writer.WritePropertyName("Cameras");
            writer.WriteStartArray();
            // Cameras are written in enumeration order, and Read rebuilds them in that same order.
            foreach (var camera in value.Cameras)
            {
                JsonSerializer.Serialize(writer, camera, options);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }
    }

    public class CameraSystemConfigurationListJsonConverter : JsonConverter<List<CameraSystemConfiguration>>
    {
        public override List<CameraSystemConfiguration> Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartArray)
            {
                throw new JsonException("bad CameraSystemConfiguration list json format");
            }

            // Moves onto the first system's StartObject, or onto EndArray for an empty array,
            // which yields an empty list.
            reader.Read();

            var cameraSystemList = new List<CameraSystemConfiguration>();

            while (reader.TokenType != JsonTokenType.EndArray)
            {
                cameraSystemList.Add(JsonSerializer.Deserialize<CameraSystemConfiguration>(ref reader, options));
                // Advances past the system's EndObject to the next element or to EndArray.
                reader.Read();
            }

            return cameraSystemList;
        }

        public override void Write(Utf8JsonWriter writer, List<CameraSystemConfiguration> value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            foreach (var cameraSystem in value)
            {
                JsonSerializer.Serialize(writer, cameraSystem, options);
            }
            writer.WriteEndArray();
        }
    }
}
