/*
 * Estimates a heading for each flight line from the footprint centres of its images.
 * FindFlightDirections keeps, for each LineNo, the first and the last image met in the list, then
 * takes the bearing from the one with the lower NoInLine to the one with the higher, so the list's
 * order does not decide the direction.
 */
using System.Collections.Generic;
using SolviZa;
using iXProcess.Project;
using DalveRix.Logging;

namespace iXProcess.Utils
{
    class FlightDirection
    {
        public FlightDirection()
        {
            
        }

        public static Dictionary<int, double> FindFlightDirections(List<ImageData> imageList)
        {
            var lineToHeading = new Dictionary<int, double>();
            var lineToFirstLastImages = new Dictionary<int, ImageData[]>();
            foreach (var imageData in imageList)
            {
                var lineNo = imageData.LineNo;
                if (!lineToHeading.ContainsKey(lineNo))
                {
                    // Every line starts with heading 0.0; a line with a single image keeps that
                    // value and only a warning is logged.
                    lineToHeading.Add(lineNo, 0.0);
                    lineToFirstLastImages.Add(lineNo, new ImageData[2]);
                    lineToFirstLastImages[lineNo][0] = imageData;
                }
                else
                {
                    lineToFirstLastImages[lineNo][1] = imageData;
                }
            }

            foreach (var line in lineToHeading)
            {
                var firstLast = lineToFirstLastImages[line.Key];

                // if the line only has one image, we don't know the heading
                var second = firstLast[1];
                if (second == null)
                {
                    Logger.LogWarning($"Line {line.Key} has one image");
                    continue;
                }

                GeoPoint pt1, pt2;
                // Example: if images 1 and 7 of a line are listed in reverse, 7 is the first seen
                // and 1 the last, and the swap still measures from 1 to 7.
                if (firstLast[0].NoInLine < second.NoInLine)
                {
                    pt1 = firstLast[0].FootprintCenter;
                    pt2 = second.FootprintCenter;
                }
                else
                {
                    pt1 = second.FootprintCenter;
                    pt2 = firstLast[0].FootprintCenter;
                }

                var rangeAndBearing = new PolarPoint(pt1.getRangeAndBearing(pt2));

                var flightDir = rangeAndBearing.Azimuth.Degrees;

                lineToHeading[line.Key] = flightDir;
            }

            return lineToHeading;
        }
    }
}
