/*
 * Converts FootprintEdges to and from a JSON object of the four numbers A, B, C and D. Write
 * stores only these inputs. Read fills them by name and then runs Calculate, so everything else on
 * the object is produced from those four values rather than read from JSON.
 */
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.TerralensExtension;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelvaTo.JsonConverters
{
    internal class FootprintEdgesJsonConverter : JsonConverter<FootprintEdges>
    {
        public FootprintEdgesJsonConverter()
        {

        }
        public override FootprintEdges Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("Bad FootprintEdges json format");
            }

            // Edges absent from the JSON stay at the FootprintEdges defaults and still feed
            // Calculate.
            FootprintEdges fpEdges = new();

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
                        case "A":
                            // Names are case-sensitive: "a" is not read into A.
                            fpEdges.A = reader.GetDouble();
                            break;
                        case "B":
                            fpEdges.B = reader.GetDouble();
                            break;
                        case "C":
                            fpEdges.C = reader.GetDouble();
                            break;
                        case "D":
                            fpEdges.D = reader.GetDouble();
                            break;
                    }
                }
            }

            // must generate the rest of data after read
            fpEdges.Calculate();

            return fpEdges;
        }

        public override void Write(Utf8JsonWriter writer, FootprintEdges value, JsonSerializerOptions options)
        {
            if (value != null)
            {
                writer.WriteStartObject();

                // Uses the same four names that Read matches. WriteNumber throws ArgumentException
                // if any of the values is NaN or infinite.
                writer.WriteNumber("A", value.A);
                writer.WriteNumber("B", value.B);
                writer.WriteNumber("C", value.C);
                writer.WriteNumber("D", value.D);

                writer.WriteEndObject();
            }
        }
    }
}
