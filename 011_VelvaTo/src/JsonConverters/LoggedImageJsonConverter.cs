/*
 * Converts LoggedImage to and from a JSON object by hand, one named property at a time. Read walks
 * the object's tokens and sets each known property, while Write emits them in a fixed order.
 * State, CameraConfiguration and orientation values go through the private _options and its
 * converters, whereas Position and Time use the caller's options. Read also accepts
 * InstalledOrientation and FocalLength, which Write never emits, and uses them only to rebuild a
 * CameraConfiguration that is missing from the input.
 */
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using static VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;

namespace VelvaTo.JsonConverters
{
    internal class LoggedImageJsonConverter : JsonConverter<LoggedImage>
    {
        /// <summary>
        /// Holds the converters for CameraOrientationType and LoggedImageState; it is built once
        /// per converter instance and reused by every Read and Write call.
        /// </summary>
        private JsonSerializerOptions _options;

        public LoggedImageJsonConverter()
        {
            _options = new JsonSerializerOptions { WriteIndented = true, Converters = { new CameraOrientationTypeJsonConverter(), new LoggedImageStateJsonConverter() } };
        }

        public override LoggedImage Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The reader must sit on the object's StartObject token, and any other token throws
            // JsonException before anything is read.
            if (reader.TokenType != JsonTokenType.StartObject) { throw new JsonException("bad LoggedImage json format"); }

            var result = new LoggedImage();
            // Orientation and focal length are kept in locals, not on result, and stay Undefined
            // and 0 when absent; they only feed the fallback after the loop.
            var cameraOrientationType = CameraOrientationType.Undefined;
            var focalLengthBasedOnUIConfig = 0;
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject) { break; }
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    // Moves from the property name onto its value, so each Get or Deserialize
                    // below starts on the value token; names not listed in the switch set nothing.
                    reader.Read();
                    switch (propertyName)
                    {
                        case "InstalledOrientation":
                            cameraOrientationType = JsonSerializer.Deserialize<CameraOrientationType>(ref reader, _options);
                            break;
                        case "FocalLength":
                            // GetInt32 throws if the number has a fraction or lies outside int
                            // range, so a focal length such as 35.5 fails the whole read.
                            focalLengthBasedOnUIConfig = reader.GetInt32();
                            break;
                        // Images
                        case "NumInLine":
                            result.NumInLine = reader.GetInt32();
                            break;
                        case "LineNum":
                            result.LineNum = reader.GetInt32();
                            break;
                        case "Position":
                            // Position and Time use the caller's options, so any converters they
                            // need must be registered there rather than in _options.
                            result.Position = JsonSerializer.Deserialize<Position>(ref reader, options);
                            break;
                        case "ImageID":
                            result.ImageID = reader.GetInt32();
                            break;
                        case "State":
                            result.State = JsonSerializer.Deserialize<LoggedImageState>(ref reader, _options);
                            break;
                        case "Time":
                            result.Time = JsonSerializer.Deserialize<Time>(ref reader, options);
                            break;
                        case "EventId":
                            // EventId is read as unsigned, so a negative number throws.
                            result.EventId = reader.GetUInt32();
                            break;
                        case "RawFilePath":
                            result.RawFilePath = reader.GetString();
                            break;
                        case "PreviewPath":
                            result.PreviewPath = reader.GetString();
                            break;
                        case "CameraConfiguration":
                            result.CameraConfiguration = JsonSerializer.Deserialize<CameraConfiguration>(ref reader, _options);
                            break;
                        case "CameraModel":
                            result.CameraModel = reader.GetString();
                            break;
                        case "CameraSerialNo":
                            result.CameraSerialNo = reader.GetString();
                            break;
                        case "ImageCollectionIndex":
                            result.ImageCollectionIndex = reader.GetInt32();
                            break;
                        case "MissionFolder":
                            result.MissionFolder = reader.GetString();
                            break;
                        case "GroundSpeed":
                            result.GroundSpeed = reader.GetDouble();
                            break;
                        case "GsEst":
                            result.GsEst = reader.GetBoolean();
                            break;
                        case "GroundTrack":
                            result.GroundTrack = reader.GetDouble();
                            break;
                        case "VerticalSpeed":
                            result.VerticalSpeed = reader.GetDouble();
                            break;
                        case "VsEst":
                            result.VsEst = reader.GetBoolean();
                            break;
                        case "FootprintCorners":
                            // This Read moves from StartArray to the first element, or straight to
                            // EndArray for an empty array; each Deserialize leaves the reader on
                            // that element's last token, and the Read after it steps to the next
                            // element. Corners are appended to result.FootprintCorners, so that
                            // list must already exist on a new LoggedImage.
                            reader.Read();
                            while (reader.TokenType != JsonTokenType.EndArray)
                            {
                                result.FootprintCorners.Add(JsonSerializer.Deserialize<Position>(ref reader, options));
                                reader.Read();
                            }
                            break;
                        case "FootprintCenter":
                            result.FootprintCenter = JsonSerializer.Deserialize<Position>(ref reader, options);
                            break;
                        case "ShutterSpeed":
                            result.ShutterSpeed = reader.GetDouble();
                            break;
                        case "ISO":
                            result.ISO = reader.GetInt32();
                            break;
                        case "Aperture":
                            result.Aperture = reader.GetDouble();
                            break;
                    }
                }
            }

            // Runs after the whole object is read, so the fallback sees InstalledOrientation,
            // CameraModel and FocalLength wherever they appeared. It applies only when no
            // CameraConfiguration was read and the creator reports success through its return
            // value; otherwise the property stays null.
            if (result.CameraConfiguration == null && CameraConfigurationCreator.GetCameraConfigurationBasedOnOldOrientationType(cameraOrientationType, result.CameraModel, focalLengthBasedOnUIConfig, out CameraConfiguration retrievedcamConfig))
            {
                result.CameraConfiguration = retrievedcamConfig;
            }

            return result;
        }

        /// <summary>
        /// GsEst and VsEst are written next to the speeds they mark, so they survive a save and reload.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, LoggedImage value, JsonSerializerOptions options)
        {
            // Writes each property in the same order Read lists them, though Read does not depend
            // on that order. InstalledOrientation and FocalLength are not written, so a reloaded
            // image takes its configuration from CameraConfiguration alone.
            writer.WriteStartObject();
            // Images

            writer.WriteNumber("NumInLine", value.NumInLine);
            writer.WriteNumber("LineNum", value.LineNum);
            writer.WritePropertyName("Position");
            JsonSerializer.Serialize(writer, value.Position, options);
            writer.WriteNumber("ImageID", value.ImageID);
            writer.WritePropertyName("State");
            // State and CameraConfiguration go through _options here, as they do in Read, so the
            // written form matches what Read expects back.
            JsonSerializer.Serialize(writer, value.State, _options);
            writer.WritePropertyName("Time");
            JsonSerializer.Serialize(writer, value.Time, options);
            writer.WriteNumber("EventId", value.EventId);
            writer.WriteString("RawFilePath", value.RawFilePath);
            writer.WriteString("PreviewPath", value.PreviewPath);

            writer.WritePropertyName("CameraConfiguration");
            JsonSerializer.Serialize(writer, value.CameraConfiguration, _options);
            writer.WriteString("CameraModel", value.CameraModel);
            writer.WriteString("CameraSerialNo", value.CameraSerialNo);
            writer.WriteNumber("ImageCollectionIndex", value.ImageCollectionIndex);
            writer.WriteString("MissionFolder", value.MissionFolder);

            writer.WriteNumber("GroundSpeed", value.GroundSpeed);
            writer.WriteBoolean("GsEst", value.GsEst);
            writer.WriteNumber("GroundTrack", value.GroundTrack);
            writer.WriteNumber("VerticalSpeed", value.VerticalSpeed);
            writer.WriteBoolean("VsEst", value.VsEst);
            writer.WritePropertyName("FootprintCorners");
            writer.WriteStartArray();

            // Each corner is serialized with the caller's options, as Read deserializes it, and an
            // empty list writes an empty array.
            foreach (Position position in value.FootprintCorners)
            {
                JsonSerializer.Serialize(writer, position, options);
            }
            writer.WriteEndArray();
            writer.WritePropertyName("FootprintCenter");
            JsonSerializer.Serialize(writer, value.FootprintCenter, options);
            writer.WriteNumber("ShutterSpeed", value.ShutterSpeed);
            writer.WriteNumber("ISO", value.ISO);
            writer.WriteNumber("Aperture", value.Aperture);

            writer.WriteEndObject();
        }
    }
}
