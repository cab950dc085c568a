namespace VelvaTo.FlightManagement.PostFlight.LogLineParsers;

using System;
using System.Text.Json;
using DalveRix.Logging;

/// <summary>
/// Image log parser
/// </summary>
public class ImageLogLineParser : BasicLogLineParser
{
    public LoggedImage Image;

    /// <summary>
    /// Image log parser constructor
    /// </summary>
    /// <param name="logFolder">logged image folder</param>
    public ImageLogLineParser(string logFolder) : base(logFolder)
    {
    }

    /// <inheritdoc />
    public override bool Parse(string line, int imageLogFormat = 0)
    {
        this.Image = null;
        try
        {
            // Remove the timestamp as this is not needed
            string cleanedLine = line.Remove(0, 13);

            if (cleanedLine[0] == '{') // Format: JSON
            {
                this.Image = JsonSerializer.Deserialize<LoggedImage>(cleanedLine);

                // Get the correct Timestamp
                if (this.Image.Time.Year == 0)
                {
                    // Date-Time is missing. Get it from the GPS week and weekseconds
                    if (this.Image.Time.Month == 0)
                    {
                        var dt = this.Image.Time.ToDateTimeFormWeeksSeconds();
                        // The GPS week fields are not copied into the new Time, so afterwards only
                        // the calendar fields carry the time.
                        this.Image.Time = new Time
                        {
                            Year = dt.Year,
                            Month = dt.Month,
                            Day = dt.Day,
                            GPSHours = (byte)dt.Hour,
                            GPSMinutes = (byte)dt.Minute,
                            GPSSeconds = dt.Second,
                        };
                    }

                }

                if (this.Image.IsValid == false)
                {
                    return false;
                }
            }
            else // Unknown way of parsing
            {
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }

        // Runs only after a valid image was parsed, so Image is not null here.
        try
        {
            // get the mission folder name
            if (this.LogFolder != "")
            {
                this.Image.MissionFolder = this.LogFolder;
                // Throws when the JSON carried no camera configuration. The line is then reported
                // as failed even though Image is already set.
                this.Image.UpdatePreviewPath(this.LogFolder);
            }
        }
        catch (Exception e)
        {
            Logger.LogDebug("image log line parser (Preview) exception: " + e.Message);
            return false;
        }

        return true;
    }

    /// <inheritdoc />
    /// <exception cref="NotSupportedException"></exception>
    public override bool Parse(string line)
    {
        throw new NotSupportedException();
    }
}
