// Stand-in for the native map engine's colour object (InterMAPhics::Color): it keeps its packed
// RGBA value; the format names the wrappers use for RGBA are one format.
namespace InterMAPhics
{
    public partial struct Color
    {
        public Object _base;

        public enum ColorFormat
        {
            BGRA = 0,
            RGBA = 1,
            ARGB = 2,
            BGR = 3,
            RGB = 4,
            COLOR_RGB__A = RGBA,
            cf_RGBA = RGBA,
            Format_RGBA8888 = RGBA,
            CF_RGBA = RGBA
        }
    }
}

namespace InterMAPhics
{
    public static unsafe partial class Interop
    {
        /// <summary>The packed value of a native colour in the format asked for.</summary>
        public static uint Color_RGBA(InterMAPhics.Color* color, InterMAPhics.Color.ColorFormat format)
        {
            return global::Module1.dgq(color, format);
        }
    }

    public unsafe partial struct GeoidModel
    {
        public Object _base;

        public static int getType(GeoidModel* model)
        {
            return Native.Get<int>(model, "Type");
        }
    }
}

public static unsafe partial class InterMAPhicsCPP
{
    public static int SpheroidModel_SpheroidModel_type(InterMAPhics.SpheroidModel* model)
    {
        return InterMAPhics.Native.Get<int>(model, "Type");
    }
}
