/*
 * Converts ColorBalanceJob to and from a JSON object. Scalar members are read and written
 * directly. ImageIds, a string list, and ImageParameters, a dictionary of ColorBalanceImageData
 * keyed by string, are handed to JsonSerializer with the caller's options, so any converters the
 * caller registered apply to those nested values. Read matches properties by name and so accepts
 * them in any order, including the order Write produces, where both collections come after the
 * scalars.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using iXProcess.ColorBalancing;


namespace iXProcess.JsonConverters
{
    class ColorBalanceJobJsonConverter : JsonConverter<ColorBalanceJob>
    {
        readonly JsonSerializerOptions _options;

        public ColorBalanceJobJsonConverter()
        {
            _options = new JsonSerializerOptions
            {
                WriteIndented = true
            };
        }

        public override ColorBalanceJob Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"bad image job json format");
            }

            var job = new ColorBalanceJob();
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    // Moves onto the value. The collection cases depend on this step, because
                    // JsonSerializer.Deserialize must start on the opening array or object token;
                    // it leaves the reader on the matching closing token, and the loop then steps
                    // past it.
                    reader.Read();
                    switch (propertyName)
                    {
                        case nameof(job.Name):
                            job.Name = reader.GetString();
                            break;
                        case nameof(job.IgnoreBrightPixels):
                            job.IgnoreBrightPixels = reader.GetBoolean();
                            break;
                        case nameof(job.ImageIds):
                            job.ImageIds = JsonSerializer.Deserialize<System.Collections.Generic.List<string>>(ref reader, options);
                            break;
                        case nameof(job.PreviewPath):
                            job.PreviewPath = reader.GetString();
                            break;
                        case nameof(job.UseDebug):
                            job.UseDebug = reader.GetBoolean();
                            break;
                        case nameof(job.ImageParameters):
                            job.ImageParameters = 
                            JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, ColorBalanceImageData>> (ref reader, options);
                            break;
                        case nameof(job.UseFullBitDepth):
                            job.UseFullBitDepth = reader.GetBoolean();
                            break;
                    }

                }
                else if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return job;
                }
            }

            throw new JsonException($"couldn't load image job");
        }

        public override void Write(Utf8JsonWriter writer, ColorBalanceJob value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            
            writer.WriteString(nameof(value.Name), value.Name);
            writer.WriteBoolean(nameof(value.IgnoreBrightPixels), value.IgnoreBrightPixels);
            // WriteString emits JSON null when PreviewPath is null, and GetString in Read turns
            // that back into null.
            writer.WriteString(nameof(value.PreviewPath), value.PreviewPath);
            writer.WriteBoolean(nameof(value.UseDebug), value.UseDebug);
            writer.WriteBoolean(nameof(value.UseFullBitDepth), value.UseFullBitDepth);
            
            // The collections are written last and through the caller's options, the same options
            // Read uses for them, so both directions use matching converters.
            writer.WritePropertyName(nameof(value.ImageIds));
            JsonSerializer.Serialize(writer, value.ImageIds, options);

            writer.WritePropertyName(nameof(value.ImageParameters));
            JsonSerializer.Serialize(writer, value.ImageParameters, options);
            
            writer.WriteEndObject();
        }
    }
}
