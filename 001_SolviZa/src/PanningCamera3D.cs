/*
 * Gives typed access to the native PanningCamera3D pointer held by BaseObject.
 */
namespace SolviZa{
    public class PanningCamera3D : Camera3D
    {
        public unsafe InterMAPhics.PanningCamera3D* getNativeObject(){
            return (InterMAPhics.PanningCamera3D*) ((BaseObject)this).getNativeObject();
        }
    }
}
