/*
 * Wraps a native bitmap image and exposes its pixel bytes through a pointer-backed memory, so they
 * are read in place rather than copied into a managed array. Format, size and stride are forwarded
 * to the native image on every access, while the source crop is read once at construction. Data is
 * only usable while the pointer handle lives, and both the handle and the native image are
 * released on dispose.
 */
using System;
using EngineUtils;
using ImageEngine.Contract;
using P1.ImageSdk;

namespace ImageEngine
{
  /// <summary>
  /// Bitmap based on native (image sdk) IBitmapImage instance.
  /// </summary>
  internal class Bitmap : Disposable, Contract.IBitmapImage
  {
    private readonly P1.ImageSdk.IBitmapImage _bitmapImage;
    private readonly ReadOnlyMemory<byte> _bitmapMemory;
    private readonly P1.ImageSdk.IIntPtrProvidable _bitmapMemoryHandle;

    public unsafe Bitmap(P1.ImageSdk.IBitmapImage bitmapImage)
    {
      _bitmapImage = bitmapImage;

      var byteSize = _bitmapImage.ByteSize;
      // The memory manager takes an Int32 length, so byte sizes above int.MaxValue are refused
      // here.
      if (byteSize > int.MaxValue) {
        throw new InsufficientMemoryException($"Can't handle a bitmap larger than 2G. Byte size is {byteSize}");
      }

      _bitmapMemoryHandle = bitmapImage.GetIntPtr();
      _bitmapMemory = new UnmanagedMemoryManager<byte>((byte*) _bitmapMemoryHandle.Ptr.ToPointer(), (int) byteSize).Memory;
      var cropRect = _bitmapImage.SourceCrop;
      SourceCrop = new P1.ImageSdk.Rect {
        X = cropRect.X, Y = cropRect.Y, Width = cropRect.Width, Height = cropRect.Height
      };
    }

    #region IBitmapImage implementation

    public BitmapFormat Format => _bitmapImage.Format;
    public int Width => _bitmapImage.Width;
    public int Height => _bitmapImage.Height;
    public P1.ImageSdk.Rect SourceCrop { get; }
    public int Stride => _bitmapImage.Stride;
    public ReadOnlySpan<byte> Data => _bitmapMemory.Span;

    #endregion

    #region IDisposable support

    protected override void DisposeManagedResources()
    {
      _bitmapImage?.Dispose();
    }

    protected override void DisposeUnmanagedResources()
    {
      _bitmapMemoryHandle?.Dispose();
    }

    #endregion
  }
}
