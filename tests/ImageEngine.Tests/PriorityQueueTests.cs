/*
 * Checks that conversions queued on a RawImage run in priority order, and that a converted bitmap
 * has the requested output size. The static ConvertConfigPreprocessor hook is replaced by a
 * recorder that blocks on a gate, so one conversion can hold the executor while others queue. The
 * finally block sets the hook back to null because it is shared by every caller.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ImageEngine.Contract;
using ConvertOutput = ImageEngine.Contract.ConvertOutput;

namespace ImageEngine.Tests;

public class PriorityQueueTests
{
    private sealed class RecordingPreprocessor : IConvertConfigPreprocessor
    {
        public readonly ManualResetEventSlim Entered = new(false);
        public readonly ManualResetEventSlim Gate = new(false);
        /// <summary>
        /// Holds the crop X of each config, which serves as the request marker; it is locked
        /// because calls may arrive on other threads.
        /// </summary>
        public readonly List<int> Order = new();

        public P1.ImageSdk.ConvertConfig GetPreprocessedConvertConfig(P1.ImageSdk.RawImage image, P1.ImageSdk.ConvertConfig config)
        {
            Entered.Set();
            Gate.Wait();
            lock (Order) Order.Add(config.Crop.X);
            return config;
        }
    }

    private static P1.ImageSdk.ConvertConfig Config(int marker)
    {
        var config = new P1.ImageSdk.ConvertConfig();
        config.SetCrop(marker, 0, 200, 100);
        config.SetOutputWidth(100);
        return config;
    }

    [Fact]
    public async Task QueuedConversions_RunByPriority_AndGiveBitmapsOfOutputSize()
    {
        var path = Path.GetTempFileName();
        var preprocessor = new RecordingPreprocessor();
        RawImagePriorityExtensions.ConvertConfigPreprocessor = preprocessor;
        try
        {
            using var raw = new P1.ImageSdk.RawImage(path);
            // The first request holds the executor while the others queue up behind it.
            var tasks = new List<Task> { raw.EnqeueConvertAsync(Config(0), ConversionPriority.Low) };
            // Waiting until the first request is inside the preprocessor makes the other three
            // queue behind it, so their order comes from priority alone: HighestAvailable (2),
            // Thumbnail (3), then Idle (1).
            preprocessor.Entered.Wait();
            tasks.Add(raw.EnqeueConvertAsync(Config(1), ConversionPriority.Idle));
            tasks.Add(raw.EnqeueConvertAsync(Config(2), ConversionPriority.HighestAvailable));
            tasks.Add(raw.EnqeueConvertAsync(Config(3), ConversionPriority.Thumbnail));
            preprocessor.Gate.Set();
            await Task.WhenAll(tasks);
            Assert.Equal(new[] { 0, 2, 3, 1 }, preprocessor.Order);

            using var image = EntryPoint.CreateImage(path);
            var configurator = image.CreateConvertConfigurator(null);
            configurator.Configuration.SetCrop(0, 0, 200, 100);
            configurator.SetConvertOutput(ConvertOutput.FromSize(new System.Drawing.Size(100, 0)));
            using var bitmap = await image.ConvertAsync(configurator, ConversionPriority.UserInteraction);
            // A height of 0 keeps the aspect of the 200 x 100 crop at width 100: 100 x 100 / 200 =
            // 50 rows, and a stride of 300 is 3 bytes per pixel.
            Assert.Equal((100, 50, 300), (bitmap.Width, bitmap.Height, bitmap.Stride));
            Assert.Equal(300 * 50, bitmap.Data.Length);
        }
        finally
        {
            RawImagePriorityExtensions.ConvertConfigPreprocessor = null;
            File.Delete(path);
        }
    }
}
