/*
 * Writes one fully populated image log entry with ImageLogSerializer, then reads the same file
 * back three ways: with the serializer's own Deserialize, as a capture through LoggedImageReader,
 * and through ImageLogValidator. A field lost or renamed on the write side shows up as a failure
 * in whichever reader depends on it.
 */
using ObvoNo.Model.ImageLog;
using ObvoNo.Model.Readers;
using ObvoNo.Model.Validators;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;

namespace ObvoNo.Tests;

public class ExportTests
{
    [Fact]
    public void Exported_image_log_reads_back_and_passes_the_image_log_validator()
    {
        var entry = new ImageLogEntry
        {
            ImageID = 3,
            EventId = 7,
            State = "Good",
            RawFilePath = @"C:\Mission\IMG_0003.IIQ",
            CameraSerialNo = "SN123",
            CameraModel = "IXM",
            Position = new Position { Latitude = 55.25, Longitude = 12.5, Altitude = 1500, Pitch = 0.1, Roll = 0.2, Yaw = 90 },
            Time = new BasicLogLineParser.Time { GpsWeeks = 2300, GPSWeekSeconds = 123456.5, GPSHours = 10, GPSMinutes = 17, GPSSeconds = 18, Day = 5, Month = 2, Year = 2024 },
        };
        string path = Path.GetTempFileName();

        // NoProgress accepts and discards every progress call, so the serializer runs without a
        // progress dialog.
        ImageLogSerializer.Serialize(path, [new TimestampedImageLogEntry { TimeString = "10:17:18.500", ImageLogEntry = entry }], new NoProgress());

        TimestampedImageLogEntry back = Assert.Single(ImageLogSerializer.Deserialize(File.ReadAllText(path)));
        Assert.Equal("10:17:18.500", back.TimeString);
        Assert.Equal(entry.RawFilePath, back.ImageLogEntry.RawFilePath);
        Assert.Equal(55.25, back.ImageLogEntry.Position.Latitude);

        // LoggedImageReader takes the file path and maps the entry onto a CaptureInfo, so EventId
        // 7 must come back as the unsigned 7u.
        CaptureInfo capture = Assert.Single(new LoggedImageReader(path).AllCaptures);
        Assert.Equal(123456.5, capture.GPSWeekSeconds);
        Assert.Equal(7u, capture.EventId);
        Assert.Equal("SN123", capture.CameraSerialNo);

        var validation = ImageLogValidator.IsImageLogJson(path);
        Assert.True(validation.IsValid);
        Assert.Empty(validation.Errors);
        Assert.Contains("SN123", validation.SerialNoList);
    }
}
