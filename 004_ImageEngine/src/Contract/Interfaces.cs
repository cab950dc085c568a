using System;
using System.Drawing;
using System.Threading.Tasks;
using P1.ImageSdk;

namespace ImageEngine
{
    /// <summary>Priority of queued SDK work; a lower value runs first.</summary>
    public enum ConversionPriority
    {
        HighestAvailable,
        UserInteraction,
        MediumHigh,
        Thumbnail,
        Low,
        Backup,
        Idle
    }
}

namespace ImageEngine.Contract
{
    /// <summary>Id, metadata and thumbnail of an opened image.</summary>
    public interface IHaveAuxAndMetaDataOfImage
    {
        string UniqueId { get; }
        ImageMetadata Metadata { get; }
        IBitmapImage Thumbnail { get; }
        object CarryOn { get; set; }
        bool IsSavedToDisk { get; set; }
    }

    /// <summary>An opened raw image, single or compound, that converts to bitmaps.</summary>
    public interface IRawImage : IHaveAuxAndMetaDataOfImage, IDisposable
    {
        IConvertConfigurator CreateConvertConfigurator(ConvertConfig prototype);
        IBitmapImage Convert(IConvertConfigurator configurator);
        Task<IBitmapImage> ConvertAsync(IConvertConfigurator canvasConfig, ConversionPriority priority, float gainLeft = 0f, float gainRight = 0f);
        Histogram GetIceHistogramData();
        (float red, float green, float blue) PickWhiteBalanceGain(IConvertConfigurator configurator, Point2D point2D, int radius);
        (int Width, int Height) GetCanvasDimensions(IConvertConfigurator convertConfigurator);
    }

    /// <summary>A converted bitmap with its pixel buffer.</summary>
    public interface IBitmapImage : IDisposable
    {
        BitmapFormat Format { get; }
        int Width { get; }
        int Height { get; }
        int Stride { get; }
        Rect SourceCrop { get; }
        ReadOnlySpan<byte> Data { get; }
    }

    /// <summary>Sets crop and output of a conversion in canvas coordinates.</summary>
    public interface IConvertConfigurator
    {
        void SetCanvasCrop(Rectangle cropRect);
        void SetConvertOutput(ConvertOutput output);
        ConvertConfig Configuration { get; }
    }

    /// <summary>Changes a conversion's settings just before the queued conversion runs.</summary>
    public interface IConvertConfigPreprocessor
    {
        ConvertConfig GetPreprocessedConvertConfig(P1.ImageSdk.RawImage image, ConvertConfig config);
    }

    /// <summary>Output of a conversion: a scale, or a size of which the larger side is used.</summary>
    public readonly struct ConvertOutput
    {
        public ConvertOutput(double scale, int width, int height)
        {
            Scale = scale;
            Width = width;
            Height = height;
        }

        public double Scale { get; }
        public int Width { get; }
        public int Height { get; }

        public static ConvertOutput FromSize(Size size) => new ConvertOutput(0d, size.Width, size.Height);
    }
}
