using Emgu.CV;
using Emgu.CV.Structure;
using iXProcess.GainMap;

namespace iXProcess.Tests;

public class Issue12Tests
{
    /// <summary>A vignetted gray image: a horizontal times a vertical fall-off, brightest at (5, 3).</summary>
    private static Image<Gray, float> Vignette(int width, int height)
    {
        var image = new Image<Gray, float>(width, height);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                image.Data[y, x, 0] = (200f - 10f * Math.Abs(x - 5)) * (1f - 0.1f * Math.Abs(y - 3));
        return image;
    }

    [Fact]
    public void AdaptiveGainMap_OfASeparableVignette_IsTheImageItself_AndIsWrittenAndReadBack()
    {
        var (k1, k2) = (GainMapManager.KernelSize1, GainMapManager.KernelSize2);
        GainMapManager.KernelSize1 = 0;
        GainMapManager.KernelSize2 = 0;
        var gray = Vignette(11, 7);
        var path = Path.Combine(Path.GetTempPath(), $"ix12-{Guid.NewGuid():N}.map");
        try
        {
            var map = GainMapManager.GetAverageAsFloat(gray, GainMapManager.SmoothOption.Adaptive)!;
            GainMapWriter.WriteGainMap(path, map.Width, map.Height, 1, 0, 0, (r, c, ch) => map.Data[r, c, ch]);

            using var reader = new BinaryReader(File.OpenRead(path));
            Assert.Equal(new[] { 11, 7, 1, 0, 0 }, Enumerable.Range(0, 5).Select(_ => reader.ReadInt32()));
            for (int y = 0; y < 7; y++)
                for (int x = 0; x < 11; x++)
                    Assert.Equal(gray.Data[y, x, 0], reader.ReadSingle(), 2);
        }
        finally
        {
            (GainMapManager.KernelSize1, GainMapManager.KernelSize2) = (k1, k2);
            File.Delete(path);
        }
    }

    [Fact]
    public void RadialGainMap_NeverRisesAwayFromTheBrightestPixel()
    {
        var gray = Vignette(11, 7);
        gray.Data[0, 10, 0] = 190f; // a bright corner pixel far from the centre

        var map = GainMapManager.GetAverageAsFloat(gray, GainMapManager.SmoothOption.Radial)!;

        Assert.True(map.Data[3, 5, 0] >= map.Data[3, 8, 0]);
        Assert.True(map.Data[3, 8, 0] >= map.Data[0, 10, 0]);
        Assert.True(map.Data[0, 10, 0] < 190f);
    }
}
