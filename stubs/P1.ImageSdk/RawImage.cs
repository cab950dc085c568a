// Stand-in for the vendor raw camera-image SDK (P1.ImageSdk): a raw camera file. It opens the file
// (a missing or unreadable file throws, as the SDK does) and knows only what the file system tells:
// its name and time. The sensor size is unknown, so the canvas is empty and conversions give blank
// bitmaps of the output size asked for.
using System;
using System.Globalization;
using System.IO;

namespace P1.ImageSdk
{
    public partial class RawImage : IDisposable
    {
        private readonly FileInfo _file;
        private readonly byte[] _data;

        /// <summary>A raw image read into memory: its name and time are not known.</summary>
        public RawImage(byte[] data) => _data = data;

        public RawImage(string path)
        {
            // Opening for read fails on a missing, locked or unreadable file.
            using (File.OpenRead(path)) { }
            _file = new FileInfo(path);
        }

        public ImageTag GetTag(TagId id) => id switch
        {
            TagId.ImageUniqueId when _file != null => new ImageTag(Path.GetFileNameWithoutExtension(_file.Name)),
            TagId.DateTimeOriginal when _file != null => new ImageTag(_file.LastWriteTime.ToString("yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture)),
            TagId.XmpPacket => new ImageTag(GetXmpPacket()),
            _ => throw new ArgumentOutOfRangeException(nameof(id))
        };

        /// <summary>Only the tags the file itself tells exist (the XMP packet when it holds one); the camera serial does not.</summary>
        public bool TagExists(TagId id) => (_file != null && (id == TagId.ImageUniqueId || id == TagId.DateTimeOriginal))
            || (id == TagId.XmpPacket && GetXmpPacket().Length > 0);

        /// <summary>The sensor size is not known without decoding the raw data.</summary>
        public int Width => 0;
        public int Height => 0;

        public IBitmapImage GetPreview() => new BitmapImage(0, 0, BitmapFormat.Bgr24, new Rect());

        public void RequestHistogram(HistogramStage stage, int bins)
        {
        }

        /// <summary>No histogram is computed by the stand-in, so none is ever available.</summary>
        public bool GetHistogramStage(out Histogram histogram, HistogramStage stage, bool wait)
        {
            histogram = null;
            return false;
        }

        /// <summary>The raw data is not decoded, so there is no raw histogram.</summary>
        public Histogram GetRawHistogramData() => null;

        public (int, int) GetCanvasDimensions(ConvertConfig config) => (0, 0);

        public IBitmapImage Convert(ConvertConfig config, Action<float> progress, bool useNativeMemory)
        {
            var (width, height) = config.GetOutputSize();
            return useNativeMemory
                ? new HugeBitmapImage(width, height, config.OutputFormat, config.Crop)
                : new BitmapImage(width, height, config.OutputFormat, config.Crop);
        }

        public IBitmapImage Convert(ConvertConfig config) => Convert(config, null, false);

        /// <summary>A blank image needs no correction: the correction value stays as given.</summary>
        public IBitmapImage Convert(ConvertConfig config, ref double correction, Action<float> progress, bool useNativeMemory) =>
            Convert(config, progress, useNativeMemory);

        /// <summary>A blank image has no colour cast, so the gains are neutral.</summary>
        public Color PickWhiteBalanceGain(ConvertConfig config, Point2D point, int radius) => new Color(1f, 1f, 1f);

        /// <summary>
        /// The XMP packet embedded in the file (from "&lt;x:xmpmeta" to "&lt;/x:xmpmeta&gt;"), or an
        /// empty string when the file holds none.
        /// </summary>
        public string GetXmpPacket()
        {
            var text = System.Text.Encoding.UTF8.GetString(_data ?? File.ReadAllBytes(_file.FullName));
            int start = text.IndexOf("<x:xmpmeta", StringComparison.Ordinal);
            int end = start < 0 ? -1 : text.IndexOf("</x:xmpmeta>", start, StringComparison.Ordinal);
            return end < 0 ? string.Empty : text.Substring(start, end - start + "</x:xmpmeta>".Length);
        }

        public void Dispose()
        {
        }
    }

    public partial class Stitching : IDisposable
    {
        /// <summary>The blank image of the stand-in has luma 0 everywhere.</summary>
        public int CalculateAverageLumaForOverlap(RawImage image) => 0;

        /// <summary>The stand-in has stitched nothing, so its last result is OK.</summary>
        public StitcherResult GetLastResult() => StitcherResult.OK;

        public void Dispose()
        {
        }
    }
}
