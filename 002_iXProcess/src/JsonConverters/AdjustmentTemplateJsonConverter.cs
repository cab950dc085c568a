/*
 * Converts AdjustmentTemplate to and from a flat JSON object with four properties named after the
 * template's members. Read walks tokens from the opening brace, fills a fresh template by property
 * name and returns at the first closing brace. Write emits the same four names in a fixed order,
 * so its output read back restores all four values. The converter also keeps the last format
 * string it read in a field that lasts as long as the converter instance.
 */
using System;
using iXProcess.ImageAdjustment;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace iXProcess.JsonConverters
{
    class AdjustmentTemplateJsonConverter : JsonConverter<AdjustmentTemplate>
    {
        /// <summary>
        /// Starts at "-1" and is overwritten by each template read through this instance, so it
        /// holds only the format from the most recent Read.
        /// </summary>
        string _format = "-1";

        public override AdjustmentTemplate Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"bad adjustment template json format");
            }

            var pAdjustment = new AdjustmentTemplate();
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    // Moves from the property name onto its value so each case below can read the
                    // value token directly; property names not listed in the switch set nothing.
                    reader.Read();
                    switch (propertyName)
                    {
                        case nameof(AdjustmentTemplate.AdjustmentTemplateFormat):
                            _format = reader.GetString();
                            pAdjustment.AdjustmentTemplateFormat = _format;
                            break;
                        case nameof(AdjustmentTemplate.Name):
                            pAdjustment.Name = reader.GetString();
                            break;
                        case nameof(AdjustmentTemplate.ConvertConfigSerialized):
                            pAdjustment.ConvertConfigSerialized = reader.GetString();
                            break;
                        case nameof(AdjustmentTemplate.IsFactoryTemplate):
                            // GetBoolean accepts only a true or false token and throws
                            // InvalidOperationException for anything else, such as the quoted
                            // string "true".
                            pAdjustment.IsFactoryTemplate = reader.GetBoolean();
                            break;
                    }

                }
                else if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return pAdjustment;
                }
            }

            // Reached only when the input runs out before the object's closing brace.
            throw new JsonException($"couldn't load adjustments template");
        }

        public override void Write(Utf8JsonWriter writer, AdjustmentTemplate value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteString(nameof(AdjustmentTemplate.AdjustmentTemplateFormat), value.AdjustmentTemplateFormat);
            writer.WriteString(nameof(AdjustmentTemplate.Name), value.Name);
            writer.WriteString(nameof(AdjustmentTemplate.ConvertConfigSerialized), value.ConvertConfigSerialized);
            writer.WriteBoolean(nameof(AdjustmentTemplate.IsFactoryTemplate), value.IsFactoryTemplate);
            writer.WriteEndObject();
        }
    }
}
