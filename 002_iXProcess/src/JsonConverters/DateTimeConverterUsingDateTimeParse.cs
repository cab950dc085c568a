using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace iXProcess.JsonConverters;

/// <summary>
/// A DateTime converter for use by System.Text.Json.
/// This DateTimeConverter plays better with ISO date strings produced by 
/// the DateTime.ToString() method than the built in DateTimeConverter.
/// </summary>
public class DateTimeConverterUsingDateTimeParse : JsonConverter<DateTime>
{
    /// <summary>
    /// Reader override
    /// </summary>
    /// <param name="reader">JsonReader</param>
    /// <param name="typeToConvert">The Type to conver to...should be DateTime!</param>
    /// <param name="options">JsonSerializerOptions</param>
    /// <returns></returns>
    public override DateTime Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // Any target type other than DateTime is rejected with a JsonException.
        if (typeToConvert != typeof(DateTime)) throw new JsonException("bad image job json format");

        // A JSON null becomes "", which DateTime.Parse rejects. Parsing follows the current
        // culture, so text written under another culture may fail or read differently.
        return DateTime.Parse(reader.GetString() ?? string.Empty);
    }



    
    public override void Write(
        Utf8JsonWriter writer,
        DateTime value,
        JsonSerializerOptions options)
    {
        // The current culture's general format is used, which drops fractional seconds and the
        // DateTimeKind.
        writer.WriteStringValue(value.ToString());
    }   
}
