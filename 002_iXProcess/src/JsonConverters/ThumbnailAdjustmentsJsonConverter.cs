/*
 * Converts ThumbnailAdjustments to and from JSON. It writes only the parts the value reports as
 * present and rebuilds a value from whatever parts are found. The 3 by 3 Levels matrix is stored
 * as a flat array of nine numbers in row order.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using iXProcess.Project;
using SolviZa;

namespace iXProcess.JsonConverters;

internal class ThumbnailAdjustmentsJsonConverter : JsonConverter<ThumbnailAdjustments>
{
    public ThumbnailAdjustmentsJsonConverter()
    {
    }

    public override ThumbnailAdjustments Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("bad ThumbnailAdjustments json format");
        }

        // Set by any recognized property, so an object with none of them, such as {}, reads as
        // null.
        bool found = false;
        
        // Gain defaults to 1 when it is absent, and the arrays stay null.
        var gain = 1d;
        double[]? coefficientsX = null;
        double[]? coefficientsY = null;
        float[,]? levels = null;

        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                var propertyName = reader.GetString();
                switch (propertyName)
                {
                    case nameof(ThumbnailAdjustments.Gain):
                        // Gain reads its value explicitly. The Deserialize calls below start from
                        // the property name, which the serializer steps past on its own.
                        reader.Read();
                        gain = reader.GetDouble();
                        found = true;
                        break;
                    case nameof(ThumbnailAdjustments.CoefficientsX):
                        coefficientsX = JsonSerializer.Deserialize<double[]>(ref reader, options);
                        found = true;
                        break;
                    case nameof(ThumbnailAdjustments.CoefficientsY):
                        coefficientsY = JsonSerializer.Deserialize<double[]>(ref reader, options);
                        found = true;
                        break;
                    case nameof(ThumbnailAdjustments.Levels):
                        var flats = JsonSerializer.Deserialize<float[]?>(ref reader, options);
                        // Any count other than nine leaves Levels null, yet the property still
                        // counts as found.
                        if (flats is not null && flats.Length == 9)
                        {
                            levels = new float[3, 3];
                            for (var i = 0; i < 9; i++)
                            {
                                // Row-major unflattening: i = 5 goes to row 1, column 2.
                                levels[i / 3, i % 3] = flats[i];
                            }
                        }

                        found = true;
                        break;
                }
            }
            else if (reader.TokenType == JsonTokenType.EndObject)
            {
                // Stops at the object's own closing brace. Nested arrays are fully consumed by
                // Deserialize, and the next Read steps past their end tokens.
                break;
            }
        }

        if (!found)
        {
            return null;
        }
        
        return new ThumbnailAdjustments(0, gain, coefficientsX, coefficientsY, levels);
    }

    /// <summary>
    /// Each part is written only when its Has flag is set, so a value with no parts writes {},
    /// which Read turns back into null.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, ThumbnailAdjustments value, JsonSerializerOptions options)
    {
        if (value != null)
        {
            writer.WriteStartObject();


            if (value.HasGain)
            {
                writer.WriteNumber(nameof(ThumbnailAdjustments.Gain), value.Gain);
            }

            if (value.HasCoefficientsX)
            {
                writer.WritePropertyName(nameof(ThumbnailAdjustments.CoefficientsX));
                JsonSerializer.Serialize(writer, value.CoefficientsX, options);
            }
            
            if (value.HasCoefficientsY)
            {
                writer.WritePropertyName(nameof(ThumbnailAdjustments.CoefficientsY));
                JsonSerializer.Serialize(writer, value.CoefficientsY, options);
            }
            
            if (value.HasLevels)
            {
                var flats = new float[9];
                for (var i = 0; i < 9; i++)
                {
                    // Mirrors Read's mapping: Levels[r, c] goes to index r * 3 + c.
                    flats[i] = value.Levels[i / 3, i % 3];
                }

                writer.WritePropertyName(nameof(ThumbnailAdjustments.Levels));
                JsonSerializer.Serialize(writer, flats, options);
            }
            writer.WriteEndObject();
        }
    }
}
