/*
 * Converts GeoComment to and from a JSON object with Id, Title, Comment, GeoPoints and Color. Read
 * collects values into locals and constructs the comment at the closing brace, rejecting any
 * object that did not supply an Id. Point lists and the color go through a private options
 * instance that carries GeoPointListConverter. Each point is therefore read and written as a
 * Latitude/Longitude object by GeoPointJsonConverter, regardless of the caller's options.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Media;
using iXProcess.Project;
using SolviZa;
using Color = System.Windows.Media.Color;

namespace iXProcess.JsonConverters
{
    class GeoCommentJsonConverter : JsonConverter<GeoComment>
    {
        readonly JsonSerializerOptions _options;

        public GeoCommentJsonConverter()
        {
            _options = new JsonSerializerOptions
            {
                WriteIndented = true, Converters = {
                new GeoPointListConverter()
                 }
            };
        }

        public override GeoComment Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"bad geo comment json format");
            }

            int id = -1;
            string title = "";
            string comment = "";
            List<GeoPoint> points = null;
            // This is the color used when the JSON has no Color property; the default struct has
            // every channel at zero.
            Color color = new Color();
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    switch (propertyName)
                    {
                        case "Id":
                            reader.Read();
                            id = reader.GetInt32();
                            break;
                        case "Title":
                            reader.Read();
                            title = reader.GetString();
                            break;
                        case "Comment":
                            reader.Read();
                            comment = reader.GetString();
                            break;
                        case "GeoPoints":
                            reader.Read();
                            // Deserialize must start on the array token, which the Read above
                            // reaches; it leaves the reader on the closing bracket.
                            points = JsonSerializer.Deserialize<List<GeoPoint>>(ref reader, _options);
                            break;
                        case "Color":
                            // There is no Read first here: given a reader on a property name,
                            // JsonSerializer.Deserialize advances to the value itself, so this
                            // case works without the step the other cases take.
                            color = JsonSerializer.Deserialize<Color>(ref reader, _options);
                            break;
                    }

                }
                else if (reader.TokenType == JsonTokenType.EndObject)
                {
                    // -1 is the starting value of the local, so this fires when no Id property was
                    // present and also when the JSON itself held -1.
                    if (id == -1)
                    {
                        throw new JsonException($"missing geo comment id");
                    }
                    return new GeoComment(id, points){Title = title, Comment = comment, Color = color};
                }
            }

            throw new JsonException($"couldn't load geo comment");
        }

        public override void Write(Utf8JsonWriter writer, GeoComment value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteNumber("Id", value.Id);
            writer.WriteString("Title", value.Title);
            writer.WriteString("Comment", value.Comment);
            writer.WritePropertyName("GeoPoints");
            JsonSerializer.Serialize(writer, value.GeoPoints, _options);
            writer.WritePropertyName("Color");
            JsonSerializer.Serialize(writer,value.Color, _options);
            writer.WriteEndObject();
        }
    }
}
