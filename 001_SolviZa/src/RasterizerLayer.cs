
/*
 * Returns the base object's native pointer, cast to the native rasterizer layer type.
 */
namespace SolviZa
{
    public class RasterizerLayer : WMTSLayer
    {
        public unsafe InterMAPhics.RasterizerLayer* getNativeObject()
        {
            return (InterMAPhics.RasterizerLayer*)((BaseObject)this).getNativeObject();
        }
    }
}
