/*
 * Maps LoggedImageState to and from the JSON strings Good, Missed and Bad.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using static VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;

namespace VelvaTo.JsonConverters
{
    internal class LoggedImageStateJsonConverter : JsonConverter<LoggedImageState>
    {
        public override LoggedImageState Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Only a string token is accepted, and matching is exact and case-sensitive, so "good"
            // or a number throws JsonException.
            if (reader.TokenType != JsonTokenType.String) { throw new JsonException("bad LoggedImageState json format"); }
            string value = reader.GetString();
            switch (value)
            {
                case "Good":
                    return LoggedImageState.Good;
                case "Missed":
                    return LoggedImageState.Missed;
                case "Bad":
                    return LoggedImageState.Bad;
                default:
                    throw new JsonException("bad LoggedImageState json format");
            }
        }

        public override void Write(Utf8JsonWriter writer, LoggedImageState value, JsonSerializerOptions options)
        {
            switch (value)
            {
                case LoggedImageState.Good:
                    writer.WriteStringValue("Good");
                    break;
                case LoggedImageState.Missed:
                    writer.WriteStringValue("Missed");
                    break;
                case LoggedImageState.Bad:
                    writer.WriteStringValue("Bad");
                    break;
                // Any value outside the three named members is written as Bad, so it comes back as
                // LoggedImageState.Bad on the next read.
                default:
                    writer.WriteStringValue("Bad");
                    break;
            }
        }
    }
}
