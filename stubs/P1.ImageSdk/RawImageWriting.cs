// Stand-in for the vendor raw camera-image SDK (P1.ImageSdk): writing a converted image. The
// stand-in's bitmaps are blank, so it writes blank files of the bitmap's size: an uncompressed 8-bit
// RGB TIFF, or a grey baseline JPEG whose every block is flat.
using System.IO;

namespace P1.ImageSdk
{
    public partial class RawImage
    {
        public void WriteAsTiff(string path, IBitmapImage bitmap, TiffConfig config)
        {
            uint width = (uint)bitmap.Width, height = (uint)bitmap.Height;
            long dataSize = 3L * width * height;
            const uint bitsPerSampleOffset = 8 + 2 + 9 * 12 + 4, dataOffset = bitsPerSampleOffset + 6;

            using var writer = new BinaryWriter(File.Create(path));
            writer.Write((byte)'I'); writer.Write((byte)'I'); writer.Write((ushort)42); writer.Write(8u);
            writer.Write((ushort)9);
            void Entry(ushort tag, ushort type, uint count, uint value)
            {
                writer.Write(tag); writer.Write(type); writer.Write(count); writer.Write(value);
            }
            Entry(256, 4, 1, width);                   // ImageWidth
            Entry(257, 4, 1, height);                  // ImageLength
            Entry(258, 3, 3, bitsPerSampleOffset);     // BitsPerSample 8,8,8
            Entry(259, 3, 1, 1);                       // no compression
            Entry(262, 3, 1, 2);                       // RGB
            Entry(273, 4, 1, dataOffset);              // StripOffsets
            Entry(277, 3, 1, 3);                       // SamplesPerPixel
            Entry(278, 4, 1, height);                  // RowsPerStrip: one strip
            Entry(279, 4, 1, (uint)dataSize);          // StripByteCounts
            writer.Write(0u);
            writer.Write((ushort)8); writer.Write((ushort)8); writer.Write((ushort)8);
            var zeros = new byte[64 * 1024];
            for (long left = dataSize; left > 0; left -= zeros.Length)
                writer.Write(zeros, 0, (int)System.Math.Min(left, zeros.Length));
        }

        public void WriteAsJpeg(string path, IBitmapImage bitmap, JpegConfig config)
        {
            int width = bitmap.Width, height = bitmap.Height;
            using var writer = new BinaryWriter(File.Create(path));
            void Marker(byte marker, params byte[] body)
            {
                writer.Write((byte)0xFF); writer.Write(marker);
                writer.Write((byte)((body.Length + 2) >> 8)); writer.Write((byte)(body.Length + 2));
                writer.Write(body);
            }
            byte[] OneCodeTable(byte classAndId)
            {
                // One symbol (0: DC difference 0, or AC end of block) with the one-bit code "0".
                var table = new byte[18];
                table[0] = classAndId;
                table[1] = 1;
                return table;
            }

            writer.Write((byte)0xFF); writer.Write((byte)0xD8);
            var quantisation = new byte[65];
            for (int i = 1; i < 65; i++) quantisation[i] = 1;
            Marker(0xDB, quantisation);
            Marker(0xC0, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 1, 1, 0x11, 0);
            Marker(0xC4, OneCodeTable(0x00));
            Marker(0xC4, OneCodeTable(0x10));
            Marker(0xDA, 1, 1, 0x00, 0, 63, 0);
            // Every 8x8 block is "no change, end of block": two 0 bits; the last byte is padded with 1s.
            long bits = 2L * ((width + 7) / 8) * ((height + 7) / 8);
            for (long i = 0; i < bits / 8; i++) writer.Write((byte)0);
            if (bits % 8 != 0) writer.Write((byte)((1 << (int)(8 - bits % 8)) - 1));
            writer.Write((byte)0xFF); writer.Write((byte)0xD9);
        }
    }
}
