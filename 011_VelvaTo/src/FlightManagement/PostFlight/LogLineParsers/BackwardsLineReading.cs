namespace VelvaTo.FlightManagement.PostFlight.LogLineParsers;

using System;
using System.IO;
using System.Text;


/// <summary>
/// Method for reading image log backwards
/// </summary>
public static class BackwardsLineReading
{
    /// <summary>
    /// Skip to the trailing CRLF. Assume that we started inside a line ie could possibly be a trailing \r.
    /// </summary>
    public static void SkipTrailingCRLF(FileStream fileStream)
    {
        try
        {

            // Moves to the last byte. A file shorter than one byte makes Seek throw, and the catch
            // leaves the position wherever it was.
            fileStream.Seek(-1, SeekOrigin.End);
            byte[] newByte = new byte[1];
            fileStream.Read(newByte, 0, 1);
            // The stream is left after the last byte when that byte is not a line feed, so the
            // caller starts scanning from the end of the file.
            if (Encoding.Default.GetString(newByte) != "\n") // must read the first /n before we can exit
            {
                return;
            }
            // Reading moved one byte forward, so stepping back two bytes lands on the byte before
            // the final line feed.
            fileStream.Seek(-2, SeekOrigin.Current);
            fileStream.Read(newByte, 0, 1);
            if (Encoding.Default.GetString(newByte) != "\r") // must read the first /r before we can exit
            {
                return;
            }
            // After this step the position sits on the carriage return, so the next backward scan
            // starts inside the last real line.
            fileStream.Seek(-1, SeekOrigin.Current);
        }
        catch (Exception)
        {
            // either we found what we are looking for or we ex
        }
    }

    /// <summary>
    /// Seek backwards until we find the previous CR LF
    /// </summary>
    /// <param name="stream"></param>
    /// <returns></returns>
    public static bool SeekBackwardsUntilCRLF(FileStream stream)
    {
        try
        {
            // At position zero there is no earlier byte to read, so the start of the file has been
            // reached.
            if (stream.Position < 1)
            {
                return false;
            }

            stream.Seek(-1, SeekOrigin.Current);
            byte[] newByte = new byte[1];
            // Each pass reads one byte forward and then steps back two, so the scan moves one byte
            // toward the start of the file each time.
            while (stream.Read(newByte, 0, 1) == 1) // seek back until /r or /n and end. leave cursor after /n or before eof
            {
                // The stream is left just after the line feed, so the next read returns the first
                // byte of the line that follows it.
                if (Encoding.Default.GetString(newByte) == "\n") // we will always read a /n first
                {
                    return true;
                }

                // Stepping back two from below position 2 would go before the start of the file,
                // so the scan stops with false.
                if (stream.Position < 2)
                {
                    return false;
                }

                stream.Seek(-2, SeekOrigin.Current);
            }
        }
        catch (Exception)
        {
            // either we found whats we are looking for or we ex
        }

        // False means no earlier line feed was found, or a seek or read threw.
        return false;
    }
}
