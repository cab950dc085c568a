/*
 * Engine-side wrapper around a native SDK raw image that exposes metadata, a thumbnail,
 * conversion, white-balance picking and histogram data. The constructor reads the unique id, the
 * metadata and the preview up front. It also asks the native image to collect a white-balanced
 * post-conversion histogram, which GetIceHistogramData later reads back. Conversions go through
 * the shared priority queue in RawImagePriorityExtensions, so they run one at a time alongside
 * other queued SDK work; Convert is the blocking form of ConvertAsync.
 */
using ImageEngine.Contract;
using P1.ImageSdk;
using EngineUtils;
using System;
using System.Threading.Tasks;
using IBitmapImage = ImageEngine.Contract.IBitmapImage;

namespace ImageEngine
{
    internal class RawImage : Disposable, IRawImage, IHaveAuxAndMetaDataOfImage
    {
        private readonly P1.ImageSdk.RawImage _nativeImage;

        internal RawImage(P1.ImageSdk.RawImage nativeImage)
        {
            UniqueId = nativeImage.GetTag(TagId.ImageUniqueId).StringValue;
            Metadata = new ImageMetadata(nativeImage);
            Thumbnail = new Bitmap(nativeImage.GetPreview()) ;
            _nativeImage = nativeImage;
            // Requests the histogram, with argument 512, for the same stage that
            // GetIceHistogramData reads, so both must name that stage.
            _nativeImage.RequestHistogram(HistogramStage.HISTOGRAM_AFTER_CONVERT_WITH_WHITEBALANCE, 512);
           
        }

        public string UniqueId { get; }

        public ImageMetadata Metadata { get; }

        public IBitmapImage Thumbnail { get; }

        public object CarryOn { get; set; }

        public bool IsSavedToDisk { get; set; }

        IConvertConfigurator IRawImage.CreateConvertConfigurator(ConvertConfig prototype)
        {
            // A null prototype is replaced by a default ConvertConfig before the canvas dimensions
            // are measured with it.
            prototype = prototype ?? new ConvertConfig();
            var (canvasWidth, canvasHeight) = _nativeImage.GetCanvasDimensions(prototype);
            return new ConvertConfigurator(canvasWidth, canvasHeight, Metadata.Width, Metadata.Height, Metadata.Orientation, prototype);
        }

        IBitmapImage IRawImage.Convert(IConvertConfigurator canvasConfigurator)
        {
            // Runs the async conversion on the thread pool and blocks on Result, always at Low
            // priority; failures surface as an AggregateException.
            return Task.Run(() => ConvertAsync(canvasConfigurator, ConversionPriority.Low)).Result;
        }

        public async Task<IBitmapImage> ConvertAsync(IConvertConfigurator canvasConfig, ConversionPriority priority, float gainLeft = 0, float gainRight = 0)
        {
            var image = await _nativeImage.EnqeueConvertAsync(canvasConfig.Configuration, priority, true);
            // Uses an exact type comparison, so only a HugeBitmapImage is accepted. It is disposed
            // after being promoted to a regular bitmap, which is wrapped in Bitmap.
            if (image.GetType() == typeof(HugeBitmapImage))
                using (HugeBitmapImage hugeImage = (HugeBitmapImage)image)
                {
                    return new Bitmap(hugeImage.PromoteToBitmapImage());
                }
            else
                throw new System.Exception("returned image is not of HugeBitmap type, as requested");
        }

        public Histogram GetIceHistogramData() {
           
            Histogram histogramAfter;
            // Returns null when the SDK reports no data for the requested stage.
            if (_nativeImage.GetHistogramStage(out histogramAfter, HistogramStage.HISTOGRAM_AFTER_CONVERT_WITH_WHITEBALANCE, false))
            {
                return histogramAfter;
            }

            return null;
        }

        (float red, float green, float blue) IRawImage.PickWhiteBalanceGain(IConvertConfigurator configurator, Point2D point2D, int radius)
        {
            var result = _nativeImage.PickWhiteBalanceGain(configurator.Configuration, point2D, radius);
            return (result.Red, result.Green, result.Blue);
        }

        (int Width, int Height) IRawImage.GetCanvasDimensions(IConvertConfigurator convertConfigurator)
        {
            return _nativeImage.GetCanvasDimensions(convertConfigurator.Configuration);
        }

        /// <summary>
        /// The thumbnail is released before the native image it was taken from.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            Thumbnail.Dispose();
            _nativeImage.Dispose();
        }

        protected override void DisposeUnmanagedResources()
        {
            
        }
    }
}
