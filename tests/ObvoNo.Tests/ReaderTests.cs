/*
 * Writes small temporary files and reads them through the capture readers: a locations file in
 * degree-minute-second text, an EXIF tab log, a logged image log and a list of image log paths.
 * Camera id assignment and the timestamp fallback of image metadata are also checked.
 * IgiReaderTests feeds EO logs with and without column headers to IgiImageLogReader. It checks how
 * the LineNo_PhotoId column is split, how a missing column or a repeated project name is handled,
 * and that a file without its own header falls back to the format passed in.
 */
using ObvoNo.Model.Readers;

namespace ObvoNo.Tests;

public class ReaderTests
{
    /// <summary>
    /// Each call makes a new temporary file that is not deleted afterwards.
    /// </summary>
    private static string WriteFile(params string[] lines)
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, lines);
        return path;
    }

    [Fact]
    public void Locations_file_gives_signed_decimal_degrees_per_line()
    {
        // Latitude is ddmmss with a hemisphere letter and longitude dddmmss; the empty middle line
        // yields no location, and the third line uses the shorter ddmm and dddmm form without
        // seconds.
        string path = WriteFile("551530N/0123015E", "", "3415S/05822W");

        var reader = new GeoLocationReader(path, out _);

        Assert.Equal(2, reader.AllLocations.Count);
        // Trace: 551530N is 55 + 15/60 + 30/3600, about 55.258333 degrees.
        Assert.Equal(55 + 15 / 60.0 + 30 / 3600.0, reader.AllLocations[0].Latitude, 9);
        Assert.Equal(12 + 30 / 60.0 + 15 / 3600.0, reader.AllLocations[0].Longitude, 9);
        // S and W make the values negative.
        Assert.Equal(-(34 + 15 / 60.0), reader.AllLocations[1].Latitude, 9);
        Assert.Equal(-(58 + 22 / 60.0), reader.AllLocations[1].Longitude, 9);
    }

    [Fact]
    public void Locations_line_without_both_halves_is_rejected()
    {
        // A space in place of the slash leaves no second half, which the constructor rejects with
        // ArgumentException.
        string path = WriteFile("551530N 0123015E");

        Assert.Throws<ArgumentException>(() => new GeoLocationReader(path, out _));
    }

    [Fact]
    public void Exif_tab_log_reads_week_seconds_and_drops_a_row_missing_a_field()
    {
        // The second data row has only eight of the nine fields and lacks Altitude, so only the
        // first row becomes a capture.
        string path = WriteFile(
            "Filename\tGpsEvent\tGpsTime\tWeeksSeconds\tLineNumber\tNumberInLine\tLongitude\tLatitude\tAltitude",
            "IMG_0001.IIQ\t17\t10:15:30\t2300:123456.5\t3\t1\t12.5\t55.25\t1500",
            "IMG_0002.IIQ\t18\t10:15:40\t2300:123466.5\t3\t2\t12.6\t55.26");

        var reader = new ExifTabLogReader();
        reader.ReadTabDelimitedFile(path);

        CaptureInfo capture = Assert.Single(reader.AllCaptures);
        // WeeksSeconds holds the week and the seconds joined by a colon; the part after the colon,
        // 123456.5, becomes GPSWeekSeconds.
        Assert.Equal(123456.5, capture.GPSWeekSeconds);
        Assert.Equal(55.25, capture.Latitude);
        Assert.Equal(12.5, capture.Longitude);
        Assert.Equal(17u, capture.EventId);
    }

    [Fact]
    public void Logged_image_log_truncates_fractional_gps_seconds()
    {
        // Only date and clock fields are given, and the seconds value 59.6 has a fraction.
        string path = WriteFile(
            "Capture {\"ImageID\":1,\"Time\":{\"Year\":2024,\"Month\":5,\"Day\":10,\"GPSHours\":10,\"GPSMinutes\":15,\"GPSSeconds\":59.6}}");

        CaptureInfo capture = Assert.Single(new LoggedImageReader(path).AllCaptures);

        // Truncation keeps 10:15:59; rounding to 60 would have rolled over into the next minute.
        Assert.Equal(new DateTime(2024, 5, 10, 10, 15, 59), capture.DateTime);
        Assert.Equal(59, capture.GPSSeconds);
    }

    [Fact]
    public void Copied_capture_keeps_its_raw_file_path()
    {
        var capture = new CaptureInfo("10:15:30.000", 1, 1, null, "S1", 0, DateTime.Now, 55.25, 12.5, 1500, 0, 0, 0, @"C:\Mission\IMG_0001.IIQ");

        // The copy constructor must carry RawFilePath along with the other fields.
        Assert.Equal(@"C:\Mission\IMG_0001.IIQ", new CaptureInfo(capture).RawFilePath);
    }

    [Fact]
    public void Image_log_list_with_a_one_character_line_still_loads()
    {
        string path = WriteFile("a");

        // With this overload the file is read as a list of image log paths; a one-character line
        // still counts as one path, and no captures come back.
        var reader = new LoggedImageReader(path, out List<string> imageLogPaths);

        Assert.Equal(["a"], imageLogPaths);
        Assert.Empty(reader.AllCaptures);
    }

    [Fact]
    public void Camera_after_the_second_dual_head_gets_an_id_of_its_own()
    {
        // Each camera is one capture with an empty camera configuration, enough for id assignment.
        static List<CaptureInfo> Camera() => [new CaptureInfo { LogEntry = new ObvoNo.Model.ImageLog.TimestampedImageLogEntry { ImageLogEntry = new ObvoNo.Model.ImageLog.ImageLogEntry { CameraConfiguration = new VelvaTo.CameraSystem.CameraConfiguration(null) { HwCameraConfiguration = new VelvaTo.CameraSystem.HwCameraConfiguration() } } } }];
        var cameras = new Dictionary<string, List<CaptureInfo>> { ["A"] = Camera(), ["X"] = Camera(), ["B"] = Camera(), ["Y"] = Camera() };

        // SYS names A and B as one pair. Expected trace: A gets 1, X gets 2, B shares A's 1, and
        // Y, coming after the pair, gets 3 rather than reusing a number.
        ImageMetadataReader.GenerateCameraIDs(cameras, new Dictionary<string, List<string>> { ["SYS"] = ["A", "B"] });

        Assert.Equal([1, 2, 1, 3], cameras.Values.Select(c => c[0].CameraId));
    }

    [Fact]
    public void Image_without_gps_or_capture_timestamp_takes_its_time_from_date_time_original()
    {
        // Only DateTimeOriginal is set, in the colon-separated EXIF date form.
        var metadata = new ImageEngine.Contract.ImageMetadata { DateTimeOriginal = "2024:05:10 10:15:59" };

        var source = metadata.GetValidTimestampSource();

        Assert.Equal(DateTimeExtensions.TimestampSource.DateTimeOriginal, source);
        Assert.Equal(new DateTime(2024, 5, 10, 10, 15, 59), metadata.GetDateTimeFromTimestampSource(source));
    }
}

public class IgiReaderTests
{
    private static string WriteFile(params string[] lines)
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, lines);
        return path;
    }

    [Fact]
    public void Igi_eo_log_with_a_column_header_gives_line_number_and_camera_from_the_photo_id()
    {
        // The photo ids of line 13 start again at 34, as those of line 12 did.
        string path = WriteFile(
            "Project: Test",
            "\"FileName\" \"LineNo_PhotoId\" \"Altitude\" \"WeekNo\" \"WeekSeconds\" \"Roll\" \"Pitch\" \"Yaw\" \"Latitude\" \"Longitude\"",
            "IMG_0001.IIQ 12_34_F 1500.5 2300 123456.5 0.1 0.2 0.3 55.25 12.5",
            "IMG_0002.IIQ 12_35_F 1500.5 2300 123458.5 0.1 0.2 0.3 55.26 12.5",
            "IMG_0003.IIQ 13_34_F 1500.5 2300 123496.5 0.1 0.2 0.3 55.26 12.6",
            "IMG_0004.IIQ 13_35_F 1500.5 2300 123498.5 0.1 0.2 0.3 55.25 12.6");

        List<CaptureInfo> captures = new IgiImageLogReader(null).ReadLogFiles([path], new ObvoNo.Model.ImageLogFormat());

        Assert.Equal(4, captures.Count);
        // Photo ids repeat across lines, 34 and 35 in each, yet every capture gets its own
        // ImageID.
        Assert.Equal(4, captures.Select(c => c.ImageID).Distinct().Count());
        Assert.Equal([12, 12, 13, 13], captures.Select(c => c.IgiLineNumber));
        Assert.Equal([34, 35, 34, 35], captures.Select(c => c.IgiNumberInLine));
        CaptureInfo capture = captures[0];
        Assert.Equal(12, capture.IgiLineNumber);
        Assert.Equal(34, capture.IgiNumberInLine);
        Assert.Equal("F", capture.CameraPositionLetter);
        Assert.Equal(123456.5, capture.GPSWeekSeconds);
        Assert.Equal(55.25, capture.Latitude);
        Assert.Equal(12.5, capture.Longitude);
        Assert.Equal(1500.5, capture.Altitude);
        // GPS time runs 18 leap seconds ahead of UTC.
        Assert.Equal(new DateTime(1980, 1, 6).AddDays(7 * 2300).AddSeconds(123456.5 - 18), capture.DateTime);
    }

    [Fact]
    public void Igi_eo_log_with_a_date_based_photo_id_keeps_its_captures()
    {
        // The photo id's digits joined, 20240510123456, exceed the unsigned 32-bit range.
        string path = WriteFile(
            "\"FileName\" \"LineNo_PhotoId\" \"Altitude\" \"WeekNo\" \"WeekSeconds\" \"Roll\" \"Pitch\" \"Yaw\" \"Latitude\" \"Longitude\"",
            "IMG_0001.IIQ 20240510_123456_F 1500.5 2300 123456.5 0.1 0.2 0.3 55.25 12.5");

        CaptureInfo capture = Assert.Single(new IgiImageLogReader(null).ReadLogFiles([path], new ObvoNo.Model.ImageLogFormat()));
        // The two parts are kept as separate numbers, and both 20240510 and 123456 fit in an int.
        Assert.Equal(20240510, capture.IgiLineNumber);
        Assert.Equal(123456, capture.IgiNumberInLine);
    }

    [Fact]
    public void Igi_eo_logs_naming_one_project_in_different_case_are_read_once()
    {
        string header = "\"FileName\" \"LineNo_PhotoId\" \"Altitude\" \"WeekNo\" \"WeekSeconds\" \"Roll\" \"Pitch\" \"Yaw\" \"Latitude\" \"Longitude\"";
        // ChangeExtension gives new .txt paths beside the temporary files, and WriteAllLines
        // creates them.
        string first = Path.ChangeExtension(Path.GetTempFileName(), ".txt");
        string second = Path.ChangeExtension(Path.GetTempFileName(), ".txt");
        File.WriteAllLines(first, ["Project: Test", header, "IMG_0001.IIQ 12_34_F 1500.5 2300 123456.5 0.1 0.2 0.3 55.25 12.5"]);
        File.WriteAllLines(second, ["Project: TEST", header, "IMG_0002.IIQ 12_35_F 1500.5 2300 123458.5 0.1 0.2 0.3 55.26 12.5"]);

        // The project names differ only in case; each file's capture comes back once, two in
        // total.
        Assert.Equal(2, new IgiImageLogReader(null).ReadLogFiles([first, second], new ObvoNo.Model.ImageLogFormat()).Count);
    }

    [Fact]
    public void Igi_eo_log_without_a_required_column_gives_no_captures()
    {
        // The header lacks Latitude, so the file yields an empty list rather than an exception.
        string path = WriteFile(
            "\"FileName\" \"LineNo_PhotoId\" \"Altitude\" \"WeekNo\" \"WeekSeconds\" \"Roll\" \"Pitch\" \"Yaw\" \"Longitude\"",
            "IMG_0001.IIQ 12_34_F 1500.5 2300 123456.5 0.1 0.2 0.3 12.5");

        Assert.Empty(new IgiImageLogReader(null).ReadLogFiles([path], new ObvoNo.Model.ImageLogFormat()));
    }

    [Fact]
    public void Igi_eo_log_after_one_with_its_own_header_is_read_with_the_given_format()
    {
        // The format passed in puts Latitude at column 8 and Longitude at column 9.
        var format = new ObvoNo.Model.ImageLogFormat(new Dictionary<string, int>
        {
            ["FileName"] = 0, ["LineNo_PhotoId"] = 1, ["Altitude"] = 2, ["WeekNo"] = 3, ["WeekSeconds"] = 4,
            ["Roll"] = 5, ["Pitch"] = 6, ["Yaw"] = 7, ["Latitude"] = 8, ["Longitude"] = 9,
        });
        // This file's own header swaps those two columns, and its row follows that swap.
        string withHeader = WriteFile(
            "\"FileName\" \"LineNo_PhotoId\" \"Altitude\" \"WeekNo\" \"WeekSeconds\" \"Roll\" \"Pitch\" \"Yaw\" \"Longitude\" \"Latitude\"",
            "IMG_0001.IIQ 12_34_F 1500.5 2300 123456.5 0.1 0.2 0.3 12.5 55.25");
        string withoutHeader = WriteFile("IMG_0002.IIQ 12_35_F 1500.5 2300 123458.5 0.1 0.2 0.3 55.26 12.5");

        List<CaptureInfo> captures = new IgiImageLogReader(null).ReadLogFiles([withHeader, withoutHeader], format);

        // Both files give latitudes 55.25 and 55.26 in order: the first is read by its own header,
        // and the headerless second by the given format, not by the header seen before it.
        Assert.Equal([55.25, 55.26], captures.Select(c => c.Latitude));
        Assert.Equal([12.5, 12.5], captures.Select(c => c.Longitude));
    }
}
