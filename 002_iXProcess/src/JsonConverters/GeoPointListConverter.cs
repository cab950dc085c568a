/*
 * Converts a List<GeoPoint> to and from a JSON array, passing each element to
 * GeoPointJsonConverter through a private options instance. The polygon and geo comment converters
 * use it to reach the single-point format.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using SolviZa;

namespace iXProcess.JsonConverters
{
    class GeoPointListConverter : JsonConverter<List<GeoPoint>>
    {
        readonly JsonSerializerOptions _options;

        public GeoPointListConverter()
        {
            _options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Converters =
                {
                    new GeoPointJsonConverter()
                }
            };
        }

        public override List<GeoPoint> Read(ref Utf8JsonReader reader, System.Type typeToConvert,
            JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartArray)
            {
                throw new JsonException($"bad GeoPoint list json format");
            }

            // Steps onto the first element. For an empty array this puts the reader straight on
            // EndArray, and the method returns an empty list, not null.
            reader.Read();
            List<GeoPoint> list = new List<GeoPoint>(); 
            while (reader.TokenType != JsonTokenType.EndArray)
            {
                list.Add( JsonSerializer.Deserialize<GeoPoint>(ref reader, _options));
                // Each element's Deserialize leaves the reader on that element's closing token, so
                // this Read moves on to the next element or to the end of the array.
                reader.Read();
            }

            return list;            
        }

        public override void Write(Utf8JsonWriter writer, List<GeoPoint> value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            foreach (GeoPoint p in value)
            {
                JsonSerializer.Serialize(writer, p, _options);
            }
            writer.WriteEndArray();
        }
    }
}
