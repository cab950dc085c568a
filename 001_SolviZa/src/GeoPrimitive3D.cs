/*
 * Narrows the inherited native pointer to the native 3D geo primitive type.
 */
namespace SolviZa
{
    public abstract class GeoPrimitive3D : Primitive3D
    {
        public unsafe InterMAPhics.GeoPrimitive3D * getNativeObject()
        {
            return (InterMAPhics.GeoPrimitive3D*)base.getNativeObject();
        }
    }
}
