/*
 * Reads and writes EoFormat as JSON by hand, storing Columns as an array of name and index objects
 * instead of a JSON object. Read accepts both lowercase and capitalised property names, so files
 * using either spelling load. Write emits capitalised top-level names and lowercase column keys.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace iXProcess.ImportFormats
{
    internal class EoFormatJsonConverter : JsonConverter<EoFormat>
    {
        public override EoFormat Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException("Expected StartObject token");

            // Members absent from the JSON keep their defaults, for example Version stays 1 and
            // Columns stays empty, and the result is never a factory format.
            var eoFormat = new EoFormat(false);

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                    return eoFormat;

                if (reader.TokenType != JsonTokenType.PropertyName)
                    throw new JsonException("Expected PropertyName token");

                string? propertyName = reader.GetString();
                // Moves from the property name onto its value, so each case below starts on the
                // value token.
                if (!reader.Read())
                    throw new JsonException("Unexpected end of JSON");

                switch (propertyName)
                {
                    case "version":
                    case "Version":
                        // A JSON null version becomes 0, not the default 1.
                        eoFormat.Version = reader.TokenType != JsonTokenType.Null ? reader.GetInt32() : 0;
                        break;

                    case "name":
                    case "Name":
                        eoFormat.Name = reader.TokenType != JsonTokenType.Null ? reader.GetString() : null;
                        break;

                    case "columns":
                    case "Columns":
                        if (reader.TokenType != JsonTokenType.StartArray)
                            throw new JsonException("Expected StartArray for 'columns'.");

                        var columns = new Dictionary<string, int>();

                        // Each array element must be an object; for example
                        // [{"name":"Roll","index":5}] maps Roll to 5.
                        while (reader.Read())
                        {
                            if (reader.TokenType == JsonTokenType.EndArray)
                                break;

                            if (reader.TokenType != JsonTokenType.StartObject)
                                throw new JsonException("Expected StartObject inside 'columns' array.");

                            string? colName = null;
                            // An object without an index maps its name to 0.
                            int colIndex = 0;

                            while (reader.Read())
                            {
                                if (reader.TokenType == JsonTokenType.EndObject)
                                    break;

                                if (reader.TokenType != JsonTokenType.PropertyName)
                                    throw new JsonException("Expected PropertyName inside column object.");

                                string? colProp = reader.GetString();
                                if (!reader.Read())
                                    throw new JsonException("Unexpected end of JSON inside column object.");

                                switch (colProp)
                                {
                                    case "name":
                                        colName = reader.GetString();
                                        break;
                                    case "index":
                                        colIndex = reader.GetInt32();
                                        break;
                                    default:
                                        // Unknown column keys are skipped whole, including nested
                                        // objects or arrays.
                                        reader.Skip();
                                        break;
                                }
                            }

                            // Entries with a missing or empty name are dropped, and a repeated
                            // name keeps the index from its last occurrence.
                            if (!string.IsNullOrEmpty(colName))
                                columns[colName] = colIndex;
                        }

                        eoFormat.Columns = columns;
                        break;

                    // Unknown top-level properties are skipped, so extra data in a file does not
                    // stop loading.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Reached only when the input runs out before the closing brace; the partly filled
            // format is returned as is.
            return eoFormat;
        }

        public override void Write(Utf8JsonWriter writer, EoFormat value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            writer.WriteNumber("Version", value.Version);
            writer.WriteString("Name", value.Name);

            writer.WritePropertyName("Columns");
            writer.WriteStartArray();
            // Dictionary order decides the array order. Read does not depend on it, since it
            // rebuilds the map by name.
            foreach (KeyValuePair<string, int> kvp in value.Columns)
            {
                writer.WriteStartObject();
                writer.WriteString("name", kvp.Key);
                writer.WriteNumber("index", kvp.Value);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }
    }
}
