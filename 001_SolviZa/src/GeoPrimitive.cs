/*
 * Narrows the inherited native pointer to the native geo primitive type.
 */
namespace SolviZa
{
    public abstract partial class GeoPrimitive : Primitive2D
    {
        public unsafe InterMAPhics.GeoPrimitive* getNativeObject()
        {
            return (InterMAPhics.GeoPrimitive*)base.getNativeObject();
        }
    }
}
