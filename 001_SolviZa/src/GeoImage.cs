using System;
using System.Drawing;

namespace SolviZa {
	/// <summary>
	/// This class represent a two dimensional color image drawn locked to the surface of the globe.
	/// </summary>
	public partial class GeoImage : GeoPrimitive {
		/// <summary>
		/// An image stretched over the four corner points, kept on the native object as
		/// latitude/longitude pairs in radians.
		/// </summary>
		public unsafe GeoImage(GeoPoint upperLeft, GeoPoint upperRight, GeoPoint lowerRight, GeoPoint lowerLeft)
		{
			setNativeObject(InterMAPhics.Native.Create());
			InterMAPhics.Native.Set(getNativeObject(), "Positions", new double[] {
				upperLeft.Latitude.Radians, upperLeft.Longitude.Radians, upperRight.Latitude.Radians, upperRight.Longitude.Radians,
				lowerRight.Latitude.Radians, lowerRight.Longitude.Radians, lowerLeft.Latitude.Radians, lowerLeft.Longitude.Radians });
		}

		/// <summary>
		/// Gets the file name used to load the image.
		/// </summary>
		public string FileName {
			get {
				unsafe {
					// The native string is copied into a managed string before KeepAlive, so the
					// wrapper stays alive while the native buffer is read.
					var toReturn = new string(D.GeoImage_getFileName(getNativeObject()));
					GC.KeepAlive(this);
					return toReturn;
				}
			}
		}

		/// <summary>
		/// This property sets the image data, using memory mapping to pass the image as a <see cref="Bitmap" /> image. This is useful when you want to 
		/// play a real time image format, or you don't wish to store the bitmap image on the hard drive.
		/// The image should be formatted as a System.Drawing.Bitmap, which can be derived from various types of images.
		/// Some common translations include:
		/// <code>
		/// Bitmap bm = new Bitmap("C:\\ImagePath\\Picture.bmp");
		/// </code>
		/// or
		/// <code>
		/// Image image = System.Drawing.Image.FromFile("C:\\ImagePath\\Picture.jpg");
		/// Bitmap bm = (Bitmap)image;
		/// </code>
		/// If the bitmap's <c>PixelFormat</c> is not <c>Format32bppArgb</c>, a copy of the bitmap
		/// converted to <c>Format32bppArgb</c> is used.
		/// </summary>
		/// <remarks>It is important to note that when a bitmap is memory mapped, the image data itself is not stored as part of the session, just the 
		/// memory pointer. All other memory mapped images display properly when reloaded in the same session, but bitmap images do not.</remarks>
		public unsafe Bitmap BitmapFromMemory {
			set {
				// The error starts as NotSet, so a null bitmap reaches ThrowImageError with
				// NotSet, and a failed allocation reaches it as well.
				InterMAPhics.ImageStruct.Error e = InterMAPhics.ImageStruct.Error.NotSet;
				if (value != null) {
					var bitmap = value;
					// The native call is told the data is BGRA. Format32bppArgb is stored in
					// memory as B,G,R,A, which is why every other format is converted first.
					if (bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb) {
						// This copies through a new Bitmap before cloning to 32bpp ARGB, so the
						// caller's bitmap is never locked or changed.
						var tempBitmap = new Bitmap(bitmap);
						var rect = new Rectangle(0, 0, tempBitmap.Width, tempBitmap.Height);
						bitmap = tempBitmap.Clone(rect, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
						tempBitmap.Dispose();
					}
					var rect2 = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
					System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(rect2, System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);
					IntPtr Scan0 = bitmapData.Scan0;
					// Stride can be negative for bottom-up bitmaps, so its absolute value is used.
					// For example, 100x50 at 32bpp gives 400*50 = 20000 bytes.
					int numBytes = Math.Abs(bitmapData.Stride) * bitmap.Height;
					var buffer = new byte[numBytes];
					// The locked pixels are first copied into a managed array, and from there into
					// native memory.
					System.Runtime.InteropServices.Marshal.Copy(Scan0, buffer, 0, numBytes);
					// The buffer is allocated by DynamicMemory and freed right after the native
					// call, so the native side must copy the data during that call.
					var tempArray = (sbyte*)DynamicMemory.New((ulong)numBytes);
					if (tempArray != null) {
						IntPtr ptr = new IntPtr(tempArray);
						System.Runtime.InteropServices.Marshal.Copy(buffer, 0, ptr, numBytes);
						// The width and height come from the converted bitmap, which is the one
						// whose bytes were copied.
						e = D.GeoImage_setByteArrayFromMemory(getNativeObject(), bitmap.Width, bitmap.Height, tempArray, InterMAPhics.Color.ColorFormat.BGRA);
						DynamicMemory.Delete(tempArray);
					}
					// The bits are unlocked after the native call, whatever its result was, and
					// before any exception is thrown.
					bitmap.UnlockBits(bitmapData);
					if (!ReferenceEquals(bitmap, value)) {
						bitmap.Dispose();
					}
					// Any result other than OK is turned into an exception, including NotSet when
					// the allocation returned null.
					if (e != InterMAPhics.ImageStruct.Error.OK) {
						ImageException.ThrowImageError(e);
					}
				}
				else {
					ImageException.ThrowImageError(e);
				}
				GC.KeepAlive(this);
			}
		}

		public void setByteArrayFromMemory(int width, int height, byte[] imageData) {
			// This overload defaults to BGRA, the same layout that BitmapFromMemory sends.
			setByteArrayFromMemory(width, height, imageData, Color.ColorFormat.BGRA);
		}

		/// <summary>
		/// Returns the raw data format of the image.
		/// </summary>
		/// <value>The data format.</value>
		public unsafe Color.ColorFormat getRawDataFormat() {
			Color.ColorFormat dataFormat;
			// Each native format is mapped one-for-one onto the managed enum.
			switch (D.GeoImage_getRawDataFormat(getNativeObject())) {
				case InterMAPhics.Color.ColorFormat.ARGB:
					dataFormat = Color.ColorFormat.ARGB;
					break;
				case InterMAPhics.Color.ColorFormat.RGBA:
					dataFormat = Color.ColorFormat.RGBA;
					break;
				case InterMAPhics.Color.ColorFormat.BGRA:
					dataFormat = Color.ColorFormat.BGRA;
					break;
				case InterMAPhics.Color.ColorFormat.BGR:
					dataFormat = Color.ColorFormat.BGR;
					break;
				case InterMAPhics.Color.ColorFormat.RGB:
					dataFormat = Color.ColorFormat.RGB;
					break;
				default:
					// Any native format not listed here is reported as BGRA.
					dataFormat = Color.ColorFormat.BGRA;
					break;
			}
			GC.KeepAlive(this);
			return dataFormat;
		}

		/// <summary>
		/// Unloads cached bitmap data, if any.
		/// </summary>
		public unsafe void unloadImage() {
			D.GeoImage_unloadImage(getNativeObject());
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Make the given color transparent
		/// </summary>
		/// <value>
		/// The color that should be transparent. Example: new Color(255, 255, 255, 255) makes white transparent.
		/// </value>
		public unsafe Color TransparentColor {
			set {
				var self = getNativeObject();
				// The colour goes to native code as its packed RGBA value.
				var color = value.RGBA;
				D.GeoImage_setTransparentColor(self, color);
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Sets the color of the pixels to draw transparent.
		/// </summary>
		/// <value>The color of the pixel to make transparent in RGB format where red is the highest byte
		/// and blue is the lowest byte.</value>
		public unsafe int PixelAsTransparent {
			set {
				var self = getNativeObject();
				// A negative int is reinterpreted as uint rather than rejected, so its bit pattern
				// is passed through unchanged.
				D.GeoImage_setTransparentPixelColor(self, (uint)value);
				GC.KeepAlive(this);
			}
		}
		/// <summary>
		/// Clears the transparent pixel color set with <see cref="PixelAsTransparent" />.
		/// </summary>
		public unsafe void resetTransparency() {
			D.GeoImage_clearTransparentPixel(getNativeObject());
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Evenly adds or removes this value to all pixels except for those colored with transparent color/pixel.
		/// </summary>
		public unsafe byte Intensity {
			get {
				byte image_intensity = D.GeoImage_getIntensity(getNativeObject());
				GC.KeepAlive(this);
				return image_intensity;
			}
			set {
				D.GeoImage_setIntensity(getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Alpha to draw image with.  This should be between 0 and 255, with 0 being invisible and 255 being fully visible.  Note that if your
		/// image has an alpha channel embedded in the image itself that this fact will be taken into account as well when combining these two alphas.
		/// </summary>
		public unsafe byte Alpha {
			get {
				byte imageAlpha = D.GeoImage_getAlpha(getNativeObject());
				GC.KeepAlive(this);
				return imageAlpha;
			}
			set {
				D.GeoImage_setAlpha(getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}
		/// <summary>
		/// If true and Alpha is not 0 or 255, texture RGB colors are alpha-interpolated with 0-0-0, while alpha values are modified similarly.  Default is false.
		/// </summary>
		public bool PremultiplyAlpha {
			get {
				unsafe {
					bool premultiply = D.GeoImage_getPremultiplyAlpha(getNativeObject());
					GC.KeepAlive(this);
					return premultiply;
				}
			}
			set {
				unsafe {
					// KeepAlive sits outside the unsafe block, but it still runs after the native
					// call, so the ordering is kept.
					D.GeoImage_setPremultiplyAlpha(getNativeObject(), value);
				}
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Removes <see cref="Intensity" />, <see cref="Alpha" />, and <see cref="PremultiplyAlpha" />
		/// </summary>
		public unsafe void restoreColor() {
			D.GeoImage_restoreColor(getNativeObject());
			GC.KeepAlive(this);
		}

		/// <summary>
		/// This narrows the base pointer to the GeoImage native type.
		/// </summary>
		public new unsafe InterMAPhics.GeoImage* getNativeObject() {
			return (InterMAPhics.GeoImage*)base.getNativeObject();
		}
	}
}
