/*
 * Reads and writes LogEntry objects as JSON by hand, one property at a time. Read walks the tokens
 * of a single object and fills a fresh LogEntry, while Write emits the six properties in a fixed
 * order. Both pass the Entry, Severity and Time values through a private options instance that
 * carries a date-time converter. They do not use the options the caller supplies, so how the
 * caller configured the serializer does not change how time is handled.
 */
using DalveRix.Logging;
using iXProcess.JsonConverters;
using P1WindowsFoundation.ProjectLog;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace P1WindowsFoundation.JsonConverters;

/// <summary>
/// Custom reader/writer for LogEntry json
/// </summary>
class LogEntryJsonConverter : JsonConverter<LogEntry>
{
    /// <summary>
    /// Private options used only for the nested Entry, Severity and Time values. They are kept
    /// separate from the options passed into Read and Write.
    /// </summary>
    private readonly JsonSerializerOptions _options;
    public LogEntryJsonConverter()
    {
        _options = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters = {
                    new DateTimeConverterUsingDateTimeParse()
                }
        };
    }

    public override LogEntry Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // The reader must be positioned on the object's opening brace, and any other token is
        // rejected.
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("bad LogEntry json format");
        }

        // Starting from a default entry means any property absent from the JSON keeps its default;
        // for example, Time keeps the moment this object was constructed.
        LogEntry logEntry = new LogEntry();

        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
            {
                break;
            }

            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                string propertyName = reader.GetString();

                // Advance from the property name to its value token before reading the value.
                reader.Read();
                switch (propertyName)
                {
                    case "Title":
                        logEntry.Title = reader.GetString();
                        break;

                    case "Src":
                        logEntry.Src = reader.GetString();
                        break;

                    case "Entry":
                        logEntry.Entry = JsonSerializer.Deserialize<LogEntry.EntryType>(ref reader, _options);
                        break;

                    case "Severity":
                        logEntry.Severity = JsonSerializer.Deserialize<LogEntry.SeverityType>(ref reader, _options);
                        break;

                    case "Time":
                        logEntry.Time = JsonSerializer.Deserialize<DateTime>(ref reader, _options);
                        break;

                    case "Notes":
                        logEntry.Notes = reader.GetString();
                        break;
                    // An unknown property name is logged as a warning instead of failing the whole
                    // read.
                    default:
                        Logger.LogWarning("Could not read " + propertyName + " in LogEntryJsonConverter");
                        break;
                }
            }
        }

        return logEntry;
    }

    public override void Write(
        Utf8JsonWriter writer,
        LogEntry value,
        JsonSerializerOptions options)
    {
        // The property names written here are the same ones Read switches on, so output from Write
        // can be read back by Read.
        writer.WriteStartObject();
        writer.WriteString("Title", value.Title);
        writer.WriteString("Src", value.Src);

        writer.WritePropertyName("Entry");
        JsonSerializer.Serialize(writer, value.Entry, _options);

        writer.WritePropertyName("Severity");
        JsonSerializer.Serialize(writer, value.Severity, _options);

        writer.WritePropertyName("Time");
        JsonSerializer.Serialize(writer, value.Time, _options);

        writer.WriteString("Notes", value.Notes);
        writer.WriteEndObject();
    }
}
