using System.Collections.Generic;
using System.IO;
using System.Threading;
using iXProcess.Export;
using iXProcess.Utils;
using P1.ImageSdk;

namespace iXProcess.Tests;

public class ProcessingAndFileMovesTests
{
    /// <summary>A split dual-head image; it keeps only the error it ends with.</summary>
    private sealed class CompoundItem : IProcessItem
    {
        public string ImageUniqueId => "a";
        public IProcessItem.ConversionType Type => IProcessItem.ConversionType.DualHead;
        public Variant4<IProcessItem.SingleHeadConfig, IProcessItem.DualHeadConfig, IProcessItem.TripleHeadConfig, IProcessItem.TripleHeadPanaConfig> TypeConfig { get; set; }
        public ConvertConfig ConvertConfig { get; } = new();
        public TiffConfig TiffConfig { get; } = new();
        public JpegConfig JpegConfig { get; } = new();
        public ProcessRecipe.FileType OutputType => ProcessRecipe.FileType.Tiff;
        public IProcessItem.ExportType ExportFormat => IProcessItem.ExportType.ExportTiff;
        public bool OnlyJpegs => false;
        public bool SplitStitchedImage => true;
        public bool IsCompound => true;
        public string CameraPosition => "C";
        public string ImageDestinationPath { get; init; }
        public Dictionary<string, string> Paths { get; } = new();
        public bool IsReadyForProcessing => true;
        public bool HasErrorState => ErrorStateMessageLong != null;
        public string ErrorStateMessageLong { get; private set; }
        public void BeginProcessing() { }
        public void EndProcessingWithSuccess() { }
        public void EndProcessingWithError(string messageShort, string messageLong) => ErrorStateMessageLong = messageLong;
        public void ContinueProcessingWithIssue(string shortMessage, string longMessage) { }
        public void CancelProcessing() { }
    }

    [Fact]
    public void SplitStitchedImage_RecordsTheLeftAndRightFilesItWrites()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        const string iiq = "II*\0<x:xmpmeta><metriccalibration:C>70.12</metriccalibration:C>" +
                           "<metriccalibration:H>0.0046</metriccalibration:H></x:xmpmeta>";
        File.WriteAllText(Path.Combine(folder, "l.IIQ"), iiq);
        File.WriteAllText(Path.Combine(folder, "r.IIQ"), iiq);
        var item = new CompoundItem { ImageDestinationPath = Path.Combine(folder, "out", "Area_000004.tif") };
        item.TypeConfig = new IProcessItem.DualHeadConfig
            { LeftInputImagePath = Path.Combine(folder, "l.IIQ"), RightInputImagePath = Path.Combine(folder, "r.IIQ") };
        var converter = new TiffConversionSequential(new IProcessItem[] { item }, CancellationToken.None, false);

        Assert.True(converter.Start());
        Assert.True(converter.Ended.Wait(TimeSpan.FromSeconds(30)));

        Assert.Null(item.ErrorStateMessageLong);
        Assert.Equal(Path.Combine(folder, "out", "Area_000004_L.tif"), item.Paths["LEFT"]);
        Assert.Equal(Path.Combine(folder, "out", "Area_000004_R.tif"), item.Paths["RIGHT"]);
        Assert.All(item.Paths.Values, path => Assert.True(File.Exists(path), path));
    }
}
