/*
 * Wraps a native screen image: each member fetches the typed native pointer through
 * getNativeObject, forwards to the matching native call, then calls GC.KeepAlive(this) so the
 * wrapper outlives the call. Pixels arrive either from a System.Drawing bitmap, converted to
 * 32-bit ARGB and copied through a temporary native buffer, or from a caller's byte array pinned
 * in place. ImageException.ThrowImageError turns native error codes from those loads into
 * exceptions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace SolviZa
{
    public class ScreenImage : ScreenPrimitive
    {
        public unsafe string FileName
        {
            get
            {
                string resultantString = new string(InterMAPhics.ScreenImage.getFileName(getNativeObject()));
                GC.KeepAlive(this);
                return resultantString;
            }
        }
        /// <summary>
        /// A null bitmap does nothing and raises no error. Other formats are first copied and
        /// cloned to Format32bppArgb, whose in-memory byte order is B, G, R, A, which is why BGRA
        /// is passed to the native call.
        /// </summary>
        public unsafe Bitmap BitmapFromMemory
        {
            set
            {
                InterMAPhics.ImageStruct.Error iMPHERROR;
                iMPHERROR = InterMAPhics.ImageStruct.Error.NO_ERROR_IMAGE;

                if (value != null)
                {
                    Bitmap bitmap;

                    bitmap = value;

                    if (value.PixelFormat != PixelFormat.Format32bppArgb)
                    {
                        Bitmap converted = new Bitmap(value);
                        bitmap = converted.Clone(new Rectangle(0, 0, converted.Width, converted.Height), PixelFormat.Format32bppArgb);
                        // Only the intermediate copy is disposed here; the clone is disposed after
                        // unlocking, and the caller's bitmap is never disposed.
                        converted.Dispose();
                    }
                    int height;
                    int width;
                    Rectangle rectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                    BitmapData bitmapData = bitmap.LockBits(rectangle, ImageLockMode.ReadWrite, bitmap.PixelFormat);
                    IntPtr scan = bitmapData.Scan0;
                    // Stride can be negative for bottom-up bitmaps, hence Math.Abs. For 32-bit
                    // pixels the stride equals width times 4, so a 3 by 2 image copies 24 bytes.
                    int byteCount = Math.Abs(bitmapData.Stride) * bitmap.Height;
                    byte[] array = new byte[byteCount];
                    Marshal.Copy(scan, array, 0, byteCount);
                    // If this native allocation returns null, the image is left unchanged and no
                    // exception follows, because the error code stays NO_ERROR_IMAGE.
                    byte* ptr = (byte*)InterMAPhics.NativeMethods.mphAllocateMemory((ulong)byteCount);
                    if (ptr != null)
                    {
                        IntPtr destination = new IntPtr(ptr);
                        Marshal.Copy(array, 0, destination, byteCount);
                        InterMAPhics.ScreenImage* nativeObject = getNativeObject();
                        height = bitmap.Height;
                        width = bitmap.Width;
                        iMPHERROR = InterMAPhics.ScreenImage.setImageFromMemory(nativeObject, width, height, (sbyte*)ptr, InterMAPhics.Color.ColorFormat.BGRA);
                        // Frees the native buffer as soon as setImageFromMemory returns, so this
                        // path holds no native memory afterwards.
                        InterMAPhics.NativeMethods.mphDeleteMemory((void*)ptr);
                    }
                    bitmap.UnlockBits(bitmapData);
                    if (!ReferenceEquals(bitmap, value))
                    {
                        bitmap.Dispose();
                    }
                }
                // Raised only after the bits are unlocked and the converted clone is disposed.
                if (iMPHERROR != 0)
                {
                    ImageException.ThrowImageError(iMPHERROR);
                }
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// fixed pins imageData for the duration of the native call, and a null or empty array pins
        /// as a null pointer. Nothing here checks the array length against width, height and
        /// format. Color.TranslateFromCLIColorFormat maps the managed format to the native one.
        /// </summary>
        public unsafe void setByteArrayFromMemory(int width, int height, byte[] imageData, Color.ColorFormat format)
        {
            InterMAPhics.ImageStruct.Error e;
            fixed (byte* data = imageData)
            {
                e = InterMAPhics.ScreenImage.setImageFromMemory(getNativeObject(), width, height, (sbyte*)data, Color.TranslateFromCLIColorFormat(format));
            }
            GC.KeepAlive(this);
            if (e != InterMAPhics.ImageStruct.Error.NO_ERROR_IMAGE)
                ImageException.ThrowImageError(e);
        }

        /// <summary>
        /// Defaults to BGRA, the same order BitmapFromMemory passes.
        /// </summary>
        public void setByteArrayFromMemory(int width, int height, byte[] imageData)
        {
            setByteArrayFromMemory(width, height, imageData, Color.ColorFormat.BGRA);
        }
        /// <summary>
        /// Maps the native format to the managed enum; BGRA and any value other than RGBA, ARGB,
        /// BGR and RGB come back as BGRA.
        /// </summary>
        public unsafe Color.ColorFormat getRawDataFormat()
        {
            Color.ColorFormat result;
            switch (InterMAPhics.ScreenImage.getRawDataFormat(getNativeObject()))
            {
                case InterMAPhics.Color.ColorFormat.RGBA:
                    result = Color.ColorFormat.RGBA;
                    break;
                case InterMAPhics.Color.ColorFormat.ARGB:
                    result = Color.ColorFormat.ARGB;
                    break;
                case InterMAPhics.Color.ColorFormat.BGR:
                    result = Color.ColorFormat.BGR;
                    break;
                case InterMAPhics.Color.ColorFormat.RGB:
                    result = Color.ColorFormat.RGB;
                    break;
                default:
                    result = Color.ColorFormat.BGRA;
                    break;
            }
            GC.KeepAlive(this);
            return result;
        }
        public unsafe void unloadImage()
        {
            InterMAPhics.ScreenImage.unloadImage(getNativeObject());
            GC.KeepAlive(this);
        }
        public unsafe Color TransparentColor
        {
            set
            {
                uint rGBA;

                // Passes the color to native code as one packed RGBA integer.
                rGBA = value.RGBA;
                InterMAPhics.ScreenImage.setColorAsTransparent(getNativeObject(), rGBA);
                GC.KeepAlive(this);
            }
        }
        public unsafe int PixelAsTransparent
        {
            set
            {
                // Reinterprets the int as uint without a range check, so -1 becomes 4294967295.
                InterMAPhics.ScreenImage.setPixelAsTransparent(getNativeObject(), (uint)value);
                GC.KeepAlive(this);
            }
        }
        public unsafe void resetTransparency()
        {
            InterMAPhics.ScreenImage.resetTransparency(getNativeObject());
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Byte-typed, so the managed side can only pass values from 0 to 255.
        /// </summary>
        public unsafe byte Intensity
        {
            get
            {
                byte result = InterMAPhics.ScreenImage.getIntensity(getNativeObject());
                GC.KeepAlive(this);
                return result;
            }

            set
            {
                InterMAPhics.ScreenImage.setIntensity(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        public unsafe byte Alpha
        {
            get
            {
                byte result = InterMAPhics.ScreenImage.getAlpha(getNativeObject());
                GC.KeepAlive(this);
                return result;
            }

            set
            {
                InterMAPhics.ScreenImage.setAlpha(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        public unsafe bool PremultiplyAlpha
        {
            get
            {
                bool result = InterMAPhics.ScreenImage.isPremultipliedAlpha(getNativeObject());
                GC.KeepAlive(this);
                return result;
            }

            set
            {
                InterMAPhics.ScreenImage.setPremultipliedAlpha(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe void restoreColor()
        {
            InterMAPhics.ScreenImage.restoreColor(getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe InterMAPhics.ScreenImage* getNativeObject()
        {
            InterMAPhics.ScreenImage* result;
            result = (InterMAPhics.ScreenImage*)((DisplayObject)this).getNativeObject();
            return result;
        }
    }
}
