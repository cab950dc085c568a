/*
 * Describes how one output image is made from up to two RGB source files and one NIR source file:
 * a type tag, a format number and a serialized conversion config, plus the file names and image
 * ids of those sources. The attribute binds ProcessSpecJsonConverter, so Serialize and Deserialize
 * go through it. Read starts from a new ProcessSpec, so missing properties keep the constructor
 * and initializer defaults.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using DalveRix.Logging;

namespace iXProcess.Export.SideCar
{
    [JsonConverter(typeof(ProcessSpecJsonConverter))]
    public class ProcessSpec
    {
        // Type
        public const string TypeNone = "";
        /// <summary>
        /// Values meant for Type. The converter stores Type as any string, so it does not check the
        /// value against these constants.
        /// </summary>
        public const string TypeSingleFile = "SingleFile";
        public const string TypeStitchTwo = "StitchTwo";
        public const string TypeStackTwo = "StackTwo";
        public const string TypeStackThree = "StackThree";

        /// <summary>
        /// The source names and ids default to empty strings, so an instance built in code never
        /// has null here.
        /// </summary>
        public string Nir0FileName { get; set; } = "";
        public string RGB0FileName { get; set; } = "";
        public string RGB1FileName { get; set; } = "";

        public string Nir0ImageId { get; set; } = "";
        public string RGB0ImageId { get; set; } = "";
        public string RGB1ImageId { get; set; } = "";

        /// <summary>
        /// Sets Type to the empty TypeNone and Format to 1. Read relies on these defaults for any
        /// property missing from the input.
        /// </summary>
        public ProcessSpec()
        {
            Type = TypeNone;
            Format = 1;
            ConvertConfigSerialized = "";
        }

        public string Serialize()
        {
            // No options are passed, so the output is compact, unlike the indented IIQFileList
            // output.
            return JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Returns null on any exception, after logging a warning. Callers must check for null.
        /// </summary>
        public static ProcessSpec Deserialize(string value)
        {
            try
            {
                return JsonSerializer.Deserialize<ProcessSpec>(value);
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Cannot deserialize ProcessSpec. Exception: {ex.Message}");
                return null;
            }
        }

        public string Type { get; set; }

        public int Format { get; set; }

        public string ConvertConfigSerialized { get; set; }
    }

    public class ProcessSpecJsonConverter : JsonConverter<ProcessSpec>
    {
        public override ProcessSpec Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Requires the reader on an opening brace and throws JsonException otherwise, which
            // Deserialize turns into a logged null.
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("bad process recipe json format");
            }

            var result = new ProcessSpec();

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var prop = reader.GetString();
                    reader.Read();
                    switch (prop)
                    {
                        case nameof(result.Type):
                            // Unlike the IIQFileList converters, these GetString calls have no
                            // empty-string fallback. For example, "RGB0FileName": null sets
                            // RGB0FileName to null, while a missing property leaves it as "".
                            result.Type = reader.GetString();
                            break;
                        case nameof(result.Format):
                            result.Format = reader.GetInt32();
                            break;
                        case nameof(result.ConvertConfigSerialized):
                            result.ConvertConfigSerialized = reader.GetString();
                            break;
                        case nameof(result.RGB0FileName):
                            result.RGB0FileName = reader.GetString();
                            break;
                        case nameof(result.RGB1FileName):
                            result.RGB1FileName = reader.GetString();
                            break;
                        case nameof(result.Nir0FileName):
                            result.Nir0FileName = reader.GetString();
                            break;
                        case nameof(result.RGB0ImageId):
                            result.RGB0ImageId = reader.GetString();
                            break;
                        case nameof(result.RGB1ImageId):
                            result.RGB1ImageId = reader.GetString();
                            break;
                        case nameof(result.Nir0ImageId):
                            result.Nir0ImageId = reader.GetString();
                            break;
                    }
                }
                else if (reader.TokenType == JsonTokenType.EndObject)
                {
                    // Nothing here reads nested objects, so the first end object after the start
                    // closes this spec.
                    return result;
                }
            }

            throw new JsonException("couldn't load ProcessSpec");
        }

        /// <summary>
        /// Writes every property in a fixed order. A null string property is written as a JSON null
        /// and reads back as null.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, ProcessSpec value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteString(nameof(value.Type), value.Type);
            writer.WriteNumber(nameof(value.Format), value.Format);
            writer.WriteString(nameof(value.ConvertConfigSerialized), value.ConvertConfigSerialized);
            writer.WriteString(nameof(value.RGB0FileName), value.RGB0FileName);
            writer.WriteString(nameof(value.RGB1FileName), value.RGB1FileName);
            writer.WriteString(nameof(value.Nir0FileName), value.Nir0FileName);
            writer.WriteString(nameof(value.RGB0ImageId), value.RGB0ImageId);
            writer.WriteString(nameof(value.RGB1ImageId), value.RGB1ImageId);
            writer.WriteString(nameof(value.Nir0ImageId), value.Nir0ImageId);
            writer.WriteEndObject();
        }
    }
}
