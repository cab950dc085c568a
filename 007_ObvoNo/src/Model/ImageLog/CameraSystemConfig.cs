/*
 * Defines the data shape of a camera setup and writes it to a JSON file. `CameraSystem` holds a
 * name and a list of `Camera` records. `CameraSystemSerializer.Serialize` turns that whole object
 * into JSON with default System.Text.Json settings, writes it to the given path and returns the
 * same text.
 */
using System.Collections.Generic;
using System.Text.Json;
using DalveRix.Logging;

namespace ObvoNo.Model.ImageLog;

public class CameraSystem
{
    public string?        Name    { get; set; }
    public List<Camera>?   Cameras { get; set; }
}

public class Camera
{
    public long                                  Id                     { get; set; }
    public string?                                Name                   { get; set; }
    public VelvaTo.CameraSystem.CameraPosition Position               { get; set; }
    public VelvaTo.CameraSystem.CameraColor    ColorType              { get; set; }
    public object?                                HwCameraConfiguration  { get; set; }
    public VelvaTo.CameraSystem.CameraOrientation Orientation         { get; set; }
    public double                                 Yaw                    { get; set; }
    public double                                 Pitch                  { get; set; }
    public double                                 Roll                   { get; set; }
    /// <summary>
    /// Keeps the serial number out of the written JSON, so it is not present when the file is read
    /// back.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    internal string?                              CameraSerialNo         { get; set; }
}

public static class CameraSystemSerializer
{
    public static string Serialize(string logName, CameraSystem cameraSystem)
    {
        string jsonText = "";

        // With no camera list, nothing is written to disk and the caller gets an empty string
        // rather than a JSON document.
        if (cameraSystem.Cameras == null)
        {
            Logger.LogInformation("No Camera objects!");
            return jsonText;
        }
            
        // A null options argument means default serializer settings: compact output with property
        // names as declared.
        jsonText = JsonSerializer.Serialize(cameraSystem, options: null);
        System.IO.File.WriteAllText(logName, jsonText);
        return jsonText;
    }
}
