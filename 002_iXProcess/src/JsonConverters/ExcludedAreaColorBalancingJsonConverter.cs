/*
 * Converts ExcludedAreaColorBalancing to and from a JSON object holding Id, Name, Description,
 * Threshold and Polygon. The area is built through its constructor, so Read first gathers values
 * into locals and creates the object only when it reaches the closing brace. The polygon goes
 * through a private options instance carrying GeoPolygonJsonConverter, which in turn relies on
 * GeoPointListConverter and GeoPointJsonConverter. Polygon geometry is therefore read and written
 * the same way whatever options the caller passes in.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using iXProcess.Project;
using SolviZa;

namespace iXProcess.JsonConverters
{
    internal class
        ExcludedAreaColorBalancingJsonConverter
    : JsonConverter<ExcludedAreaColorBalancing>
    {
        readonly JsonSerializerOptions _options;

        public ExcludedAreaColorBalancingJsonConverter()
        {
            _options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Converters = {
                    new GeoPolygonJsonConverter()
                }
            };
        }

        public override ExcludedAreaColorBalancing Read(ref Utf8JsonReader reader, System.Type typeToConvert,
            JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"bad excluded area for color balancing json format");
            }

            // Defaults for properties missing from the JSON are an empty name, Id -1 and Threshold
            // 100; for example {"Id":3} yields an area with Id 3, Threshold 100, an empty name and
            // a null polygon.
            string name = "";
            int id = -1;
            int threshold = 100;
            GeoPolygon polygon = null;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    // Each case advances the reader onto its own value before reading it.
                    switch (propertyName)
                    {
                        case "Id":
                            reader.Read();
                            id = reader.GetInt32();
                            break;
                        case "Name":
                            reader.Read();
                            name = reader.GetString();
                            break;
                        case "Description":
                            reader.Read();
                            string description = reader.GetString();
                            break;
                        case "Threshold":
                            reader.Read();
                            threshold = reader.GetInt32();
                            break;
                        case "Polygon":
                            reader.Read();
                            // A JSON null here leaves the polygon null.
                            polygon = JsonSerializer.Deserialize<GeoPolygon>(ref reader, _options);
                            break;
                    }
                }
                else if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return new ExcludedAreaColorBalancing(id, polygon){Name = name, Threshold = threshold};
                }
            }

            throw new JsonException($"couldn't load excluded area for color balancing ");
        }

        public override void Write(Utf8JsonWriter writer, ExcludedAreaColorBalancing value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteNumber("Id", value.Id);
            writer.WriteString("Name", value.Name);
            writer.WriteString("Description", value.Description);
            writer.WriteNumber("Threshold", value.Threshold);
            writer.WritePropertyName("Polygon");
            // Uses _options rather than the caller's options so that GeoPolygonJsonConverter
            // writes the polygon in the same Points form that Read expects.
            JsonSerializer.Serialize(writer, value.Polygon, _options);
            writer.WriteEndObject();
        }
    }
}
