using System;
using System.IO;

namespace iXProcess.GainMap
{
    /// <summary>
    /// Writes a gain map binary file in the format specified:
    /// 1) width (int)
    /// 2) height (int)
    /// 3) noOfChannels (int)
    /// 4) Layout (int, 0=interleave, 1=chunky)
    /// 5) Grid (int, 0=center, 1=corner)
    /// Then the float data read from the getValue() function.
    /// </summary>
    internal static class GainMapWriter
    {
        /// <summary>
        /// Writes the specified gain map data to a file in a defined binary format.
        /// </summary>
        /// <remarks>The method throws exceptions for invalid input, I/O errors, permission issues, and
        /// ensures the output directory exists. The layout and grid parameters determine the order in which
        /// floating-point values are written:<list type="bullet"> <item><description><c>layout = 0</c>: write per
        /// pixel across all channels.</description></item><item><description><c>layout = 1</c>: write one channel
        /// across the entire grid before moving on to the next channel.</description></item></list></remarks>
        /// <param name="path">The file path where the gain map data will be saved.</param>
        /// <param name="width">The width of the gain map grid, in pixels. Must be greater than 0.</param>
        /// <param name="height">The height of the gain map grid, in pixels. Must be greater than 0.</param>
        /// <param name="noOfChannels">The number of channels in the gain map data. Must be 1 or 3.</param>
        /// <param name="layout">The data layout format. Use 0 for channel-by-channel per pixel, or 1 for channel-per-grid order.</param>
        /// <param name="grid">The grid type for the gain map. Use 0 for a center-aligned grid or 1 for a corner-aligned grid.</param>
        /// <param name="getValue">A function that retrieves the gain value for a specific row, column, and channel. The function takes a row
        /// index, column index, and channel index, and returns the corresponding gain value as a float.</param>
        /// <exception cref="ArgumentException">Thrown if <paramref name="path"/> is null, empty, or consists only of white-space characters.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="width"/> or <paramref name="height"/> are zero or negative, or if <paramref
        /// name="noOfChannels"/> is not 1 or 3.</exception>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="getValue"/> is null.</exception>
        /// <exception cref="IOException">Thrown if an I/O error occurs while writing the gain map file, including scenarios where the file cannot be
        /// accessed due to permissions, or the directory does not exist.</exception>
        /// <exception cref="Exception">Thrown if an unexpected error occurs during the writing process.</exception>
        public static void WriteGainMap(
            string path,
            int width,
            int height,
            int noOfChannels,
            int layout,
            int grid,
            Func<int, int, int, float> getValue)
        {
            // All argument checks run before the file is opened, so invalid input never truncates
            // an existing file.
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("Output path must be provided.", nameof(path));

            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException("Width/Height must be positive.");

            if (noOfChannels != 1 && noOfChannels != 3)
                throw new ArgumentOutOfRangeException(nameof(noOfChannels), "Must be 1 or 3.");

            if (layout != 0 && layout != 1)
                throw new ArgumentOutOfRangeException(nameof(layout),
                    "Layout must be 0 (interleave) or 1 (chunky).");

            if (grid != 0 && grid != 1)
                throw new ArgumentOutOfRangeException(nameof(grid),
                    "Grid must be 0 (center) or 1 (corner).");

            if (getValue == null)
                throw new ArgumentNullException(nameof(getValue));

            try
            {
                // Ensure directory exists
                var directory = Path.GetDirectoryName(path);
                // GetDirectoryName is empty or null for a bare file name or a root path. The file
                // then goes to the current directory or the root.
                if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Open the file for writing
                using var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
                using var bw = new BinaryWriter(fs);

                //----------------------------------------------------------------------
                // 1) Write Header
                //    width (int32), height (int32), noOfChannels (int32),
                //    layout (int32), grid (int32)
                bw.Write(width);
                bw.Write(height);
                bw.Write(noOfChannels);
                bw.Write(layout);
                bw.Write(grid);
                //----------------------------------------------------------------------

                // 2) Write data in the chosen layout
                if (layout == 0)
                {
                    // LAYOUT 0 = "interleave":
                    //   For each pixel (row,col), write all channels in sequence.
                    for (int r = 0; r < height; r++)
                    {
                        for (int c = 0; c < width; c++)
                        {
                            for (int ch = 0; ch < noOfChannels; ch++)
                            {
                                float val = getValue(r, c, ch);
                                bw.Write(val);
                            }
                        }
                    }
                }

                else
                {
                    // LAYOUT 1 = "channel-per-grid":
                    //   For each channel, write the entire (W×H) grid of that channel.
                    for (int ch = 0; ch < noOfChannels; ch++)
                    {
                        for (int r = 0; r < height; r++)
                        {
                            for (int c = 0; c < width; c++)
                            {
                                float val = getValue(r, c, ch);
                                bw.Write(val);
                            }
                        }
                    }
                }

                // This flush is explicit, but disposing the writer and stream would also flush.
                bw.Flush();
                fs.Flush();
            }
            catch (UnauthorizedAccessException uae)
            {
                throw new System.IO.IOException(
                    $"No permission to write file '{path}'.", uae);
            }
            catch (DirectoryNotFoundException dnfe)
            {
                throw new System.IO.IOException(
                    $"Directory not found for path '{path}'.", dnfe);
            }
            catch (IOException ioe)
            {
                throw new System.IO.IOException(
                    $"I/O error while writing '{path}': {ioe.Message}", ioe);
            }
            catch (Exception ex)
            {
                throw new System.Exception(
                    $"Unexpected error while writing gain map to '{path}': {ex.Message}", ex);
            }
        }
    }
}
