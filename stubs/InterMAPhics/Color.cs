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
