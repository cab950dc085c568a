/*
 * Tests check how a configurator built by Create clips a canvas crop and picks the output size,
 * and how a two-area compound canvas splits one crop and maps one point into its areas.
 */
using System;
using System.Drawing;
using ImageEngine.Contract;
using P1.ImageSdk;

namespace ImageEngine.Tests;

public class ConvertConfiguratorTests
{
    private static IConvertConfigurator Create() =>
        new ConvertConfigurator(100, 80, 80, 100, RawRotationAngle.CW90, new ConvertConfig());

    [Fact]
    public void SetCanvasCrop_ClipsCropToCanvas()
    {
        var configurator = Create();

        configurator.SetCanvasCrop(new Rectangle(90, 70, 20, 20));

        var crop = configurator.Configuration.Crop;
        // The 20x20 crop at (90, 70) keeps only 10 each way, so the canvas it is clipped to is 100
        // wide and 80 high.
        Assert.Equal((90, 70, 10, 10), (crop.X, crop.Y, crop.Width, crop.Height));
    }

    [Fact]
    public void SetConvertOutput_ScaleWins_ThenLargerSide_AndNothingFails()
    {
        var configurator = Create();

        configurator.SetConvertOutput(new ConvertOutput(0.5, 300, 400));
        // Once a scale factor is set, width and height stay unset even though a size was given as
        // well.
        Assert.Equal((0.5, null, null), (configurator.Configuration.OutputScaleFactor, configurator.Configuration.OutputWidth, configurator.Configuration.OutputHeight));

        configurator.SetConvertOutput(ConvertOutput.FromSize(new Size(300, 400)));
        // From 300x400 only the larger side, the height, is kept; at 300x300 the width is kept.
        Assert.Equal(400, configurator.Configuration.OutputHeight);

        configurator.SetConvertOutput(ConvertOutput.FromSize(new Size(300, 300)));
        Assert.Equal(300, configurator.Configuration.OutputWidth);

        Assert.Throws<ArgumentOutOfRangeException>(() => configurator.SetConvertOutput(ConvertOutput.FromSize(Size.Empty)));
    }

    [Fact]
    public void CompoundCanvas_SplitsCropBetweenAreas()
    {
        // Two 60 wide areas on a 100 wide canvas overlap by 20; the right one starts at 40.
        var canvas = new CompoundCanvas(new Rectangle(0, 0, 100, 50),
                                        new CompoundCanvas.CanvasArea(60, 50), new CompoundCanvas.CanvasArea(60, 50));
        var config = new ConvertConfig();
        config.SetCrop(0, 0, 30, 50);
        config.SetOutputScale(1);

        var (left, right, overlap) = canvas.CanvasToAreas(config);
        Assert.Equal(new Rectangle(0, 0, 30, 50), left.Crop);
        Assert.True(right.Crop.IsEmpty);
        // A crop ending at x 30 lies within the left area's 60, so the right area gets nothing and
        // there is no overlap.
        Assert.Equal(0, overlap);

        config.SetCrop(0, 0, 100, 50);
        (left, right, overlap) = canvas.CanvasToAreas(config);
        Assert.Equal(new Rectangle(0, 0, 60, 50), right.Crop);
        Assert.Equal(new Size(60, 50), left.Output);
        Assert.Equal(20, overlap);

        // Canvas x 65 lies past the left area's width of 60, so the left gets an empty point, and
        // 65 - 40 = 25 in the right area.
        Assert.Equal((Point.Empty, new Point(25, 5)), canvas.CanvasToAreas(new Point(65, 5)));
    }
}
