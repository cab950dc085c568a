/*
 * Casts the pointer held by the DisplayObject base to the native ScreenEllipse type, with no
 * runtime type check.
 */
using InterMAPhics;

namespace SolviZa
{
    public class ScreenEllipse : ScreenArea
    {
        public unsafe InterMAPhics.ScreenEllipse* getNativeObject()
        {
            InterMAPhics.ScreenEllipse* result;
            result = (InterMAPhics.ScreenEllipse*)((DisplayObject)this).getNativeObject();
            return result;
        }
    }
}
