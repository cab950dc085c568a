/*
 * Maps the IncludedType enum to and from a JSON string holding the member name (Included, Excluded
 * or Mixed) instead of its number. Read and Write use the same three names, so a value written
 * here reads back unchanged.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

using static iXProcess.UiImageTree.FlightItem;

namespace iXProcess.JsonConverters;

internal class IncludedTypeJsonConverter : JsonConverter<IncludedType>
{
    public override IncludedType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A number, null or any other non-string token is rejected, so the enum's integer form is
        // never accepted.
        if (reader.TokenType != JsonTokenType.String)
        {
            throw new JsonException("bad FlightItem.IncludedType json format");
        }
        var includedTypeString = reader.GetString();

        // Matching is exact and case-sensitive, so "included" throws.
        var result = includedTypeString switch
        {
            "Included" => IncludedType.Included,
            "Excluded" => IncludedType.Excluded,
            "Mixed" => IncludedType.Mixed,
            _ => throw new JsonException("bad FlightItem.IncludedType json format"),
        };
        return result;
    }

    public override void Write(Utf8JsonWriter writer, IncludedType value, JsonSerializerOptions options)
    {
        switch (value)
        {
            case IncludedType.Included:
                writer.WriteStringValue("Included");
                break;
            case IncludedType.Excluded:
                writer.WriteStringValue("Excluded");
                break;
            case IncludedType.Mixed:
                writer.WriteStringValue("Mixed");
                break;
        }
    }

}
