using System;
using System.Collections.Generic;
using System.IO;
using DalveRix.Logging;
using ObvoNo.Model.Geo;
using ValueTuple = System.ValueTuple;


namespace ObvoNo.Model.Readers;

public class GeoLocationReader
{
    public List<CaptureInfo> AllLocations { get; private set; }

    // Constructor that reads the file and outputs location data
    public GeoLocationReader(string filePath, out List<(double LocationY, double LocationX)> locations)
    {
        if (filePath.Length == 0)
        {
            locations = [];
            return;
        }

        // Read the file and parse each geo-location coordinate
        locations = ReadFromFile(filePath);  // Populate the output parameter
    }

    // Method to read geo-location data from a file
    public List<(double LocationY, double LocationX)> ReadFromFile(string filePath)
    {
        var coordinatesList = new List<(double LocationY, double LocationX)>();  // List to store the results

        // Only IOException is caught; the list read up to the error is still returned, but
        // AllLocations is then not set.
        try
        {

            var allLocations = new List<CaptureInfo>();
            uint eventId = 0;
            var timestamp = DateTime.Now.ToString("HH:mm:ss.fff");

            using var reader = new StreamReader(filePath);

            while (reader.ReadLine() is { } line)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;

                var (yCoord, xCoord) = GeoLocationConverter.Convert(line);

                coordinatesList.Add((yCoord, xCoord));  // Add to the list
                allLocations.Add(new CaptureInfo(timestamp, eventId, yCoord, xCoord));
                eventId++;

            }

            AllLocations = allLocations;
        }
        catch (IOException ex)
        {
            Logger.LogInformation($"Error reading file '{filePath}': {ex.Message}");
        }

        return coordinatesList;  // Return the list
    }
    
}
