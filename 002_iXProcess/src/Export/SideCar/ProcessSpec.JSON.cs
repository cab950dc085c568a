/*
 * Defines the sidecar document that lists the captured IIQ source files for each capture point and
 * the output files made from them, and reads and writes it as JSON through hand-written
 * converters. Each model class is bound to its converter by an attribute, so IIQFileList.Serialize
 * and Deserialize go through IIQFileListJsonConverter. That converter hands nested lists back to
 * JsonSerializer with the same options, which reach the CapturePoint, OutputFile and IIQFile
 * converters. Every Read starts from a new instance, so a property missing from the input keeps
 * its initializer default. On-disk names come from nameof, so renaming a C# property changes the
 * file format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using DalveRix.Logging;

namespace iXProcess.Export.SideCar
{
    /// <summary>
    /// Root of the sidecar document. Because of the attribute, every JsonSerializer call for this
    /// type, including Serialize and Deserialize below, uses IIQFileListJsonConverter rather than
    /// reflection.
    /// </summary>
    [JsonConverter(typeof(IIQFileListJsonConverter))]
    public class IIQFileList
    {
        /// <summary>
        /// Defaults to 1, so a document without a Format property reads back as format 1.
        /// </summary>
        public int Format { get; set; } = 1;
        public string iXProcessVersion { get; set; } = string.Empty;
        public bool IsPasPana { get; set; } = false;
        public bool IsStitchingImagesLeveled { get; set; } = false;
        /// <summary>
        /// Both lists start empty rather than null. Read also turns a JSON null list into an empty
        /// list, so code holding a freshly read instance can iterate them without a null check.
        /// </summary>
        public List<CapturePoint> CapturePoints { get; set; } = new List<CapturePoint>();

        public List<OutputFile> OutputFiles { get; set; } = new List<OutputFile>();

        public string Serialize()
        {
            // The same options object flows into the converter and on to each nested Serialize
            // call, so the whole tree, not just the root, is written indented.
            var jso = new JsonSerializerOptions {WriteIndented = true};

            return JsonSerializer.Serialize(this, jso);
        }

        /// <summary>
        /// Returns null instead of throwing. Any exception, including a JsonException from the
        /// converters or an InvalidOperationException when a value has the wrong token type, is
        /// logged as a warning and swallowed, so callers must check for null.
        /// </summary>
        public static IIQFileList Deserialize(string value)
        {
            try
            {
                return JsonSerializer.Deserialize<IIQFileList>(value);

            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Cannot deserialize IIQFileList. Exception: {ex.Message}");
                return null;
            }
        }
    }

    /// <summary>
    /// One capture event, identified by Line and Number, with the IIQ files recorded for it.
    /// OutputFile refers back to it through CapturePointLine and CapturePointNumber.
    /// </summary>
    [JsonConverter(typeof(CapturePointJsonConverter))]
    public class CapturePoint
    {
        public int Line { get; set; }
        public int Number { get; set; }
        public List<IIQFile> IIQFiles { get; set; } = new List<IIQFile>();
    }

    /// <summary>
    /// One produced file. It points to its capture point by line and number and to its source
    /// images by unique id.
    /// </summary>
    [JsonConverter(typeof(OutputFileJsonConverter))]
    public class OutputFile
    {
        public string OutputPath { get; set; } = string.Empty; // File path
        public string OutputFormat { get; set; } = string.Empty; // File Type
        public string GenerationMode { get; set; } = string.Empty; // Description of modified pixels, e.g. "Single", "Stitched", "Calibrated"

        public int CapturePointLine { get; set; } // The no of the line within survey
        public int CapturePointNumber { get; set; } // The no of the trigger point

        // current implementation only supports single color images
        public string Position { get; set; } = string.Empty; // center, left, right.
        public string ColorType { get; set; } = string.Empty; // RGB, NIR.

        public List<string>
            SourceImageUniqueIds { get; set; } = new List<string>(); // use it to assemble the original iiqFiles

        public string Rotation { get; set; } = string.Empty; // rotation of the output image
        public string TileSize { get; set; } = string.Empty; // large or small, for Tiff
        public string TifCompression { get; set; } = string.Empty; // compression type
        /// <summary>
        /// BitDepth and JpegQuality are nullable. Null means the converter leaves the property out
        /// of the JSON, and a missing or JSON-null value reads back as null.
        /// </summary>
        public int? BitDepth { get; set; }
        public int? JpegQuality { get; set; }

        /// <summary>
        /// These mode strings are stored in GenerationMode as plain text; the converter accepts any
        /// string there, so nothing on read limits the value to this set.
        /// </summary>
        public const string ModeRgbSingle = "RGBSingle";
        public const string ModeRgbCalibrated = "RGBCalibrated";
        public const string ModeRgbStitched = "RGBStitched";
        public const string ModeRgbSplitLeft = "RGBSplitLeft";
        public const string ModeRgbSplitRight = "RGBSplitRight";
        public const string ModeNirStitched = "NIRStitched";
        public const string ModeIrg = "IRG";
        public const string ModeRgbi = "RGBI";
        public const string ModeNdvi = "NDVI";
    }

    /// <summary>
    /// One source capture file within a capture point. It is matched from
    /// OutputFile.SourceImageUniqueIds by UniqueId.
    /// </summary>
    [JsonConverter(typeof(IIQFileJsonConverter))]
    public class IIQFile
    {
        public string ColorType { get; set; } = string.Empty;
        public bool IsNadir { get; set; }

        public string Position { get; set; } = string.Empty;

        // Only exist for pas
        public int HeadNo { get; set; }

        /// <summary>
        /// Stitching group number for compound. This is mainly for Pana, because PRIV is not enough for identifying compound.
        /// Stitching group is basically Left, Center, Right indicator.
        /// </summary>
        public int StitchingGroup { get; set; }

        /// <summary>
        /// The default list holds 0, so a file with no StackingGroup property reads back as [0]. An
        /// explicit JSON null reads back as an empty list instead (see the converter).
        /// </summary>
        public List<int> StackingGroup { get; set; } = new List<int>() {0};
        public string FileName { get; set; } = string.Empty;
        public string FullPath { get; set; } = string.Empty;
        public string UniqueId { get; set; } = string.Empty;
        public string SerializedConvertConfig { get; set; } = string.Empty;

        public static string kRGB = "RGB";
        public static string kNIR = "NIR";

        public static string kFront = "Front";
        public static string kBack = "Back";
        public static string kLeft = "Left";
        public static string kRight = "Right";
        public static string kCenter = "Center";
    }

    public class IIQFileListJsonConverter : JsonConverter<IIQFileList>
    {
        /// <summary>
        /// Expects the reader on the object's opening brace and throws JsonException on any other
        /// token, for example when the document is a bare array.
        /// </summary>
        public override IIQFileList Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("bad IIQFileList json format");
            }
            IIQFileList result = new();
            // Walks tokens one level at a time. Known property values are consumed in place, and
            // nested lists are consumed whole by JsonSerializer.
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var prop = reader.GetString();
                    // Moves from the property name to its value token, so the Get calls and nested
                    // Deserialize calls start on the value. After a nested list the reader sits on
                    // its closing bracket, and the next loop Read steps past it.
                    reader.Read();
                    switch (prop)
                    {
                        case nameof(result.Format):
                            // GetInt32 throws if the token is not a number, for example "1" in
                            // quotes. Deserialize above turns that into a logged warning and a
                            // null result.
                            result.Format = reader.GetInt32();
                            break;
                        case nameof(result.iXProcessVersion):
                            // GetString yields null for a JSON null; the fallback keeps the
                            // property non-null.
                            result.iXProcessVersion = reader.GetString() ?? string.Empty;
                            break;
                        case nameof(result.IsPasPana):
                            result.IsPasPana = reader.GetBoolean();
                            break;
                        case nameof(result.IsStitchingImagesLeveled):
                            result.IsStitchingImagesLeveled = reader.GetBoolean();
                            break;
                        case nameof(result.CapturePoints):
                            // A JSON null here makes Deserialize return null, which is replaced by
                            // an empty list.
                            result.CapturePoints = JsonSerializer.Deserialize<List<CapturePoint>>(ref reader, options) ?? new List<CapturePoint>();
                            break;
                        case nameof(result.OutputFiles):
                            result.OutputFiles = JsonSerializer.Deserialize<List<OutputFile>>(ref reader, options) ?? new List<OutputFile>();
                            break;
                    }
                }
                else if (reader.TokenType == JsonTokenType.EndObject)
                {
                    // Because nested values of known properties are consumed above, the end object
                    // seen here closes this object, and parsing stops with the filled result.
                    return result;
                }
            }

            // Only reached if the tokens run out before this object's closing brace.
            throw new JsonException("couldn't load IIQFileList");
        }

        /// <summary>
        /// Writes the properties in a fixed order. CapturePoints is always written, even when
        /// empty, while OutputFiles is omitted when empty. Read restores the omitted list as empty,
        /// so an empty list survives a round trip.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, IIQFileList value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteNumber(nameof(value.Format), value.Format);
            writer.WriteString(nameof(value.iXProcessVersion), value.iXProcessVersion);
            writer.WriteBoolean(nameof(value.IsPasPana), value.IsPasPana);
            writer.WriteBoolean(nameof(value.IsStitchingImagesLeveled), value.IsStitchingImagesLeveled);

            writer.WritePropertyName(nameof(value.CapturePoints));
            // Passing options on makes each element go through CapturePointJsonConverter and keeps
            // the indentation setting.
            JsonSerializer.Serialize(writer, value.CapturePoints, options);

            if (value.OutputFiles.Any())
            {
                writer.WritePropertyName(nameof(value.OutputFiles));
                JsonSerializer.Serialize(writer, value.OutputFiles, options);
            }

            writer.WriteEndObject();
        }
    }

    public class CapturePointJsonConverter : JsonConverter<CapturePoint>
    {
        /// <summary>
        /// Same pattern as the IIQFileList reader: it must start on the opening brace, matches
        /// known names and returns at this object's closing brace.
        /// </summary>
        public override CapturePoint Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("bad CapturePoint json format");
            }
            CapturePoint result = new();

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var prop = reader.GetString();
                    reader.Read();
                    switch (prop)
                    {
                        case nameof(result.Line):
                            result.Line = reader.GetInt32();
                            break;
                        case nameof(result.Number):
                            result.Number = reader.GetInt32();
                            break;
                        case nameof(result.IIQFiles):
                            // A JSON null IIQFiles value becomes an empty list, so IIQFiles is
                            // never null after reading.
                            result.IIQFiles = JsonSerializer.Deserialize<List<IIQFile>>(ref reader, options) ?? new List<IIQFile>();
                            break;
                    }
                }
                else if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return result;
                }
            }

            throw new JsonException("couldn't load CapturePoint");
        }

        /// <summary>
        /// Writes all three properties every time, including an empty IIQFiles array.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, CapturePoint value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteNumber(nameof(value.Line), value.Line);
            writer.WriteNumber(nameof(value.Number), value.Number);
            writer.WritePropertyName(nameof(value.IIQFiles));
            JsonSerializer.Serialize(writer, value.IIQFiles, options);
            writer.WriteEndObject();
        }
    }

    public class OutputFileJsonConverter : JsonConverter<OutputFile>
    {
        /// <summary>
        /// Reads one OutputFile object. String properties fall back to empty on JSON null; the two
        /// integers have no null handling, so a null there throws.
        /// </summary>
        public override OutputFile Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("bad OutputFile json format");
            }

            OutputFile result = new();

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var prop = reader.GetString();
                    reader.Read();
                    switch (prop)
                    {
                        case nameof(result.OutputPath):
                            result.OutputPath = reader.GetString() ?? string.Empty;
                            break;
                        case nameof(result.OutputFormat):
                            result.OutputFormat = reader.GetString() ?? string.Empty;
                            break;
                        case nameof(result.GenerationMode):
                            result.GenerationMode = reader.GetString() ?? string.Empty;
                            break;
                        case nameof(result.CapturePointLine):
                            result.CapturePointLine = reader.GetInt32();
                            break;
                        case nameof(result.CapturePointNumber):
                            result.CapturePointNumber = reader.GetInt32();
                            break;
                        case nameof(result.Position):
                            result.Position = reader.GetString() ?? string.Empty;
                            break;
                        case nameof(result.ColorType):
                            result.ColorType = reader.GetString() ?? string.Empty;
                            break;
                        case nameof(result.SourceImageUniqueIds):
                            // A JSON null list becomes an empty list rather than null.
                            result.SourceImageUniqueIds = JsonSerializer.Deserialize<List<string>>(ref reader, options) ?? new List<string>();
                            break;
                        case nameof(result.Rotation):
                            // A JSON null gives an empty string here, the same as a missing
                            // property.
                            result.Rotation = reader.TokenType != JsonTokenType.Null ? reader.GetString() ?? string.Empty : string.Empty;
                            break;
                        case nameof(result.TileSize):
                            result.TileSize = reader.TokenType != JsonTokenType.Null ? reader.GetString() ?? string.Empty : string.Empty;
                            break;
                        case nameof(result.TifCompression):
                            result.TifCompression = reader.TokenType != JsonTokenType.Null ? reader.GetString() ?? string.Empty : string.Empty;
                            break;
                        case nameof(result.BitDepth):
                            // A null token keeps the property unset, and a number is read as is.
                            // For example, "BitDepth": 16 gives 16, while "BitDepth": null or no
                            // property gives null.
                            result.BitDepth = reader.TokenType != JsonTokenType.Null ? reader.GetInt32() : null;
                            break;
                        case nameof(result.JpegQuality):
                            result.JpegQuality = reader.TokenType != JsonTokenType.Null ? reader.GetInt32() : null;
                            break;
                    }
                }
                else if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return result;
                }
            }

            throw new JsonException("couldn't load OutputFile");
        }

        /// <summary>
        /// Writes every string property, even when empty. The nullable integers are written only
        /// when they have a value, which matches how Read treats a missing property as null.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, OutputFile value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteString(nameof(value.OutputPath), value.OutputPath);
            writer.WriteString(nameof(value.OutputFormat), value.OutputFormat);
            writer.WriteString(nameof(value.GenerationMode), value.GenerationMode);
            writer.WriteNumber(nameof(value.CapturePointLine), value.CapturePointLine);
            writer.WriteNumber(nameof(value.CapturePointNumber), value.CapturePointNumber);
            writer.WriteString(nameof(value.Position), value.Position);
            writer.WriteString(nameof(value.ColorType), value.ColorType);
            writer.WritePropertyName(nameof(value.SourceImageUniqueIds));
            JsonSerializer.Serialize(writer, value.SourceImageUniqueIds, options);
            writer.WriteString(nameof(value.Rotation), value.Rotation);
            writer.WriteString(nameof(value.TileSize), value.TileSize);
            writer.WriteString(nameof(value.TifCompression), value.TifCompression);

            // Omitting the property instead of writing null means a file written here never has a
            // null BitDepth token.
            if (value.BitDepth.HasValue)
            {
                writer.WriteNumber(nameof(value.BitDepth), value.BitDepth.Value);
            }

            if (value.JpegQuality.HasValue)
            {
                writer.WriteNumber(nameof(value.JpegQuality), value.JpegQuality.Value);
            }

            writer.WriteEndObject();
        }
    }

    public class IIQFileJsonConverter : JsonConverter<IIQFile>
    {
        /// <summary>
        /// Reads one IIQFile object, with the same start, match and return pattern as the other
        /// readers.
        /// </summary>
        public override IIQFile Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("bad IIQFile json format");
            }
            IIQFile result = new();
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var prop = reader.GetString();
                    reader.Read();
                    switch (prop)
                    {
                        case nameof(result.IsNadir):
                            result.IsNadir = reader.GetBoolean();
                            break;
                        case nameof(result.ColorType):
                            result.ColorType = reader.GetString() ?? string.Empty;
                            break;
                        case nameof(result.Position):
                            result.Position = reader.GetString() ?? string.Empty;
                            break;
                        case nameof(result.HeadNo):
                            result.HeadNo = reader.GetInt32();
                            break;
                        case nameof(result.StackingGroup):
                            // Unlike the class default of [0], a JSON null here gives an empty
                            // list.
                            result.StackingGroup = JsonSerializer.Deserialize<List<int>>(ref reader, options) ?? new List<int>();
                            break;
                        case nameof(result.StitchingGroup):
                            result.StitchingGroup = reader.GetInt32();
                            break;
                        case nameof(result.FileName):
                            result.FileName = reader.GetString() ?? string.Empty;
                            break;
                        case nameof(result.FullPath):
                            result.FullPath = reader.GetString() ?? string.Empty;
                            break;
                        case nameof(result.UniqueId):
                            result.UniqueId = reader.GetString() ?? string.Empty;
                            break;
                        case nameof(result.SerializedConvertConfig):
                            result.SerializedConvertConfig = reader.GetString() ?? string.Empty;
                            break;
                    }
                }
                else if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return result;
                }
            }
            throw new JsonException("couldn't load ProcessSpec");
        }

        /// <summary>
        /// Writes every property on every call, including default values such as HeadNo 0 and
        /// StackingGroup [0], so reading back gives equal values.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, IIQFile value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteBoolean(nameof(value.IsNadir), value.IsNadir);
            writer.WriteString(nameof(value.ColorType), value.ColorType);
            writer.WriteString(nameof(value.Position), value.Position);
            writer.WriteNumber(nameof(value.HeadNo), value.HeadNo);
            writer.WriteNumber(nameof(value.StitchingGroup), value.StitchingGroup);
            writer.WritePropertyName(nameof(value.StackingGroup));
            JsonSerializer.Serialize(writer, value.StackingGroup, options);
            writer.WriteString(nameof(value.FileName), value.FileName);
            writer.WriteString(nameof(value.FullPath), value.FullPath);
            writer.WriteString(nameof(value.UniqueId), value.UniqueId);
            writer.WriteString(nameof(value.SerializedConvertConfig), value.SerializedConvertConfig);

            writer.WriteEndObject();
        }
    }
}
