/*
 * Maps the ProjectType enum to and from a JSON string. Reading accepts only the two known names,
 * and writing always produces one of them.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using iXProcess.Project;

namespace iXProcess.JsonConverters
{
    class ProjectTypeJsonConverter : JsonConverter<ProjectType>
    {
        public override ProjectType Read(ref Utf8JsonReader reader,
           Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.String)
                throw new JsonException("bad ProjectType json format");

            string targetType = reader.GetString();
            // Matching is exact and case-sensitive. "imageProject", an unknown name, a number or
            // null all throw.
            switch (targetType)
            {
                case "StandardProject":
                    return ProjectType.StandardProject;
                case "ImageProject":
                    return ProjectType.ImageProject;
                default:
                    throw new JsonException("bad ProjectType json format");
            }
        }

        public override void Write(
            Utf8JsonWriter writer,
            ProjectType value,
            JsonSerializerOptions options)
        {
            switch (value)
            {
                case ProjectType.StandardProject:
                    writer.WriteStringValue("StandardProject");
                    break;
                case ProjectType.ImageProject:
                    writer.WriteStringValue("ImageProject");
                    break;
                // Any other enum value, such as a cast integer with no defined member, is written
                // as StandardProject. Reading it back then gives StandardProject rather than
                // failing.
                default:
                    writer.WriteStringValue("StandardProject");
                    break;
            }
        }
    }
}
