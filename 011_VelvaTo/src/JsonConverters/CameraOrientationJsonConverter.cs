/*
 * Converts CameraOrientation to and from its member name as a JSON string. Only the ten names
 * listed in Read are accepted, matched case-sensitively, and anything else, including a JSON null
 * or number, raises JsonException.
 */
using VelvaTo.CameraSystem;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelvaTo.JsonConverters
{
    internal class CameraOrientationJsonConverter : JsonConverter<CameraOrientation>
    {
        public override CameraOrientation Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            // This check runs before GetString, so value is non-null in the switch below.
            if (reader.TokenType != JsonTokenType.String)
            {
                throw new JsonException("bad CameraOrientation json format");
            }

            var value = reader.GetString();

            // Only an exact match is accepted: "rotate90" or "Rotate 90" falls to the discard arm
            // and throws, as does "landscape" for LANDSCAPE.
            return value switch
            {
                "None" => CameraOrientation.None,
                "Rotate0" => CameraOrientation.Rotate0,
                "Rotate90" => CameraOrientation.Rotate90,
                "Rotate180" => CameraOrientation.Rotate180,
                "Rotate270" => CameraOrientation.Rotate270,
                "Mirrored" => CameraOrientation.Mirrored,
                "CJ" => CameraOrientation.CJ,
                "FJ" => CameraOrientation.FJ,
                "FCJ" => CameraOrientation.FCJ,
                "LANDSCAPE" => CameraOrientation.LANDSCAPE,
                _ => throw new JsonException("bad CameraOrientation json format"),
            };
        }

        public override void Write(Utf8JsonWriter writer, CameraOrientation value, JsonSerializerOptions options)
        {
            // Writes the enum name; Read accepts only the listed names.
            writer.WriteStringValue(value.ToString());
        }
    }
}
