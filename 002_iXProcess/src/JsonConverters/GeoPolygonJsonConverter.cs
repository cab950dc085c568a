/*
 * Converts a GeoPolygon to and from a JSON object whose only property is Points, an array of
 * latitude/longitude objects. The array is handled by GeoPointListConverter through a private
 * options instance. Read is strict: it returns null for a JSON null and throws for any other
 * property name or for an object without Points. Otherwise it builds the polygon from the parsed
 * list.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using SolviZa;

namespace iXProcess.JsonConverters
{
    class
        GeoPolygonJsonConverter
    : JsonConverter<GeoPolygon>
    {

        readonly JsonSerializerOptions _options;
        /// <summary>
        /// Read and Write both use this property name, so the two directions always agree on it.
        /// </summary>
        readonly string Points = "Points";

        public GeoPolygonJsonConverter()
        {
            _options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Converters =
                {
                    new GeoPointListConverter()
                }
            };
        }
        
        public override GeoPolygon Read(ref Utf8JsonReader reader, System.Type typeToConvert,
            JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return null;
            
            
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"bad GeoPolygon json format");
            }

            // Set only after Points has been parsed, so an empty object {} ends in an exception
            // rather than in a polygon.
            bool successRead = false;
            List<GeoPoint> list = null;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    if (reader.GetString() == Points)
                    {
                        reader.Read();
                        // Deserialize leaves the reader on the array's closing bracket, and the
                        // loop then steps past it.
                        list = JsonSerializer.Deserialize<List<GeoPoint>>(ref reader, _options);                        
                        successRead = true;
                    }
                    else
                    {
                        throw new JsonException($"couldn't load GeoPolygon");
                    }
                }
                else if (reader.TokenType == JsonTokenType.EndObject)
                {
                    if (successRead)                    
                    {
                        return new GeoPolygon(list);
                    }
                    else
                    {
                        throw new JsonException($"couldn't load GeoPolygon");
                    }
                }
            }

            throw new JsonException($"couldn't load GeoPolygon");
        }

        public override void Write(Utf8JsonWriter writer, GeoPolygon value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(Points);
            // getPoints supplies the points, which GeoPointListConverter writes as an array.
            JsonSerializer.Serialize(writer, value.getPoints(), _options);
            writer.WriteEndObject();
        }
    }
}
