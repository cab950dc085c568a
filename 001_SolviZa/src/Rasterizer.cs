/*
 * Wraps a native rasterizer that draws attached map layers into pixels, either returned as a
 * System.Drawing bitmap or written to a file. Layers are attached through add. renderToBitmap has
 * the native side fill an unmanaged buffer, copies that buffer into a locked bitmap, then frees
 * it. lock and unlock forward to native functions and keep no state in the wrapper.
 */
namespace SolviZa
{
	public class Rasterizer : Container
	{
		[System.Obsolete("Use MapLayer, RasterizerLayer is no longer required.", false)]
		public unsafe void add(SolviZa.RasterizerLayer layer)
		{
			InterMAPhics.RasterizerLayer* tmp0 = layer.getNativeObject();
			InterMAPhics.NativeMethods.Rasterizer_add(getNativeObject(), tmp0);
		}


		/// <summary>
		/// Both add overloads call Rasterizer_add, with the native overload chosen by pointer type.
		/// No managed addDisplayObject call is made, unlike the container adds in the layer
		/// classes.
		/// </summary>
		public unsafe void add(SolviZa.MapLayer layer)
		{
			InterMAPhics.MapLayer* tmp0 = layer.getNativeObject();
			InterMAPhics.NativeMethods.Rasterizer_add(getNativeObject(), tmp0);
		}


		public enum OutputFormat : int
		{
			OutputFormatGeoTIFF = 0,
		}


		public enum PixelFormat : int
		{
			BGRA = 0,
			RGBA = 1,
			ARGB = 2,
			BGR = 3,
			RGB = 4,
		}


		public enum RenderFlags : int
		{
			TopToBottom = 0,
			BottomToTop = 1,
		}


		/// <summary>
		/// The body is empty, so calling this changes nothing.
		/// </summary>
		[System.Obsolete("The rasterizer will automatically update when an image is requested.", false)]
		public void update()
		{
		}


		public unsafe System.Drawing.Bitmap renderToBitmap(int width, int height, SolviZa.Rasterizer.PixelFormat format, SolviZa.Rasterizer.RenderFlags renderFlags)
		{
			byte[] imageBuffer;
			System.Drawing.Imaging.BitmapData bmpData;
			System.Drawing.Bitmap retBitMap;
			bmpData = null;
			// The bitmap is always created as Format32bppArgb, whatever format is requested.
			retBitMap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			// width * height * 4 bytes hold the native render, one 4-byte pixel each; for example,
			// 640x480 needs 1228800 bytes.
			void* dataPtr = System.Runtime.InteropServices.NativeMemory.Alloc((nuint)(ulong)(width * height * 4));
			InterMAPhics.Rasterizer* tmp0 = getNativeObject();
			InterMAPhics.Rasterizer.RenderFlags kflag_RenderFlags;
			// Any renderFlags value other than BottomToTop, such as a cast 5, is sent as
			// TopToBottom.
			kflag_RenderFlags = InterMAPhics.Rasterizer.RenderFlags.TopToBottom;
			if (renderFlags == SolviZa.Rasterizer.RenderFlags.TopToBottom)
			{
				kflag_RenderFlags = InterMAPhics.Rasterizer.RenderFlags.TopToBottom;
			}
			else
			{
				if (renderFlags == (SolviZa.Rasterizer.RenderFlags.BottomToTop))
				{
					kflag_RenderFlags = (InterMAPhics.Rasterizer.RenderFlags.BottomToTop);
				}
			}
			InterMAPhics.Rasterizer.PixelFormat kflag_PixelFormat;
			kflag_PixelFormat = InterMAPhics.Rasterizer.PixelFormat.BGRA;
			if (format == SolviZa.Rasterizer.PixelFormat.BGRA)
			{
				kflag_PixelFormat = InterMAPhics.Rasterizer.PixelFormat.BGRA;
			}
			else if (format == SolviZa.Rasterizer.PixelFormat.RGBA)
			{
				kflag_PixelFormat = (InterMAPhics.Rasterizer.PixelFormat.RGBA);
			}
			else if (format == SolviZa.Rasterizer.PixelFormat.ARGB)
			{
				kflag_PixelFormat = (InterMAPhics.Rasterizer.PixelFormat.ARGB);
			}
			else if (format == SolviZa.Rasterizer.PixelFormat.BGR)
			{
				kflag_PixelFormat = (InterMAPhics.Rasterizer.PixelFormat.BGR);
			}
			else if (format == SolviZa.Rasterizer.PixelFormat.RGB)
			{
				kflag_PixelFormat = (InterMAPhics.Rasterizer.PixelFormat.RGB);
			}
			// The bitmap is always Format32bppArgb (BGRA byte order in memory), so the native
			// fill uses BGRA and the bytes are copied as they are without reordering.
			InterMAPhics.NativeMethods.Rasterizer_renderToUInt32Buffer(tmp0, dataPtr, width, height, 0, InterMAPhics.Rasterizer.PixelFormat.BGRA, (uint)kflag_RenderFlags);
			System.IntPtr ptr;
			System.Drawing.Rectangle r;
			int h;
			int w;
			h = retBitMap.Height;
			w = retBitMap.Width;
			r = new System.Drawing.Rectangle(0, 0, w, h);
			// For 32-bit pixels Stride is width * 4, so Height * Stride matches the native buffer
			// size; for 640x480 that is 2560 * 480 = 1228800 bytes.
			bmpData = retBitMap.LockBits(r, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			imageBuffer = new byte[bmpData.Stride * bmpData.Height];
			// Pixels go through a managed array on their way to Scan0, because Marshal.Copy has no
			// pointer-to-pointer overload.
			System.Runtime.InteropServices.Marshal.Copy((System.IntPtr)dataPtr, imageBuffer, 0, (bmpData.Height * bmpData.Stride));
			ptr = bmpData.Scan0;
			System.Runtime.InteropServices.Marshal.Copy(imageBuffer, 0, ptr, imageBuffer.Length);
			// UnlockBits commits the written pixels to the bitmap. The native buffer is freed only
			// after both copies are done.
			retBitMap.UnlockBits(bmpData);
			System.Runtime.InteropServices.NativeMemory.Free(dataPtr);
			System.GC.KeepAlive(this);
			return retBitMap;
		}


		public unsafe void renderToFile(string path, int width, int height, SolviZa.Rasterizer.OutputFormat format)
		{
			System.IntPtr ptrToNativepath;
			// path goes out as an ANSI copy. kflag_pathstring wraps the same address as
			// ptrToNativepath, so FreeHGlobal releases that single allocation after the native
			// write.
			ptrToNativepath = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(path);
			sbyte* pathstring = (sbyte*)(void*)ptrToNativepath;
			InterMAPhics.NativeMethods.Rasterizer_renderToFile(getNativeObject(), pathstring, width, height, InterMAPhics.Rasterizer.OutputFormat.OutputFormatGeoTIFF);
			System.IntPtr kflag_pathstring;
			kflag_pathstring = new System.IntPtr((void*)pathstring);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(kflag_pathstring);
			System.GC.KeepAlive(this);
		}


		public unsafe void @lock()
		{
			InterMAPhics.NativeMethods.Rasterizer_lock(getNativeObject());
			System.GC.KeepAlive(this);
		}


		public unsafe void unlock()
		{
			InterMAPhics.NativeMethods.Rasterizer_unlock(getNativeObject());
			System.GC.KeepAlive(this);
		}


		public new unsafe InterMAPhics.Rasterizer* getNativeObject()
		{
			return (InterMAPhics.Rasterizer*)((SolviZa.BaseObject)this).getNativeObject();
		}
	}
}
