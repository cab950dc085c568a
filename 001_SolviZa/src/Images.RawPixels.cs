using System;
namespace SolviZa
{
	/// <summary>
	/// Handing raw pixels of a given format to a geographic image.
	/// </summary>
	public partial class GeoImage
	{
		public unsafe void setByteArrayFromMemory(int width, int height, byte[] imageData, Color.ColorFormat format)
		{
			InterMAPhics.ImageStruct.Error e;
			fixed (byte* data = imageData)
			{
				e = D.GeoImage_setByteArrayFromMemory(getNativeObject(), width, height, (sbyte*)data, Color.TranslateFromCLIColorFormat(format));
			}
			GC.KeepAlive(this);
			if (e != InterMAPhics.ImageStruct.Error.OK)
				ImageException.ThrowImageError(e);
		}
	}

	/// <summary>
	/// Handing raw pixels of a given format to a world image.
	/// </summary>
	public partial class WorldImage
	{
		public unsafe void setByteArrayFromMemory(int width, int height, byte[] imageData, Color.ColorFormat format)
		{
			InterMAPhics.ImageStruct.Error e;
			fixed (byte* data = imageData)
			{
				e = getNativeObject()->SetFromMemory(width, height, (sbyte*)data, Color.TranslateFromCLIColorFormat(format));
			}
			GC.KeepAlive(this);
			if (e != InterMAPhics.ImageStruct.Error.OK)
				ImageException.ThrowImageError(e);
		}
	}
}
