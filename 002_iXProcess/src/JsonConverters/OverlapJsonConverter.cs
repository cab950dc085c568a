/*
 * Turns an Overlap, or its Sidelap subtype, into a flat JSON object and back. The constructor
 * builds a private options set that carries the polygon, point and status converters, and both
 * paths handle every nested value with it rather than with the caller's options. Read walks the
 * tokens into local variables that start at fixed defaults. At the object's own closing brace it
 * builds either a Sidelap or a plain Overlap from them. Write emits the same property names, adds
 * OverlapPolygons and Overlaps for a Sidelap, and ends with Status, which Read passes over.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using SolviZa;

using static iXProcess.ColorBalancing.MappingUtils;
using iXProcess.Project;

namespace iXProcess.JsonConverters;

internal class OverlapJsonConverter : JsonConverter<Overlap>
{
    /// <summary>
    /// Built once per converter instance and reused for every nested Serialize and Deserialize
    /// call, so GeoPolygon, GeoPoint and OverlapStatus values inside an Overlap go through these
    /// converters whatever options the caller passed.
    /// </summary>
    private readonly JsonSerializerOptions _options;

    public OverlapJsonConverter()
    {
        _options = new JsonSerializerOptions()
        {
            WriteIndented = true,
            Converters = {
                new GeoPolygonJsonConverter(),
                new GeoPointJsonConverter(),
                new OverlapStatusJsonConverter(),
            }
        };
    }

    public override Overlap Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The reader must sit on the object's opening brace, so a null or array token given for an
        // Overlap throws here.
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException($"bad ProjectData json format");
        }

        // Depth of this object's opening brace. Its matching closing brace is reported at the same
        // depth, while braces of deeper nested objects are not, which lets the loop below tell its
        // own end apart.
        var startDepth = reader.CurrentDepth;

        // Defaults for properties missing from the JSON are empty strings, zero and false, an
        // empty corner list, and null for the polygon, the normalized corner lists and the debug
        // text.
        var checkedCorners = new List<GeoPoint>();
        GeoPolygon? overlapPolygon = null;
        var fromImageId = "";
        var toImageId = "";
        var overlapScore = 0d;
        List<NormalizedPoint>? fromImageNormalizedCornerPoints = null;
        List<NormalizedPoint>? toImageNormalizedCornerPoints = null;
        var approved = false;
        string? debugInfo = null;
        var direction = "";
        var uniqueId = 0;
        var isSidelap = false;
        var isPanaOverlap = false;
        var panaAssignment = "";
        var fromImagePanaOverlapScores = "";
        var toImagePanaOverlapScores = "";
        // Sidelap properties
        var overlapPolygons = new List<GeoPolygon>();
        // This list and overlapPolygons are passed only to a Sidelap, so a plain Overlap built
        // below drops them even when the JSON holds them.
        var overlaps = new List<Overlap>();

        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                var propertyName = reader.GetString();
                // Moves from the property name to its value, so each case below starts on the
                // value token. The Deserialize calls consume the whole value up to its closing
                // token.
                reader.Read();


                switch (propertyName)
                {
                    case "UniqueId":
                        // GetInt32 throws if the value is not a JSON number that fits in an int,
                        // for example 3.5 or the quoted string "3".
                        uniqueId = reader.GetInt32();
                        break;
                    case "CheckedCorners":
                        // Lists and polygons go through _options, so the point and polygon
                        // converters apply to every element.
                        checkedCorners = JsonSerializer.Deserialize<List<GeoPoint>>(ref reader, _options)!;
                        break;
                    case "OverlapPolygon":
                        overlapPolygon = JsonSerializer.Deserialize<GeoPolygon>(ref reader, _options);
                        break;
                    case "FromImageId":
                        fromImageId = reader.GetString()!;
                        break;
                    case "ToImageId":
                        toImageId = reader.GetString()!;
                        break;
                    case "OverlapScore":
                        overlapScore = reader.GetDouble();
                        break;
                    case "FromImagePanaOverlapScores":
                        fromImagePanaOverlapScores = reader.GetString()!;
                        break;
                    case "ToImagePanaOverlapScores":
                        toImagePanaOverlapScores = reader.GetString()!;
                        break;
                    case "IsSidelap":
                        isSidelap = reader.GetBoolean();
                        break;
                    case "IsPanaOverlap":
                        isPanaOverlap = reader.GetBoolean();
                        break;
                    case "PanaAssignment":
                        panaAssignment = reader.GetString()!;
                        break;
                    case "FromImageNormalizedCornerPoints":
                        fromImageNormalizedCornerPoints = JsonSerializer.Deserialize<List<NormalizedPoint>>(ref reader, _options);
                        break;
                    case "ToImageNormalizedCornerPoints":
                        toImageNormalizedCornerPoints = JsonSerializer.Deserialize<List<NormalizedPoint>>(ref reader, _options);
                        break;
                    case "Approved":
                        approved = reader.GetBoolean();
                        break;
                    case "DebugInfo":
                        debugInfo = reader.GetString();
                        break;
                    case "Direction":
                        direction = reader.GetString()!;
                        break;
                    case "OverlapPolygons":
                        overlapPolygons = JsonSerializer.Deserialize<List<GeoPolygon>>(ref reader, _options)!;
                        break;
                    case "Overlaps":
                        overlaps = JsonSerializer.Deserialize<List<Overlap>>(ref reader, _options)!;
                        break;
                    // Unknown names, including the Status that Write emits, set nothing.
                    default:
                        break;
                }
            }
            else if (reader.TokenType == JsonTokenType.EndObject && reader.CurrentDepth == startDepth)
            {
                // A Sidelap is built only when IsSidelap is true and OverlapPolygon was absent or
                // null. With IsSidelap true and a polygon present, the result is a plain Overlap
                // whose IsSidelap is still true.
                if (isSidelap && overlapPolygon == null)
                {
                    // The cast tells the compiler which Sidelap constructor overload receives the
                    // null argument.
                    return new Sidelap((iXProcess.EventGroups.OverlapEventGroup)null)
                    {
                        UniqueId = uniqueId,
                        CheckedCorners = checkedCorners,
                        OverlapPolygon = overlapPolygon,
                        FromImageId = fromImageId,
                        ToImageId = toImageId,
                        OverlapScore = overlapScore,
                        FromImagePanaOverlapScores = fromImagePanaOverlapScores,
                        ToImagePanaOverlapScores = toImagePanaOverlapScores,
                        IsSidelap = isSidelap,
                        IsPanaOverlap = isPanaOverlap,
                        PanaAssignment = panaAssignment,
                        FromImageNormalizedCornerPoints = fromImageNormalizedCornerPoints,
                        ToImageNormalizedCornerPoints = toImageNormalizedCornerPoints,
                        Approved = approved,
                        DebugInfo = debugInfo,
                        Direction = direction,
                        OverlapPolygons = overlapPolygons,
                        Overlaps = overlaps,
                    };
                }
                // Plain Overlap, with the same fields as above except OverlapPolygons and
                // Overlaps.
                return new Overlap()
                {
                    UniqueId = uniqueId,
                    CheckedCorners = checkedCorners,
                    OverlapPolygon = overlapPolygon,
                    FromImageId = fromImageId,
                    ToImageId = toImageId,
                    OverlapScore = overlapScore,
                    FromImagePanaOverlapScores = fromImagePanaOverlapScores,
                    ToImagePanaOverlapScores = toImagePanaOverlapScores,
                    IsSidelap = isSidelap,
                    IsPanaOverlap = isPanaOverlap,
                    PanaAssignment = panaAssignment,
                    FromImageNormalizedCornerPoints = fromImageNormalizedCornerPoints,
                    ToImageNormalizedCornerPoints = toImageNormalizedCornerPoints,
                    Approved = approved,
                    DebugInfo = debugInfo,
                    Direction = direction
                };
            }
        }
        // Reached only when the input runs out before this object's closing brace.
        throw new JsonException("Couldn't load Overlap json");
    }

    /// <summary>
    /// Writes every property by name in a fixed order. Read matches by name, so it does not rely on
    /// that order.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, Overlap value, JsonSerializerOptions options)
    {
        // A Sidelap adds OverlapPolygons after OverlapPolygon and Overlaps after Direction.
        // Everything else matches the plain branch below.
        if (value is Sidelap sideLap)
        {
            writer.WriteStartObject();
            writer.WriteNumber("UniqueId", value.UniqueId);
            writer.WritePropertyName("CheckedCorners");
            // A null list or polygon is written as the JSON literal null and reads back as null.
            JsonSerializer.Serialize(writer, value.CheckedCorners, _options);
            writer.WritePropertyName("OverlapPolygon");
            JsonSerializer.Serialize(writer, value.OverlapPolygon, _options);
            writer.WritePropertyName("OverlapPolygons");
            JsonSerializer.Serialize(writer, sideLap.OverlapPolygons, _options);
            writer.WriteString("FromImageId", value.FromImageId);
            writer.WriteString("ToImageId", value.ToImageId);
            writer.WriteNumber("OverlapScore", value.OverlapScore);
            writer.WriteString("FromImagePanaOverlapScores", value.FromImagePanaOverlapScores);
            writer.WriteString("ToImagePanaOverlapScores", value.ToImagePanaOverlapScores);
            writer.WriteBoolean("IsSidelap", value.IsSidelap);
            writer.WriteBoolean("IsPanaOverlap", value.IsPanaOverlap);
            writer.WriteString("PanaAssignment", value.PanaAssignment);
            writer.WritePropertyName("FromImageNormalizedCornerPoints");
            JsonSerializer.Serialize(writer, value.FromImageNormalizedCornerPoints, _options);
            writer.WritePropertyName("ToImageNormalizedCornerPoints");
            JsonSerializer.Serialize(writer, value.ToImageNormalizedCornerPoints, _options);
            writer.WriteBoolean("Approved", value.Approved);
            // WriteString writes JSON null when DebugInfo is null, and Read stores that null back
            // because GetString returns null for a null token.
            writer.WriteString("DebugInfo", value.DebugInfo);
            writer.WriteString("Direction", value.Direction);
            writer.WritePropertyName("Overlaps");
            JsonSerializer.Serialize(writer, sideLap.Overlaps, _options);
            writer.WritePropertyName("Status");
            // Status goes through _options, so OverlapStatusJsonConverter writes it as a name such
            // as "Approved".
            JsonSerializer.Serialize(writer, value.Status, _options);
            writer.WriteEndObject();
            // Returning here keeps the plain-Overlap writer below from writing a second object.
            return;
        }

        writer.WriteStartObject();
        writer.WriteNumber("UniqueId", value.UniqueId);
        writer.WritePropertyName("CheckedCorners");
        JsonSerializer.Serialize(writer, value.CheckedCorners, _options);
        writer.WritePropertyName("OverlapPolygon");
        JsonSerializer.Serialize(writer, value.OverlapPolygon, _options);
        writer.WriteString("FromImageId", value.FromImageId);
        writer.WriteString("ToImageId", value.ToImageId);
        writer.WriteNumber("OverlapScore", value.OverlapScore);
        writer.WriteString("FromImagePanaOverlapScores", value.FromImagePanaOverlapScores);
        writer.WriteString("ToImagePanaOverlapScores", value.ToImagePanaOverlapScores);
        writer.WriteBoolean("IsSidelap", value.IsSidelap);
        writer.WriteBoolean("IsPanaOverlap", value.IsPanaOverlap);
        writer.WriteString("PanaAssignment", value.PanaAssignment);
        writer.WritePropertyName("FromImageNormalizedCornerPoints");
        JsonSerializer.Serialize(writer, value.FromImageNormalizedCornerPoints, _options);
        writer.WritePropertyName("ToImageNormalizedCornerPoints");
        JsonSerializer.Serialize(writer, value.ToImageNormalizedCornerPoints, _options);
        writer.WriteBoolean("Approved", value.Approved);
        writer.WriteString("DebugInfo", value.DebugInfo);
        writer.WriteString("Direction", value.Direction);
        writer.WritePropertyName("Status");
        JsonSerializer.Serialize(writer, value.Status, _options);
        writer.WriteEndObject();
    }

}
