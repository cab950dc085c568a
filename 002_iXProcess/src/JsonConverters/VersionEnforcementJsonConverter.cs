/*
 * Maps ProjectData.VersionEnforcement to and from a JSON string with fixed names.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using iXProcess.Project;

namespace iXProcess.JsonConverters;

internal class VersionEnforcementJsonConverter : JsonConverter<ProjectData.VersionEnforcement>
{
    public override ProjectData.VersionEnforcement Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Only a JSON string is accepted, and it must match one of the names below exactly,
        // including case, or the load fails.
        if (reader.TokenType != JsonTokenType.String)
        {
            throw new JsonException("bad VersionEnforcement json format");
        }

        var enforcement = reader.GetString();
        
        // For example, "version" in lowercase matches nothing and throws.
        return enforcement switch
        {
            "VersionAndBuild" => ProjectData.VersionEnforcement.VersionAndBuild,
            "Version" => ProjectData.VersionEnforcement.Version,
            "None" => ProjectData.VersionEnforcement.None,
            var _ => throw new JsonException("bad VersionEnforcement json format"),
        };
    }

    public override void Write(Utf8JsonWriter writer, ProjectData.VersionEnforcement value,
        JsonSerializerOptions options)
    {
        // Any value other than VersionAndBuild and Version is written as "None", so Read returns
        // None for it.
        switch (value)
        {
            case ProjectData.VersionEnforcement.VersionAndBuild:
                writer.WriteStringValue("VersionAndBuild");
                break;
            case ProjectData.VersionEnforcement.Version:
                writer.WriteStringValue("Version");
                break;
            case ProjectData.VersionEnforcement.None:
            default:
                writer.WriteStringValue("None");
                break;
        }
    }
}
