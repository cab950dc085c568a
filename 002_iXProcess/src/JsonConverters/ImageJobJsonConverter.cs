/*
 * Converts ImageJob to and from a JSON object that records how one image is processed. The object
 * holds a configuration string, ids, start and end times, state, error messages, path maps, five
 * GeometricCalibration values, IIQ paths, a name and an output type. Read creates an empty job,
 * assigns members by property name in any order and returns at the closing brace; Write emits
 * every member in a fixed order. All nested values go through a private options instance, not the
 * options the caller passed in, so converters registered by the caller do not reach these nested
 * values.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using iXProcess.Calibrations;
using iXProcess.Project;
using static iXProcess.Utils.ProcessRecipe;
using P1WindowsFoundation.JsonConverters;

namespace iXProcess.JsonConverters
{
    class ImageJobJsonConverter : JsonConverter<ImageJob>
    {
        /// <summary>
        /// Used by every nested Deserialize and Serialize call below; apart from
        /// DateTimeConverterUsingDateTimeParse, the nested values get default serializer settings.
        /// </summary>
        readonly JsonSerializerOptions _options;

        public ImageJobJsonConverter()
        {
            _options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Converters = {
                    new DateTimeConverterUsingDateTimeParse()
                }
            };
        }

        public override ImageJob Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException($"bad image job json format");
            }

            var job = new ImageJob();
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    // Moves onto the value so the string cases read it directly and the nested
                    // cases start Deserialize on the value's first token; property names not
                    // listed in the switch set nothing.
                    reader.Read();
                    switch (propertyName)
                    {
                        case nameof(job.ConvertConfigSerialized):
                            job.ConvertConfigSerialized = reader.GetString();
                            break;
                        case nameof(job.ImageUniqueId):
                            job.ImageUniqueId = reader.GetString();
                            break;
                        case nameof(job.Started):
                            // Started and Ended are nullable, so a JSON null reads back as no
                            // timestamp.
                            job.Started = JsonSerializer.Deserialize<DateTime?>(ref reader, _options);
                            break;
                        case nameof(job.Ended):
                            job.Ended = JsonSerializer.Deserialize<DateTime?>(ref reader, _options);
                            break;
                        case nameof(job.State):
                            // No enum converter is registered in _options, so State, and
                            // OutputType below, are read and written as their underlying numbers;
                            // registering a string-enum converter would change how both are
                            // written.
                            job.State = JsonSerializer.Deserialize<ImageJob.ProcessState>(ref reader, _options);
                            break;
                        case nameof(job.ErrorStateMessageLong):
                            job.ErrorStateMessageLong = reader.GetString();
                            break;
                        case nameof(job.ErrorStateMessageShort):
                            job.ErrorStateMessageShort = reader.GetString();
                            break;
                        case nameof(job.Paths):
                            job.Paths = JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, string>>(ref reader, _options);
                            break;
                        case nameof(job.SingleHeadCalibration):
                            // Every calibration property is read with the same options; a JSON
                            // null leaves the calibration null, and that is also what Write emits
                            // for a null calibration.
                            job.SingleHeadCalibration = JsonSerializer.Deserialize<GeometricCalibration>(ref reader, _options);
                            break;
                        case nameof(job.NirCalibration):
                            job.NirCalibration = JsonSerializer.Deserialize<GeometricCalibration>(ref reader, _options);
                            break;
                        case nameof(job.NirRightCalibration):
                            job.NirRightCalibration = JsonSerializer.Deserialize<GeometricCalibration>(ref reader, _options);
                            break;
                        case nameof(job.LeftRGBCalibration):
                            job.LeftRGBCalibration = JsonSerializer.Deserialize<GeometricCalibration>(ref reader, _options);
                            break;
                        case nameof(job.RightRGBCalibration):
                            job.RightRGBCalibration = JsonSerializer.Deserialize<GeometricCalibration>(ref reader, _options);
                            break;
                        case nameof(job.PathsToIIQs):
                            // Uses the same string-to-string dictionary shape as Paths; a null map
                            // is written as JSON null and read back as null.
                            job.PathsToIIQs = JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, string>>(ref reader, _options);
                            break;
                        case nameof(job.ImageName):
                            job.ImageName = reader.GetString();
                            break;
                        case nameof(job.OutputType):
                            job.OutputType = JsonSerializer.Deserialize<FileType>(ref reader, _options);
                            break;
                    }

                }
                else if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return job;
                }
            }

            throw new JsonException($"couldn't load image job");
        }

        public override void Write(Utf8JsonWriter writer, ImageJob value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            
            // WriteString writes JSON null for a null string, and GetString in Read returns null
            // for that token, so null text members survive a round trip.
            writer.WriteString(nameof(value.ConvertConfigSerialized), value.ConvertConfigSerialized);
            writer.WriteString(nameof(value.ImageUniqueId), value.ImageUniqueId);

            // Each nested member is written as a property name followed by a serializer call on
            // the same writer, so the value lands directly after its name.
            writer.WritePropertyName(nameof(value.Started));
            JsonSerializer.Serialize(writer, value.Started, _options);

            writer.WritePropertyName(nameof(value.Ended));
            JsonSerializer.Serialize(writer, value.Ended, _options);

            writer.WritePropertyName(nameof(value.State));
            JsonSerializer.Serialize(writer, value.State, _options);

            writer.WriteString(nameof(value.ErrorStateMessageLong), value.ErrorStateMessageLong);
            writer.WriteString(nameof(value.ErrorStateMessageShort), value.ErrorStateMessageShort);
            
            writer.WritePropertyName(nameof(value.Paths));
            JsonSerializer.Serialize(writer, value.Paths, _options);

            writer.WritePropertyName(nameof(value.SingleHeadCalibration));
            JsonSerializer.Serialize(writer, value.SingleHeadCalibration, _options);

            writer.WritePropertyName(nameof(value.NirCalibration));
            JsonSerializer.Serialize(writer, value.NirCalibration, _options);

            writer.WritePropertyName(nameof(value.NirRightCalibration));
            JsonSerializer.Serialize(writer, value.NirRightCalibration, _options);

            writer.WritePropertyName(nameof(value.LeftRGBCalibration));
            JsonSerializer.Serialize(writer, value.LeftRGBCalibration, _options);

            writer.WritePropertyName(nameof(value.RightRGBCalibration));
            JsonSerializer.Serialize(writer, value.RightRGBCalibration, _options);

            writer.WritePropertyName(nameof(value.PathsToIIQs));
            JsonSerializer.Serialize(writer, value.PathsToIIQs, _options);

            writer.WriteString(nameof(value.ImageName), value.ImageName);

            // Written last; Read matches properties by name and does not depend on this order.
            writer.WritePropertyName(nameof(value.OutputType));
            JsonSerializer.Serialize(writer, value.OutputType, _options);


            writer.WriteEndObject();
        }
    }
}
