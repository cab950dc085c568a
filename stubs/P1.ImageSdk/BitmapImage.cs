// Stand-in for the vendor raw camera-image SDK (P1.ImageSdk): converted bitmaps. The stand-in's
// bitmaps are blank (all zero) pixel buffers of the size asked for.
using System;
using System.Runtime.InteropServices;

namespace P1.ImageSdk
{
    public interface IIntPtrProvidable : IDisposable
    {
        IntPtr Ptr { get; }
    }

    public interface IBitmapImage : IDisposable
    {
        long ByteSize { get; }
        Rect SourceCrop { get; }
        BitmapFormat Format { get; }
        int Width { get; }
        int Height { get; }
        int Stride { get; }
        IIntPtrProvidable GetIntPtr();
    }

    public class BitmapImage : IBitmapImage
    {
        protected readonly byte[] _pixels;

        public BitmapImage(int width, int height, BitmapFormat format, Rect sourceCrop)
        {
            Width = width;
            Height = height;
            Format = format;
            SourceCrop = sourceCrop;
            Stride = width * format switch
            {
                BitmapFormat.Gray_8 => 1,
                BitmapFormat.Grey16 => 2,
                BitmapFormat.Bgr24 or BitmapFormat.Format24Bpp => 3,
                BitmapFormat.Format32bppArgb => 4,
                _ => 6
            };
            _pixels = new byte[(long)Stride * height];
        }

        public long ByteSize => _pixels.LongLength;
        public Rect SourceCrop { get; }
        public BitmapFormat Format { get; }
        public int Width { get; }
        public int Height { get; }
        public int Stride { get; }

        public IIntPtrProvidable GetIntPtr() => new PinnedBuffer(_pixels);

        public void Dispose()
        {
        }

        private sealed class PinnedBuffer : IIntPtrProvidable
        {
            private GCHandle _handle;

            public PinnedBuffer(byte[] buffer) => _handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

            public IntPtr Ptr => _handle.AddrOfPinnedObject();

            public void Dispose()
            {
                if (_handle.IsAllocated) _handle.Free();
            }
        }
    }

    /// <summary>A bitmap in native memory, as asked for with useNativeMemory.</summary>
    public class HugeBitmapImage : BitmapImage
    {
        public HugeBitmapImage(int width, int height, BitmapFormat format, Rect sourceCrop)
            : base(width, height, format, sourceCrop)
        {
        }

        public IBitmapImage PromoteToBitmapImage() => new BitmapImage(Width, Height, Format, SourceCrop);

        /// <summary>The pixel rows, Stride bytes each.</summary>
        public ReadOnlyMemory<byte> Data => _pixels;
    }
}
