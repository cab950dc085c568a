/*
 * Converts CameraOrientationType to and from its member name as a JSON string, accepting only the
 * seven names in Read with case-sensitive matching and throwing JsonException for any other string
 * or token type.
 */
using VelvaTo.CameraSystem;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelvaTo.JsonConverters
{
    /// <summary>
    /// Public, and instantiated directly by CameraConfigurationJsonConverter for its private
    /// options, unlike the internal converters beside it.
    /// </summary>
    public class CameraOrientationTypeJsonConverter : JsonConverter<CameraOrientationType>
    {
        public override CameraOrientationType Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.String)
            {
                throw new JsonException("bad CameraOrientationType json format");
            }

            var value = reader.GetString();

            return value switch
            {
                "Center" => CameraOrientationType.Center,
                "Front" => CameraOrientationType.Front,
                "Left" => CameraOrientationType.Left,
                "Right" => CameraOrientationType.Right,
                "Back" => CameraOrientationType.Back,
                "NIR" => CameraOrientationType.NIR,
                "Undefined" => CameraOrientationType.Undefined,
                _ => throw new JsonException("bad CameraOrientationType json format"),
            };
        }

        public override void Write(Utf8JsonWriter writer, CameraOrientationType value, JsonSerializerOptions options)
        {
            // Only values whose ToString yields one of the seven names can be read back.
            writer.WriteStringValue(value.ToString());
        }
    }
}
