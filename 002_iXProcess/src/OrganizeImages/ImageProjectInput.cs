/*
 * Gathers the folders, file paths and camera system configuration that describe an image project's
 * inputs. Every list and string starts empty rather than null, and JSON serialization goes through
 * the custom converter named on the class.
 */
using iXProcess.JsonConverters;
using VelvaTo.CameraSystem;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace iXProcess.OrganizeImages
{
    [JsonConverter(typeof(ImageProjectInputJsonConverter))]
    internal class ImageProjectInput
    {
        public List<string> ImageFolders { get; set; } = new();
        public string ProjectFile { get; set; } = string.Empty;
        public string FlightPlanFile { get; set; } = string.Empty;
        public string ImageLogFile { get; set; } = string.Empty;
        public List<string> MapFiles { get; set; } = new();
        public List<string> ImageFiles { get; set; } = new();
        public List<string> EOFiles { get; set; } = new();
        public CameraSystemConfiguration CameraSystemConfigurations { get; set; } = new();
    }
}
