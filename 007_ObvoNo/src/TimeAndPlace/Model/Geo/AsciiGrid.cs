/*
 * Prints debug plots of points in the unit square to Trace output as a 40 by 40 character grid.
 * Each DrawGrid overload fills a blank grid, maps its points to cells with one of the conversion
 * helpers at the end, which scale by 39, round and clamp to 0..39, writes a marker there and
 * prints the rows between two rulers from DrawGridXAxis. Every row starts with its y value to two
 * decimals and ends with '-' on each fifth row and '|' otherwise.
 */
using ObvoNo.Model.Geo;

using System.Diagnostics;
using System.Text;

namespace TimeAndPlace.Model.Geo;

internal static class AsciiGrid
{
    /// <summary>
    /// Cells per side; the helpers clamp to the literal 39, which equals _size - 1 only while this
    /// stays 40.
    /// </summary>
    private const int _size = 40;
    /// <summary>
    /// Y labels such as 0.33 are four characters wide, so rulers are indented by this padding to
    /// line up with the cells; the count also sets how many dash runs a ruler has.
    /// </summary>
    private const int YAxisPaddingCount = 4;
    private const string YAxisPadding = "    ";

    /// <summary>
    /// Marks the start and end points of the two base lines on an ASCII grid in Point2D space.
    /// </summary>
    public static void DrawGrid(Point2D aStart, Point2D aEnd, Point2D bStart, Point2D bEnd)
    {
        // Indexed [row, column] and filled with spaces, because a new char array holds '\0'.
        var grid = new char[_size, _size];
        for (var y = 0; y < _size; y++)
        {
            for (var x = 0; x < _size; x++)
            {
                grid[y, x] = ' ';
            }
        }

        // When points share a cell the later mark wins, so b overwrites B, a and A.
        var (aStartY, aStartX) = aStart.ConvertToArrayIndices();
        grid[aStartY, aStartX] = 'A';

        var (aEndY, aEndX) = aEnd.ConvertToArrayIndices();
        grid[aEndY, aEndX] = 'a';

        var (bStartY, bStartX) = bStart.ConvertToArrayIndices();
        grid[bStartY, bStartX] = 'B';

        var (bEndY, bEndX) = bEnd.ConvertToArrayIndices();
        grid[bEndY, bEndX] = 'b';

        DrawGridXAxis(true);
        for (var y = 0; y < _size; y++)
        {
            // Labels run from 0.00 at the top row to 1.00 at the bottom; row 13 is labeled 13 / 39
            // = 0.33.
            var yt = y / (double)(_size - 1);
            Trace.Write($"{yt:N2}");
            for (var x = 0; x < _size; x++)
            {
                Trace.Write($" {grid[y, x]}");
            }
            Trace.WriteLine((y + 1) % 5 == 0 ? '-' : '|');
        }
        DrawGridXAxis(false);
    }

    /// <summary>
    /// Marks up to 36 points on an ASCII grid in Point2D space, with the y-axis pointing up.
    /// </summary>
    public static void DrawGrid(List<Point2D> points)
    {
        var grid = new char[_size, _size];
        for (var y = 0; y < _size; y++)
        {
            for (var x = 0; x < _size; x++)
            {
                grid[y, x] = ' ';
            }
        }

        var markers = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        // Only the first 36 points are marked, one marker each in list order; the rest are
        // ignored.
        for(var ptIndex = 0; ptIndex < Math.Min(points.Count, markers.Length); ptIndex++)
        {
            var (y, x) = points[ptIndex].ConvertToArrayIndicesReversedY();
            grid[y, x] = markers[ptIndex];
        }

        DrawGridXAxis(true);
        for (var y = 0; y < _size; y++)
        {
            // Y points up here: row 0 is labeled 1.00 and row 39 is labeled 0.00.
            var yt = 1.0 - y * 1.0 / (_size - 1);
            Trace.Write($"{yt:N2}");
            for (var x = 0; x < _size; x++)
            {
                Trace.Write($" {grid[y, x]}");
            }
            Trace.WriteLine((y + 1) % 5 == 0 ? '-' : '|');
        }
        DrawGridXAxis(false);
    }


    /// <summary>
    /// Marks the start and end points of the two base lines on an ASCII grid in Point2D space.
    /// </summary>
    public static void DrawGrid(BaseLine guideline1, BaseLine guideline2)
    {
        DrawGrid(new List<BaseLine>() { guideline1, guideline2 });
    }

    /// <summary>
    /// Marks the start and end points of all base lines on an ASCII grid in Point2D space.
    /// </summary>
    public static void DrawGrid(List<BaseLine> lines)
    {
        var grid = new char[_size, _size];
        for (var y = 0; y < _size; y++)
        {
            for (var x = 0; x < _size; x++)
            {
                grid[y, x] = ' ';
            }
        }

        foreach(var line in lines)
        {
            var (startY, startX) = line.Start.ConvertLineToArrayIndices();
            var (endY, endX) = line.End.ConvertLineToArrayIndices();

            grid[startY, startX] = line.Marker;
            // The start gets the line's Marker; the end gets it passed through FlipCharCase when
            // it is a letter, otherwise the same marker.
            grid[endY, endX] = char.IsLetter(line.Marker) ? line.Marker.FlipCharCase() : line.Marker;
        }

        DrawGridXAxis(true);
        for (var y = 0; y < _size; y++)
        {
            var yt = y / (double)(_size - 1);
            Trace.Write($"{yt:N2}");
            for (var x = 0; x < _size; x++)
            {
                Trace.Write($" {grid[y, x]}");
            }
            Trace.WriteLine((y + 1) % 5 == 0 ? '-' : '|');
        }
        DrawGridXAxis(false);
    }

    /// <summary>
    /// Marks the start and end points of all capture lines on an ASCII grid in Point2D space.
    /// </summary>
    public static void DrawGrid(List<CaptureLine> lines)
    {
        var grid = new char[_size, _size];
        for (var y = 0; y < _size; y++)
        {
            for (var x = 0; x < _size; x++)
            {
                grid[y, x] = ' ';
            }
        }

        foreach (var line in lines)
        {
            // Capture lines are plotted by the start and end of their BaseLine.
            var (startY, startX) = line.BaseLine.Start.ConvertCaptureLineToArrayIndices();
            var (endY, endX) = line.BaseLine.End.ConvertCaptureLineToArrayIndices();

            grid[startY, startX] = line.Marker;
            grid[endY, endX] = char.IsLetter(line.Marker) ? line.Marker.FlipCharCase() : line.Marker;
        }

        DrawGridXAxis(true);
        for (var y = 0; y < _size; y++)
        {
            var yt = y / (double)(_size - 1);
            Trace.Write($"{yt:N2}");
            for (var x = 0; x < _size; x++)
            {
                Trace.Write($" {grid[y, x]}");
            }
            Trace.WriteLine((y + 1) % 5 == 0 ? '-' : '|');
        }
        DrawGridXAxis(false);
    }

    private static void DrawGridXAxis(bool isGridTop)
    {
        // Two characters per cell, a space and the marker; with 40 cells neither check below
        // throws, since 80 is at least 4 and divisible by 4.
        const int gridSize = 2 * _size;

        if (gridSize < YAxisPaddingCount)
        {
            throw new ArgumentException("gridSize must be at least 4!", nameof(gridSize));
        }

        if ((gridSize % YAxisPaddingCount) != 0)
        {
            throw new ArgumentException("gridSize must be divisible by 4!", nameof(gridSize));
        }

        // (80 - 4) / 4 = 19 dashes per run; four spaces, five '|' and four runs of 19 give 85
        // characters, the same width as a row of 4 label characters, 80 cell characters and 1 end
        // mark.
        var gridChunkSize = (gridSize - YAxisPaddingCount) / YAxisPaddingCount;

        var strBuilder = new StringBuilder();
        strBuilder.Append(YAxisPadding);
        for (var chunk = 0; chunk < YAxisPaddingCount + 1; chunk++)
        {
            strBuilder.Append('|');
            if (chunk < YAxisPaddingCount)
            {
                strBuilder.Append(new string('-', gridChunkSize));
            }
        }

        Trace.WriteLine(strBuilder.ToString());
        if (!isGridTop)
        {
            // A blank line after the bottom ruler separates consecutive plots.
            Trace.WriteLine("");
        }
    }

    /// <summary>
    /// convert unit interval to ascii indexes
    /// </summary>
    internal static (int, int) ConvertToArrayIndices(this Point2D p)
    {
        // Returns (row, column); for (0.5, 0.25), x = Round(19.5) = 20 because Math.Round rounds
        // halves to even, and y = Round(9.75) = 10; values outside 0..1 land on the edge cells.
        var x = (int)Math.Round(p.X * (_size - 1));
        var y = (int)Math.Round(p.Y * (_size - 1));

        x = Math.Clamp(x, 0, 39);
        return (Math.Clamp(y, 0, 39), x);
    }

    /// <summary>
    /// convert unit interval to ascii indexes with reversed y-axis
    /// </summary>
    internal static (int, int) ConvertToArrayIndicesReversedY(this Point2D p)
    {
        var x = (int)Math.Round(p.X * (_size - 1));
        // Flips y so that 1 maps to row 0; for Y = 0.25, (1 - 0.25) * 39 = 29.25 rounds to row 29.
        var y = (int)Math.Round((1.0 - p.Y) * (_size - 1));

        x = Math.Clamp(x, 0, 39);
        return (Math.Clamp(y, 0, 39), x);
    }

    /// <summary>
    /// convert unit interval to ascii indexes for base lines
    /// </summary>
    internal static (int, int) ConvertLineToArrayIndices(this Point2D p)
    {
        // Same mapping as ConvertToArrayIndices, with y not reversed.
        var x = (int)Math.Round(p.X * (_size - 1));
        var y = (int)Math.Round(p.Y * (_size - 1));

        x = Math.Clamp(x, 0, 39);
        return (Math.Clamp(y, 0, 39), x);
    }

    /// <summary>
    /// convert unit interval to ascii indexes for capture lines
    /// </summary>
    internal static (int, int) ConvertCaptureLineToArrayIndices(this Point2D p)
    {
        var x = (int)Math.Round(p.X * (_size - 1));
        var y = (int)Math.Round(p.Y * (_size - 1));

        x = Math.Clamp(x, 0, 39);
        return (Math.Clamp(y, 0, 39), x);
    }
}
