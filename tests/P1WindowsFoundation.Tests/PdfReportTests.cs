/*
 * Builds small PDF reports in a temporary folder and checks either the file that CloseDocument
 * writes or that a render failure reaches the caller.
 */
using P1WindowsFoundation.Utils;

namespace P1WindowsFoundation.Tests;

public class PdfReportTests
{
    [Fact]
    public void ReportIsWrittenAsPdfWithItsHeadingInTheOutline()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var report = new PDFReportCreator();
        report.CreateDocument(folder, MissionDebriefTypes.PostFlight, "Plan North", new DateTime(2024, 5, 17));
        report.AddParagraphTitle("Coverage");

        var path = report.CloseDocument();
        // Latin-1 maps each byte to one char, so the raw PDF bytes can be searched as text; in the
        // expected hex string, for example, 'C' becomes 0043.
        var text = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(path));
        File.Delete(path);
        Directory.Delete(folder);

        Assert.StartsWith("%PDF", text);
        // Outline titles are written as UTF-16BE hex strings.
        Assert.Contains("<FEFF" + string.Concat("Coverage".Select(c => ((int)c).ToString("X4"))) + ">", text);
    }

    [Fact]
    public void RenderFailureIsPassedOnToTheCaller()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var report = new PDFReportCreator();
        report.CreateDocument(folder, MissionDebriefTypes.PostFlight, "Plan North", new DateTime(2024, 5, 17));
        // A line with a single capture gives a one-point chart, which the renderer cannot draw.
        report.AddChart("Yaw", new[] { 1.5 }, new[] { "1" }, 0, -10, 10, 5, "Degrees");

        Assert.ThrowsAny<Exception>(() => report.CloseDocument());
        // Directory.Delete without recursion works only on an empty folder, so this also shows
        // that the failed close left no file behind.
        Directory.Delete(folder);
    }
}
