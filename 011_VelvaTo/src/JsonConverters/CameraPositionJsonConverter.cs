/*
 * Converts CameraPosition to and from its member name as a JSON string, accepting only the six
 * names in Read, case-sensitively, and throwing JsonException for any other string or token type.
 */
using VelvaTo.CameraSystem;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelvaTo.JsonConverters
{
    internal class CameraPositionJsonConverter : JsonConverter<CameraPosition>
    {
        public override CameraPosition Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.String)
            {
                throw new JsonException("bad CameraPosition json format");
            }

            var value = reader.GetString();

            // "RightFront" must match exactly; "rightFront" or "Right Front" throws.
            return value switch
            {
                "Front" => CameraPosition.Front,
                "Left" => CameraPosition.Left,
                "Center" => CameraPosition.Center,
                "Right" => CameraPosition.Right,
                "Back" => CameraPosition.Back,
                "RightFront" => CameraPosition.RightFront,
                _ => throw new JsonException("bad CameraPosition json format"),
            };
        }

        public override void Write(Utf8JsonWriter writer, CameraPosition value, JsonSerializerOptions options)
        {
            // Writes the enum name, so a value outside the six names is written but cannot be read
            // back.
            writer.WriteStringValue(value.ToString());
        }
    }
}
