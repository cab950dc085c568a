/*
 * Narrows the inherited native pointer to the native world primitive type.
 */
namespace SolviZa
{
    public abstract class WorldPrimitive : Primitive2D
    {
        public unsafe InterMAPhics.WorldPrimitive* getNativeObject()
        {
            return (InterMAPhics.WorldPrimitive*)base.getNativeObject();
        }
    }
}
