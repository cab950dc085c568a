/*
 * Describes one import column layout: a display name and a map from column name to column
 * position. Only Version, Name and Columns go to JSON; the other members exist only in memory.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace iXProcess.ImportFormats;

[JsonConverter(typeof(EoFormatJsonConverter))]
public class EoFormat
{
    public int   Version { get; set; } = 1;
    
    private static int _counter = 0;
    
    public  string?  Name    { get; set; }
    public  Dictionary<string, int> Columns { get; set; } = new();
    [JsonIgnore]
    public int Id { get; } = _counter++;
    [JsonIgnore]
    public string  FileName { get; set; } = String.Empty;
    
    public EoFormat(bool isFactory = false)
    {
        IsFactory = isFactory;
    }

    [JsonIgnore]
    public bool IsFactory { get;}
    [JsonIgnore]
    public bool ReadFromHeadLine { get; set; }
}
