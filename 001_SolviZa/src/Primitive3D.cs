/*
 * An abstract 3D primitive whose getNativeObject only recasts the inherited native pointer to the
 * 3D type.
 */
namespace SolviZa
{
    public abstract class Primitive3D : Primitive
    {
        protected Primitive3D()
        {
        }


        public unsafe InterMAPhics.Primitive3D* getNativeObject()
        {
            return (InterMAPhics.Primitive3D*)base.getNativeObject();
        }
    }
}
