using System.IO;
using System.Text.Json;

namespace iXProcess.Project
{
    /// <summary>
    /// Reads and writes project files as indented JSON through ProjectDataJsonConverter.
    /// </summary>
    internal static class ProjectDataSerializer
    {
        private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

        /// <summary>Reads the project file at path; throws when it is missing or not a project.</summary>
        public static ProjectData Read(string path)
        {
            return JsonSerializer.Deserialize<ProjectData>(File.ReadAllText(path), Options)
                   ?? throw new JsonException("empty project file " + path);
        }

        /// <summary>Writes the project to path; false when it could not be written.</summary>
        public static bool Write(string path, ProjectData data)
        {
            try
            {
                File.WriteAllText(path, ToJson(data));
                return true;
            }
            catch (Exception e)
            {
                DalveRix.Logging.Logger.LogError(e, $"Could not write project file {path}");
                return false;
            }
        }

        internal static string ToJson(ProjectData data) => JsonSerializer.Serialize(data, Options);
    }
}
