/*
 * Narrows the inherited native pointer to the native 3D world primitive type.
 */
namespace SolviZa
{
    public abstract class WorldPrimitive3D : Primitive3D
    {
        public unsafe InterMAPhics.WorldPrimitive3D * getNativeObject()
        {
            return (InterMAPhics.WorldPrimitive3D*)base.getNativeObject();
        }
    }
}
