using System.Text.Json.Serialization;
using iXProcess.JsonConverters;

namespace iXProcess.Project
{
    /// <summary>
    /// Kind of project: a flight project built from flight logs, or an image project built from
    /// image folders and coordinate (EO) files. Stored by name (ProjectTypeJsonConverter).
    /// </summary>
    [JsonConverter(typeof(ProjectTypeJsonConverter))]
    public enum ProjectType
    {
        StandardProject,
        ImageProject,
    }
}
