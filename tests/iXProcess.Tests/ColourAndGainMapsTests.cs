/*
 * Checks gain-map and image-reading code against small synthetic images. Gain maps built from a
 * vignette are compared with the image or with its own pixels, and one is written to a temporary
 * file and read back. Camera gain-map files are backed up, restored and deleted in a temporary
 * folder. A second class checks exposure, dehaze, clipping and sidelap analysis of previews, and
 * the default convert config chosen from a saved template. Previews and project objects whose
 * constructors need WPF or a whole project are created uninitialized and filled through
 * reflection, so the tests depend on their private field names.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System.Runtime.InteropServices;
using iXProcess.ColorBalancing;
using iXProcess.GainMap;
using P1.ImageSdk;

namespace iXProcess.Tests;

public class ColourAndGainMapsTests
{
    /// <summary>A vignetted gray image: a horizontal times a vertical fall-off, brightest at (5, 3).</summary>
    private static Image<Gray, float> Vignette(int width, int height)
    {
        var image = new Image<Gray, float>(width, height);
        // Example: pixel (x 5, y 3) is 200 × 1 = 200, (8, 3) is 170, and the corner (10, 0) is 150
        // × 0.7 = 105; the value is a function of x times a function of y.
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                image.Data[y, x, 0] = (200f - 10f * Math.Abs(x - 5)) * (1f - 0.1f * Math.Abs(y - 3));
        return image;
    }

    [Fact]
    public void AdaptiveGainMap_OfASeparableVignette_IsTheImageItself_AndIsWrittenAndReadBack()
    {
        // KernelSize1 and KernelSize2 are static settings shared by every caller of
        // GainMapManager, so the test saves them here and puts them back in the finally block;
        // otherwise the zeros would carry into later tests.
        var (k1, k2) = (GainMapManager.KernelSize1, GainMapManager.KernelSize2);
        // With both kernel sizes at 0, the test expects the adaptive map to equal the input image
        // to two decimal places.
        GainMapManager.KernelSize1 = 0;
        GainMapManager.KernelSize2 = 0;
        var gray = Vignette(11, 7);
        // A fresh GUID in the name keeps repeated or concurrent runs from sharing one file.
        var path = Path.Combine(Path.GetTempPath(), $"colourmap-{Guid.NewGuid():N}.map");
        try
        {
            // The null-forgiving operator only silences the compiler; a null map would fail as a
            // NullReferenceException on the next line.
            var map = GainMapManager.GetAverageAsFloat(gray, GainMapManager.SmoothOption.Adaptive)!;
            // The channel count 1 and the two zeros after the size are read back verbatim by the
            // header check below; the callback supplies each value by row, column and channel.
            GainMapWriter.WriteGainMap(path, map.Width, map.Height, 1, 0, 0, (r, c, ch) => map.Data[r, c, ch]);

            using var reader = new BinaryReader(File.OpenRead(path));
            // The header is five 32-bit integers: width 11, height 7, then the three values passed
            // after them.
            Assert.Equal(new[] { 11, 7, 1, 0, 0 }, Enumerable.Range(0, 5).Select(_ => reader.ReadInt32()));
            // Values follow as 32-bit floats in row-major order, y outer and x inner, matching
            // this loop; precision 2 allows small rounding in the map.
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
    public void GainMapOfACamera_IsBackedUp_RestoredOverALaterMap_AndDeleted()
    {
        var folder = Path.Combine(Path.GetTempPath(), $"gainmaps-{Guid.NewGuid():N}");
        Directory.CreateDirectory(folder);
        try
        {
            // One-byte files let each copy be told apart by content: byte 2 is the original map
            // and byte 3 the later one.
            File.WriteAllBytes(Path.Combine(folder, "AB1.png"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(folder, "AB1.map"), new byte[] { 2 });
            // The serial AB1 names the files above; hasGainMap: true matches their presence.
            var camera = new iXProcess.UiGainMapGenerator.CameraViewModel(folder, "Cam", "AB1", hasGainMap: true);

            // A successful backup adds exactly one entry, whose Directory holds a copy of the map
            // under its original file name.
            Assert.True(camera.BackupCurrentGainMap());
            var backup = Assert.Single(camera.BackupList);
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(backup.Directory, "AB1.map")));

            // Writing byte 3 gives the camera a newer map, so the restore must bring back the
            // backed-up byte 2 over it.
            File.WriteAllBytes(Path.Combine(folder, "AB1.map"), new byte[] { 3 });
            Assert.True(camera.RestoreBackup(backup));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(folder, "AB1.map")));
            Assert.Equal(2, camera.BackupList.Count); // the later map was backed up before the restore
            // A second window finds both backups of the camera in the Backup folder.
            Assert.Equal(2, new iXProcess.UiGainMapGenerator.CameraViewModel(folder, "Cam", "AB1", true).BackupList.Count);

            // Its result is not checked: it ends by clearing IsSelected, whose setter reads WPF's Keyboard, which cannot load here.
            camera.DeleteCurrentGainMap();
            // Deleting removes both the png and the map file and clears HasGainMap, and a backup
            // attempted afterwards returns false.
            Assert.False(File.Exists(Path.Combine(folder, "AB1.png")) || File.Exists(Path.Combine(folder, "AB1.map")));
            Assert.False(camera.HasGainMap);
            Assert.False(camera.BackupCurrentGainMap());
        }
        finally
        {
            // The recursive delete also removes the Backup subfolder created inside during the
            // test.
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void BackupsOfACamera_LeaveOutTheBackupsOfACameraWhoseSerialStartsTheSame()
    {
        var folder = Path.Combine(Path.GetTempPath(), $"gainmaps-{Guid.NewGuid():N}");
        // Backup folders sit under folder\Backup and begin with the serial and an underscore;
        // AB12's folder also begins with the characters AB1, and Assert.Single below requires it
        // to be left out of AB1's list.
        Directory.CreateDirectory(Path.Combine(folder, "Backup", "AB1_2024.01.05"));
        Directory.CreateDirectory(Path.Combine(folder, "Backup", "AB12_2024.01.05"));
        try
        {
            var backup = Assert.Single(new iXProcess.UiGainMapGenerator.CameraViewModel(folder, "Cam", "AB1", true).BackupList);
            // Name is the text "Backup: " followed by the folder's name.
            Assert.Equal("Backup: AB1_2024.01.05", backup.Name);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void RadialGainMap_NeverRisesAwayFromTheBrightestPixel()
    {
        var gray = Vignette(11, 7);
        gray.Data[0, 10, 0] = 190f; // a bright corner pixel far from the centre

        // Unlike the first test, the kernel sizes are left at their current values here.
        var map = GainMapManager.GetAverageAsFloat(gray, GainMapManager.SmoothOption.Radial)!;

        // Along row 3 the raw values are 200 at x 5 and 170 at x 8; the map must not increase from
        // the brightest pixel through (8, 3) out to the corner.
        Assert.True(map.Data[3, 5, 0] >= map.Data[3, 8, 0]);
        Assert.True(map.Data[3, 8, 0] >= map.Data[0, 10, 0]);
        // The corner was raised from its vignette value of 105 to 190; the map must stay below 190
        // there, so the outlier is not kept as it is.
        Assert.True(map.Data[0, 10, 0] < 190f);
    }

    /// <summary>
    /// Implements IBitmapImage over a managed byte array, so LargeBitmapImage can be fed exact
    /// pixel bytes with a chosen format, size and row stride in bytes.
    /// </summary>
    private sealed class Bitmap(BitmapFormat format, int width, int height, int stride, byte[] pixels) : IBitmapImage
    {
        public long ByteSize => pixels.LongLength;
        public Rect SourceCrop => new();
        public BitmapFormat Format => format;
        public int Width => width;
        public int Height => height;
        public int Stride => stride;
        /// <summary>
        /// Each call pins the array anew; the returned provider frees that handle when disposed, so
        /// the caller must dispose it to unpin the array.
        /// </summary>
        public IIntPtrProvidable GetIntPtr() => new Pinned(GCHandle.Alloc(pixels, GCHandleType.Pinned));
        /// <summary>
        /// Nothing to release: the pixels are an ordinary managed array.
        /// </summary>
        public void Dispose() { }

        private sealed class Pinned(GCHandle handle) : IIntPtrProvidable
        {
            public IntPtr Ptr => handle.AddrOfPinnedObject();
            public void Dispose() => handle.Free();
        }
    }

    [Fact]
    public void LargeBitmapImage_Reads48BitPixelsAsUshorts_And24BitPixelsAsBytes()
    {
        var rgb48 = new ushort[] { 1000, 2000, 65000, 3, 4, 5 };
        // Two RGB48 pixels of three 16-bit values each; AsBytes gives them as 12 bytes in the
        // machine's byte order, one full row at the 12-byte stride.
        var bytes48 = MemoryMarshal.AsBytes(rgb48.AsSpan()).ToArray();
        var deep = new LargeBitmapImage(new Bitmap(BitmapFormat.RGB48, 2, 1, 12, bytes48));
        var flat = new LargeBitmapImage(new Bitmap(BitmapFormat.Bgr24, 2, 1, 6, new byte[] { 10, 20, 250, 1, 2, 3 }));

        // RGB48 values come through unchanged; the output Stride of 6 counts values per row, not
        // bytes (12 bytes in, 6 values out).
        Assert.Equal(rgb48, deep.Data);
        Assert.Equal((6, 60000), (deep.Stride, deep.SaturationLimit));
        // Bgr24 bytes are widened to ushort without scaling, so 250 stays 250.
        Assert.Equal(new ushort[] { 10, 20, 250, 1, 2, 3 }, flat.Data);
        // The saturation limit depends on the source format: 60000 for the 16-bit bitmap and 230
        // for the 8-bit one.
        Assert.Equal((6, 230), (flat.Stride, flat.SaturationLimit));
    }

    [Fact]
    public void LargeBitmapImage_StartsEachRowAtItsStride_WhenSourceRowsArePadded()
    {
        // One pixel per row; each row is padded to four bytes.
        var flat = new LargeBitmapImage(new Bitmap(BitmapFormat.Bgr24, 1, 2, 4, new byte[] { 10, 20, 30, 0, 40, 50, 60, 0 }));

        // Source bytes 4 to 6 are the second row, after the padding byte at 3; they must appear at
        // the output's Stride, so the padding is skipped rather than read as pixel data.
        Assert.Equal(new ushort[] { 40, 50, 60 }, flat.Data[flat.Stride..(flat.Stride + 3)]);
    }
}

public class ExposureAndTemplateTests
{
    /// <summary>A gray scene: a left-to-right ramp, scaled by the given exposure factor.</summary>
    private static Image<Bgr, float> Scene(float exposure, int width = 40, int height = 20)
    {
        // Each row runs 40, 44, … 196 across the default 40 columns, all three channels equal,
        // times the exposure; at exposure 2 the top is 392.
        var image = new Image<Bgr, float>(width, height);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                for (int c = 0; c < 3; c++)
                    image.Data[y, x, c] = (40f + 4f * x) * exposure;
        return image;
    }

    [Fact]
    public void ExposureDeviation_OfTheSameSceneAtHalfTheLight_IsLowerBy1Point8Stops_AndZeroForALineImage()
    {
        // The same ramp at full and at half exposure; only the difference of the two deviations is
        // checked.
        var bright = iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.ExposureUtility.CalculateExposureDeviation(Scene(1f));
        var dark = iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.ExposureUtility.CalculateExposureDeviation(Scene(0.5f));

        // The 8-bit luma histogram rounds down, so the difference is close to, not exactly, 1.8.
        Assert.Equal(1.8, bright - dark, 1);
        // A scene one pixel wide gives a deviation of exactly 0.
        Assert.Equal(0f, iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.ExposureUtility.CalculateExposureDeviation(Scene(1f, 1, 20)));
    }
    [Fact]
    public void DeHaze_FindsEachChannelsBlackAndWhitePointInThePreviews_AndStretchesThemToTheFullRange()
    {
        // A hazy preview: red covers 60..200, green and blue 40..220.
        var preview = new Image<Bgr, byte>(16, 16);
        // With i = x + 16y running 0..255, red (channel 2 in Bgr order) is 60 + i mod 141,
        // wrapping after i 140, and green and blue are 40 + i mod 181, wrapping after i 180.
        for (int y = 0; y < 16; y++)
            for (int x = 0; x < 16; x++)
            {
                int i = x + 16 * y;
                preview.Data[y, x, 2] = (byte)(60 + i % 141);
                preview.Data[y, x, 1] = preview.Data[y, x, 0] = (byte)(40 + i % 181);
            }
        // Constructed with null; only SetPreviewHistogram and the dehaze methods are called on it
        // here.
        var tool = new iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers.ColorBalancingTool(null!);
        tool.SetPreviewHistogram(preview);

        var levels = tool.GetDehazeParameters(0, 0);
        // Rows are red, green, blue; each row holds the black point, then the white point stored
        // as 255 minus the level: red's 200 gives 55, green's 220 gives 35.
        Assert.Equal(new[,] { { 60, 55 }, { 40, 35 }, { 40, 35 } }, levels);
        // Shared levels: the lowest black point blended halfway towards each channel's own, the highest white point.
        Assert.Equal(new[,] { { 50, 35 }, { 40, 35 }, { 40, 35 } }, tool.GetDehazeParameters(0, 0, false, 0.5));

        // Each channel is stretched from its black point to its white point; pixel (0, 0) holds
        // red 60 and green 40, the black points, and becomes 0.
        var clear = iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers.ColorBalancingTool.DehazeImage(preview, levels);
        Assert.Equal((0, 0), (clear.Data[0, 0, 2], clear.Data[0, 0, 1]));
        // Pixel (8, 12) is i = 140 and pixel (11, 4) is i = 180, so both lie at their channel's
        // white point.
        Assert.Equal((254, 255), (clear.Data[8, 12, 2], clear.Data[11, 4, 1])); // red 200 and green 220 at the top
    }

    /// <summary>
    /// A preview holding the given image. Preview's constructor can only read its image from a file, through
    /// WPF's decoders, which cannot load here; so the preview is made without it and given the fields it sets.
    /// </summary>
    private static iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.Preview PreviewOf(Image<Bgr, float> image)
    {
        var type = typeof(iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.Preview);
        // GetUninitializedObject skips every constructor and field initializer, so each field
        // starts null or zero until it is set here.
        var preview = (iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.Preview)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        // Fields are found by name; if a private field is renamed, GetField returns null and the !
        // turns that into a NullReferenceException, so these strings must follow Preview.
        type.GetField("_image", flags)!.SetValue(preview, image);
        type.GetField("_options", flags)!.SetValue(preview, new iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.Preview.Options());
        var adjustments = type.GetField("_adjustmentList", flags)!;
        // The list is created from the field's own declared type, so the helper never has to name
        // that type.
        adjustments.SetValue(preview, Activator.CreateInstance(adjustments.FieldType));
        // IntensityX and IntensityY are set through their public setters to empty lists rather
        // than left null.
        type.GetProperty("IntensityX")!.SetValue(preview, new List<double>());
        type.GetProperty("IntensityY")!.SetValue(preview, new List<double>());
        return preview;
    }

    [Fact]
    public void Clipping_GainsEveryPreviewSoTheBrightestPixelOfAllEndsAt255_AndWarnsWhenAllPixelsAre0()
    {
        var overexposed = PreviewOf(Scene(2f)); // the ramp's top, 196 x 2 = 392, clips
        var fine = PreviewOf(Scene(1f));
        var previews = new Dictionary<string, iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.Preview> { ["a"] = overexposed, ["b"] = fine };
        // MinimizeExposureDeviation is set false; the maxima below are then each preview's own
        // scaled by 255 / 392.
        var options = new iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.ClippingJob.Options(new iXProcess.EventGroups.ColorBalancingEventGroup()) { MinimizeExposureDeviation = false };
        // In this class every job gets null as its first argument and has SaveImage off.
        var job = new iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.ClippingJob(null!, previews, new(), options) { SaveImage = false };

        job.Run();

        // One gain of 255 / 392 goes to every preview: the overexposed maximum of 392 reaches 255,
        // and the fine maximum of 196 becomes 196 × 255 / 392 = 127.5.
        Assert.Equal(255, overexposed.GetMaxValue(), 3);
        Assert.Equal(127.5, fine.GetMaxValue(), 3);
        // ClipCount is 0 once the brightest pixel of all sits at 255.
        Assert.Equal(0, overexposed.ClipCount);

        var black = new iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.ClippingJob(null!,
            new() { ["c"] = PreviewOf(Scene(0f)) }, new(), options) { SaveImage = false };
        black.Run();
        // A scene at exposure 0 is all zeros; the job reports that with this exact WarningMessage.
        Assert.Equal("All pixels are 0", black.WarningMessage);
    }

    [Fact]
    public void SidelapJob_ALineMeetingTwoEarlierLines_IsAppliedWithoutFailing()
    {
        static iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.LineSidelapInfo Pair(int thisLine, int otherLine, double factor)
            => new(thisLine, otherLine) { SidelapDifferenceFactor = factor };
        var pairs = new List<iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.LineSidelapInfo> { Pair(1, 2, 1.1), Pair(1, 3, 1.0), Pair(2, 3, 0.9) };
        // With no previews, this test checks only that Run completes and leaves WarningMessage
        // empty.
        var job = new iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.SidelapJob(null!, new(), new(), new(), pairs, new()) { SaveImage = false };

        job.Run();

        Assert.Equal("", job.WarningMessage);
    }

    [Fact]
    public void SidelapJob_GainsEachLaterLinesPreviewsByItsChainedFactor_AndLeavesTheFirstLine()
    {
        static iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.Preview OnLine(int lineNo)
        {
            // Each preview holds the ramp at half exposure, so its maximum is 98 before any gain.
            var preview = PreviewOf(Scene(0.5f));
            // ImageData's constructor needs a whole project; the job reads only its line number.
            var image = (iXProcess.Project.ImageData)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(iXProcess.Project.ImageData));
            // LoggedImage is declared on the flight-image base type, so the property is looked up
            // there; LineNum is the preview's line number.
            typeof(VelvaTo.FlightManagement.Models.ImageModel.FlightImage).GetProperty("LoggedImage")!.SetValue(image, new VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser.LoggedImage { LineNum = lineNo });
            // ImageData is set through its backing field, found by that field's exact name.
            typeof(iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.Preview).GetField("<ImageData>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.SetValue(preview, image);
            return preview;
        }
        var previews = new Dictionary<string, iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.Preview> { ["a"] = OnLine(1), ["b"] = OnLine(2), ["c"] = OnLine(3) };
        var pairs = new List<iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.LineSidelapInfo>
        {
            new(1, 2) { SidelapDifferenceFactor = 1.5 },
            new(1, 3) { SidelapDifferenceFactor = 0.8 },
            new(2, 3) { SidelapDifferenceFactor = 0.9 }, // line 3 keeps the factor of its first pair, and is gained once
        };
        // FixBias is off, so the gains below come from the factors alone.
        var job = new iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.SidelapJob(null!, new(), previews, new(), pairs, new()) { SaveImage = false, FixBias = false };

        job.Run();

        Assert.Equal(1.0, previews["a"].GetGain(), 6);
        Assert.Equal(1.5, previews["b"].GetGain(), 6);
        Assert.Equal(1.2, previews["c"].GetGain(), 6);
        // 98 × 1.5 = 147 shows that the gain also reaches the pixel values.
        Assert.Equal(98 * 1.5, previews["b"].GetMaxValue(), 3);
    }

    [Fact]
    public void AreaHistogram_OverMoreThanTwoBillionPixels_StillFindsTheBlackPoint()
    {
        var histogram = new iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.AreaHistogram();
        // The pixel total is taken from the first preview: 1000 x 1000 pixels, all at level 10.
        histogram.AddToHistogram(new Image<Bgr, float>(1000, 1000, new Bgr(10, 10, 10)));
        var small = new Image<Bgr, float>(1, 1, new Bgr(10, 10, 10));
        // Adds the one-pixel image 2,199 times, for 2,200 previews in all; counted at the first
        // preview's size, that is 2.2 billion pixels, above int.MaxValue (2,147,483,647).
        for (int i = 1; i < 2200; i++)
            histogram.AddToHistogram(small);

        // 2,200 x 1,000,000 pixels; a threshold of 0.0001 is 440 pixels, first reached at level 10.
        var levels = histogram.GetDeHazeParameters(0.0001, 0, 1, 1, 1, backoff: 0);

        // levels[0, 0] is the first row's black point; every pixel is at level 10, so 10 is the
        // only level that can reach the threshold.
        Assert.Equal(10, levels[0, 0]);
    }

    [Fact]
    public void DeHazeJob_FindsBlackAndWhitePointsPerChannelOverAllPreviews_AndStretchesEachPreview_WhitePointOnlyWhenEnabled()
    {
        // A hazy preview: red covers 60..200, green and blue 40..215.
        static Image<Bgr, float> Hazy()
        {
            var image = new Image<Bgr, float>(16, 16);
            for (int i = 0; i < 256; i++)
            {
                // With i = row × 16 + column, red is 60 + i mod 141 (60..200), and green and blue
                // are 40 + i mod 176 (40..215).
                image.Data[i / 16, i % 16, 2] = 60 + i % 141;
                image.Data[i / 16, i % 16, 1] = image.Data[i / 16, i % 16, 0] = 40 + i % 176;
            }
            return image;
        }
        // These options give per-channel levels without blending, full dehaze amounts for all
        // three channels and no back-off.
        var options = new iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.DeHazeJob.Options(new iXProcess.EventGroups.ColorBalancingEventGroup())
        {
            AdjustBlackPoint = true, AdjustWhitePoint = true, BlackPointThreshold = 1, WhitePointThreshold = 1,
            BlackPointNoiseThreshold = 0, WhitePointNoiseThreshold = 0, BlackPointIndividualColorBalance = 1, WhitePointIndividualColorBalance = 1,
            DehazeRedAmount = 1, DehazeGreenAmount = 1, DehazeBlueAmount = 1, BackOff = 0
        };
        // Two identical previews: the levels are found over both together, and then each preview
        // is stretched.
        var previews = new Dictionary<string, iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.Preview> { ["a"] = PreviewOf(Hazy()), ["b"] = PreviewOf(Hazy()) };
        var job = new iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.DeHazeJob(null!, previews, new(), options) { SaveImage = false };

        job.Run();

        // The black point is the first level holding pixels, the white point the second from the top (stored from 255).
        Assert.Contains("R: 60 56", job.Info);
        // Red's top level is 200 and the second from the top 199, stored as 255 − 199 = 56;
        // green's second from the top is 214, stored as 41.
        Assert.Contains("G: 40 41", job.Info);
        var image = previews["b"].GetImageAsFloats();
        // Pixel (0, 0) holds the black points, red 60 and green 40, and ends at 0.
        Assert.Equal((0f, 0f), (image.Data[0, 0, 2], image.Data[0, 0, 1]));
        Assert.Equal(254.2, image.Data[8, 11, 2], 1); // red 199 (pixel 139)

        // With AdjustWhitePoint off, the stored white point is 0 while the black point is still
        // found.
        options.AdjustWhitePoint = false;
        job = new iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.DeHazeJob(null!, new() { ["c"] = PreviewOf(Hazy()) }, new(), options) { SaveImage = false };
        job.Run();
        Assert.Contains("R: 60 0", job.Info);
    }

    [Fact]
    public void AdjustmentTemplate_SavedAsJsonAndSelected_IsTheDefaultConvertConfig_WithTheGainMapSetting()
    {
        // A template stores its ConvertConfig as a serialized string, which the provider turns
        // back into a config.
        var saved = new iXProcess.ImageAdjustment.AdjustmentTemplate { Name = "Bright", ConvertConfigSerialized = new ConvertConfig { Exposure = 1.5f, Saturation = 0.25f }.Serialize() };
        // As AdjustmentTemplateManager writes a recipe file and reads it back.
        var json = System.Text.Json.JsonSerializer.Serialize(saved, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
        // The round trip checks that the serialized config survives being written to JSON and read
        // back.
        var read = System.Text.Json.JsonSerializer.Deserialize<iXProcess.ImageAdjustment.AdjustmentTemplate>(json)!;

        // The group's constructor builds WPF brushes, which cannot load here; the provider reads only these three members.
        var ui = (iXProcess.EventGroups.UiConfigurationEventGroup)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(iXProcess.EventGroups.UiConfigurationEventGroup));
        typeof(iXProcess.EventGroups.UiConfigurationEventGroup).GetField("<AdjustmentTemplateList>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .SetValue(ui, new List<iXProcess.ImageAdjustment.AdjustmentTemplate> { read });
        // The selected name must match a template's Name for that template's config to be used.
        ui.SelectedAdjustmentTemplate = new DalveRix.DataEvents.DataEvent<string>("SelectedAdjustmentTemplate", "Bright");
        ui.UseGainMapAsDefault = new DalveRix.DataEvents.DataEvent<bool>("UseGainMapAsDefault", true);
        var provider = new iXProcess.ImageAdjustment.ConvertConfigProvider(ui);
        var config = provider.GetDefaultConvertConfig();
        // With UseGainMapAsDefault true, GainMaskFileName is the literal "<serial>"; Exposure and
        // Saturation come from the saved template.
        Assert.Equal((1.5f, 0.25f, "<serial>"), (config.Exposure, config.Saturation, config.GainMaskFileName));

        // A selection naming no template falls back to the sharpening recipe (here none: a plain config).
        ui.SelectedAdjustmentTemplate.Data = "Gone";
        ui.UseGainMapAsDefault.Data = false;
        config = provider.GetDefaultConvertConfig();
        // With no matching template, Exposure is 0; with the gain map off, the file name is empty.
        Assert.Equal((0f, string.Empty), (config.Exposure, config.GainMaskFileName));
    }
}
