/*
 * Converts a GeoPoint to and from a JSON object with exactly two numeric properties, Latitude and
 * Longitude, in degrees. Read accepts nothing else: any other property name, a missing coordinate
 * or a non-number value makes it throw JsonException. The object it returns is a LatLongPoint
 * built from the two angles, whichever GeoPoint subtype was written.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using SolviZa;

namespace iXProcess.JsonConverters
{
    internal class GeoPointJsonConverter : JsonConverter<GeoPoint>
    {
        public override GeoPoint Read(
            ref Utf8JsonReader reader,
            System.Type typeToConvert,
            JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"bad GeoPoint json format");
            }

            // NaN marks a coordinate that has not been read yet, so the check at the closing brace
            // can tell a missing value apart from a legitimate 0.
            double latitude = double.NaN, longitude = double.NaN;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    switch (reader.GetString())
                    {
                        case "Latitude":
                        {
                            ReadDouble(reader, out latitude);
                            break;
                        }
                        case "Longitude":
                        {
                            ReadDouble(reader, out longitude);
                            break;
                        }
                        default:
                            throw new JsonException($"bad geo comment json format");
                    }
                }
                else if (reader.TokenType == JsonTokenType.EndObject)
                {
                    // For example, {"Latitude": 47.5} reaches this point with longitude still NaN
                    // and throws.
                    if (double.IsNaN(latitude) || double.IsNaN(longitude))
                    {
                        throw new JsonException($"missing json GeoPoint information");
                    }
                    return new LatLongPoint(new DegreeAngle(latitude), new DegreeAngle(longitude));
                }
            }

            throw new JsonException($"couldn't load GeoPoint");
        }

        public override void Write(
            Utf8JsonWriter writer,
            GeoPoint value,
            JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteNumber("Latitude", value.Latitude.Degrees);
            writer.WriteNumber("Longitude", value.Longitude.Degrees); 
            writer.WriteEndObject();
        }

        /// <summary>
        /// Requires the token after the property name to be a JSON number and returns it as a
        /// double; a quoted value such as "47.5" throws a JsonException with no message.
        /// </summary>
        internal static void ReadDouble (Utf8JsonReader reader, out double value)
        {
            reader.Read();
            if (reader.TokenType != JsonTokenType.Number)
            {
                throw new JsonException();
            }

            value = reader.GetDouble();
        }
    }
}
