/*
 * Maps OverlapStatus to and from its member name as a JSON string. Read accepts exactly five
 * case-sensitive names and throws JsonException for anything else, including non-string tokens.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

using iXProcess.Project;

namespace iXProcess.JsonConverters;

internal class OverlapStatusJsonConverter : JsonConverter<OverlapStatus>
{
    public override OverlapStatus Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.String)
        {
            throw new JsonException("bad OverlapStatus json format");
        }
        var includedTypeString = reader.GetString();

        // "Undefined" is accepted on read, so the values that Write maps to Undefined below still
        // load.
        var result = includedTypeString switch
        {
            "NoOverlap" => OverlapStatus.NoOverlap,
            "BelowTolerance" => OverlapStatus.BelowTolerance,
            "AboveTolerance" => OverlapStatus.AboveTolerance,
            "Approved" => OverlapStatus.Approved,
            "Undefined" => OverlapStatus.Undefined,
            _ => throw new JsonException("bad OverlapStatus json format"),
        };
        return result;
    }

    public override void Write(Utf8JsonWriter writer, OverlapStatus value, JsonSerializerOptions options)
    {
        switch (value)
        {
            case OverlapStatus.NoOverlap:
                writer.WriteStringValue("NoOverlap");
                break;
            case OverlapStatus.BelowTolerance:
                writer.WriteStringValue("BelowTolerance");
                break;
            case OverlapStatus.AboveTolerance:
                writer.WriteStringValue("AboveTolerance");
                break;
            case OverlapStatus.Approved:
                writer.WriteStringValue("Approved");
                break;
            // Undefined, and any value that matches none of the four cases above, is written as
            // "Undefined". Such a value therefore reads back as Undefined rather than as its
            // original number.
            default:
                writer.WriteStringValue("Undefined");
                break;
        }
    }

}
