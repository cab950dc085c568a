using System.Collections.Generic;

namespace ObvoNo.Model.ImageLog;

/// <summary>
/// A JSON image log document: {"Type":"ImageLog","Format":1,"Images":[...]}. ImageLogValidator
/// reads its property names.
/// </summary>
public class ImageLogFile
{
    public string Type { get; set; } = "ImageLog";
    public int Format { get; set; } = 1;
    public List<ImageLogEntry> Images { get; set; } = new();
}
