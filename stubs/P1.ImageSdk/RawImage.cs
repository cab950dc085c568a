// Stand-in for the vendor raw camera-image SDK (P1.ImageSdk): a raw camera file. It opens the file
// (a missing or unreadable file throws, as the SDK does) and knows only what the file system and the
// file itself tell: its name and time, and the size a TIFF-structured file names in its first
// directory (0 for any other file). Conversions give blank bitmaps of the output size asked for
// (of the whole frame where no crop is set), previews blank ones scaled from the file's size.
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
            (Width, Height) = ReadTiffSize(path);
        }

        /// <summary>Tags 256 and 257 of the first image directory; (0, 0) when the file is no TIFF or ends early.</summary>
        private static (int, int) ReadTiffSize(string path)
        {
            using var reader = new BinaryReader(File.OpenRead(path));
            ushort order = reader.BaseStream.Length < 8 ? (ushort)0 : reader.ReadUInt16();
            bool bigEndian = order == 0x4D4D;
            uint Read(int size)
            {
                var bytes = reader.ReadBytes(size);
                if (bytes.Length < size) throw new EndOfStreamException();
                if (bigEndian) Array.Reverse(bytes);
                return size == 2 ? BitConverter.ToUInt16(bytes, 0) : BitConverter.ToUInt32(bytes, 0);
            }
            try
            {
                if ((order != 0x4949 && !bigEndian) || Read(2) != 42) return (0, 0);
                reader.BaseStream.Position = Read(4);
                int width = 0, height = 0;
                for (uint entries = Read(2); entries > 0; entries--)
                {
                    uint tag = Read(2), type = Read(2);
                    Read(4);
                    // A SHORT value stands in the first two bytes of the value field.
                    uint value = type == 3 ? Read(2) + 0 * Read(2) : Read(4);
                    if (tag == 256) width = (int)value;
                    if (tag == 257) height = (int)value;
                }
                return (width, height);
            }
            catch (EndOfStreamException)
            {
                return (0, 0);
            }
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

        public int Width { get; }
        public int Height { get; }

        /// <summary>A blank preview of the whole frame, a sixteenth of its size each way.</summary>
        public IBitmapImage GetPreview() => new BitmapImage(Width / 16, Height / 16, BitmapFormat.Bgr24, new Rect());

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

        public (int, int) GetCanvasDimensions(ConvertConfig config) => (Width, Height);

        public IBitmapImage Convert(ConvertConfig config, Action<float> progress, bool useNativeMemory)
        {
            // An empty crop is the whole frame (as ResetCrop gives).
            if (config.Crop.Width == 0 || config.Crop.Height == 0)
            {
                config = config.Clone();
                config.SetCrop(0, 0, Width, Height);
            }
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
