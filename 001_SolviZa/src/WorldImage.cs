/*
 * Wraps a native world image so that managed code can load pixels into it and adjust its
 * transparency, intensity, alpha and color. Members reach the native image by casting the base
 * pointer, and most then call GC.KeepAlive(this) so the wrapper stays reachable until the native
 * call returns. The BitmapFromMemory setter converts a bitmap to 32-bit ARGB when needed, then
 * copies its pixels into a natively allocated buffer. It hands that buffer over as BGRA and frees
 * it afterwards.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public partial class WorldImage : WorldPrimitive
	{
		public unsafe string FileName
		{
			get
			{
				// The native character pointer is copied into a new managed string before
				// KeepAlive, so the returned text no longer depends on native memory.
				string result = new string(getNativeObject()->GetFileName());
				GC.KeepAlive(this);
				return result;
			}
		}

		public System.Drawing.Bitmap BitmapFromMemory
		{
			set
			{
				int size;
				System.Drawing.Bitmap bmpTemp;
				System.Drawing.Bitmap bmpFlippedTemp;
				byte[] rawData;
				unsafe
				{
					// Starting from UnknownError means a null bitmap, or a native allocation that
					// returns null, still ends in ThrowImageError.
					InterMAPhics.ImageStruct.Error result = InterMAPhics.ImageStruct.Error.UnknownError;
					if (value != null)
					{
						bmpTemp = value;
						// Other formats are copied and converted by Clone to Format32bppArgb. That
						// format's in-memory byte order on little-endian machines is B, G, R, A,
						// which matches the BGRA passed below. The intermediate copy is disposed
						// at once.
						if (value.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
						{
							bmpFlippedTemp = new Bitmap(value);
							bmpTemp = bmpFlippedTemp.Clone(new System.Drawing.Rectangle(0, 0, bmpFlippedTemp.Width, bmpFlippedTemp.Height),
									System.Drawing.Imaging.PixelFormat.Format32bppArgb);
							bmpFlippedTemp.Dispose();
						}

						System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bmpTemp.Width, bmpTemp.Height);
						System.Drawing.Imaging.BitmapData bmpData = bmpTemp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, bmpTemp.PixelFormat);

						IntPtr ptr = bmpData.Scan0;
						// Stride can be negative for bottom-up bitmaps, hence the absolute value.
						// For example, a 100 x 50 image at 4 bytes per pixel has stride 400, so
						// size is 400 * 50 = 20000 bytes.
						size = Math.Abs(bmpData.Stride) * bmpTemp.Height;
						rawData = new byte[size];

						// Copy the RGB values into the array
						Marshal.Copy(ptr, rawData, 0, size);
						byte[] imageData = rawData;

						// The pixels are copied a second time into native memory, and that buffer
						// is freed right after SetFromMemory returns, whatever result it gives.
						byte* imageBuf = InterMAPhics.Object.AllocBytes((ulong)size);
						if (imageBuf != null)
						{
							IntPtr ptrb = new System.IntPtr(imageBuf);
							Marshal.Copy(imageData, 0, ptrb, size);
							result = getNativeObject()->SetFromMemory(bmpTemp.Width, bmpTemp.Height, (sbyte*)imageBuf, InterMAPhics.Color.ColorFormat.BGRA);
							EUTF_Tools.SPT.Memoryutil.InterMAPhics_Free(imageBuf);
						}
						bmpTemp.UnlockBits(bmpData);
						// Only a converted copy is disposed here; the caller's bitmap stays owned
						// by the caller.
						if (!ReferenceEquals(bmpTemp, value))
						{
							bmpTemp.Dispose();
						}
						// A nonzero native error code is raised only after the bits are unlocked
						// and any converted copy is disposed.
						if (result != 0)
						{
							ImageException.ThrowImageError(result);
						}
					}
					else
					{
						ImageException.ThrowImageError(result);
					}
					GC.KeepAlive(this);
				}
			}
		}

		public void setByteArrayFromMemory(int width, int height, byte[] imageData)
		{
			// Uses BGRA as the byte order, the same order the bitmap setter passes.
			setByteArrayFromMemory(width, height, imageData, Color.ColorFormat.BGRA);
		}

		public Color.ColorFormat getRawDataFormat()
		{
			Color.ColorFormat destFormat;
			unsafe
			{
				// A native format without a case here falls back to BGRA.
				switch (getNativeObject()->GetRawDataFormat())
				{
					case InterMAPhics.Color.ColorFormat.BGRA:
						{
							destFormat = Color.ColorFormat.BGRA;
                            break;
						}
					case InterMAPhics.Color.ColorFormat.RGBA:
						{
							destFormat = Color.ColorFormat.RGBA;
                            break;
						}
					case InterMAPhics.Color.ColorFormat.ARGB:
						{
							destFormat = Color.ColorFormat.ARGB;
                            break;
						}
					case InterMAPhics.Color.ColorFormat.BGR:
						{
							destFormat = Color.ColorFormat.BGR;
                            break;
						}
					case InterMAPhics.Color.ColorFormat.RGB:
						{
							destFormat = Color.ColorFormat.RGB;
                            break;
						}
					default:
						{
							destFormat = Color.ColorFormat.BGRA;
                            break;
						}
				}
				GC.KeepAlive(this);
			}
			return destFormat;
		}

		public void unloadImage()
		{
			unsafe
			{
				getNativeObject()->UnloadImage();
				GC.KeepAlive(this);
			}
		}

		public Color TransparentColor
		{
			set
			{
				unsafe
				{
					// The color crosses to native code as its packed RGBA value.
					uint color = value.RGBA;
					getNativeObject()->SetTransparentColor(color);
				}
				GC.KeepAlive(this);
			}
		}

		public int PixelAsTransparent
		{
			set
			{
				unsafe
				{
					// The int is reinterpreted as uint, so in an unchecked context -1 arrives as
					// 4294967295.
					getNativeObject()->SetPixelAsTransparent((uint)value);
				}
				GC.KeepAlive(this);
			}
		}

		public void resetTransparency()
		{
			unsafe
			{
				getNativeObject()->ResetTransparency();
				GC.KeepAlive(this);
			}
		}

		public byte Intensity
		{
			get
			{
				byte intensity;
				unsafe
				{
					intensity = getNativeObject()->GetIntensity();
				}
				GC.KeepAlive(this);
				return intensity;
			}
			set
			{
				unsafe
				{
					getNativeObject()->SetIntensity(value);
				}
				GC.KeepAlive(this);
			}
		}

		public byte Alpha
		{
			get
			{
				byte alpha;
				unsafe
				{
					alpha = getNativeObject()->GetAlpha();
				}
				GC.KeepAlive(this);
				return alpha;
			}
			set
			{
				unsafe
				{
					getNativeObject()->SetAlpha(value);
				}
				GC.KeepAlive(this);
			}
		}

		public bool PremultiplyAlpha
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool premultiplyAlpha;
				unsafe
				{
					premultiplyAlpha = getNativeObject()->GetPremultiplyAlpha();
				}
				GC.KeepAlive(this);
				return premultiplyAlpha;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				unsafe
				{
					getNativeObject()->SetPremultiplyAlpha(value);
				}
				GC.KeepAlive(this);
			}
		}

		public void restoreColor()
		{
			unsafe
			{
				getNativeObject()->RestoreColor();
				GC.KeepAlive(this);
			}
		}

		public unsafe InterMAPhics.WorldImage* getNativeObject()
        {
            return (InterMAPhics.WorldImage*)base.getNativeObject();
        }
	}
}
