// Stand-in for the native map engine's image results and image loading: the pixels handed over
// are kept on the image object; nothing is drawn.
namespace InterMAPhics
{
    public partial struct ImageStruct
    {
        public enum Error
        {
            OK = 0,
            NO_ERROR_IMAGE = OK,
            NotSet,
            UnknownError,
            IMAGE_LOADFAIL,
            IMAGE_BITMAP_CORRUPT,
            IMAGE_BITMAP_TOO_LARGE,
            IMAGE_UNSUPPORTED_BIT_DEPTH
        }
    }
}

public static unsafe partial class D
{
    /// <summary>Keeps a copy of the image's pixels with its size and format.</summary>
    public static InterMAPhics.ImageStruct.Error GeoImage_setByteArrayFromMemory(void* image, int width, int height, sbyte* data, InterMAPhics.Color.ColorFormat format)
    {
        if (data == null || width <= 0 || height <= 0)
            return InterMAPhics.ImageStruct.Error.IMAGE_BITMAP_CORRUPT;
        byte[] pixels = new byte[(long)width * height * (format == InterMAPhics.Color.ColorFormat.RGB || format == InterMAPhics.Color.ColorFormat.BGR ? 3 : 4)];
        System.Runtime.InteropServices.Marshal.Copy((System.IntPtr)data, pixels, 0, pixels.Length);
        InterMAPhics.Native.Set(image, "Pixels", pixels);
        InterMAPhics.Native.Set(image, "Width", width);
        InterMAPhics.Native.Set(image, "Height", height);
        InterMAPhics.Native.Set(image, "Format", format);
        return InterMAPhics.ImageStruct.Error.OK;
    }
}
