/*
 * Casts the pointer held by the DisplayObject base to the native ScreenChordArc type, with no
 * runtime type check.
 */
using InterMAPhics;

namespace SolviZa
{
    public class ScreenChordArc : ScreenArea
    {
        public unsafe InterMAPhics.ScreenChordArc* getNativeObject()
        {
            InterMAPhics.ScreenChordArc* result;
            result = (InterMAPhics.ScreenChordArc*)((DisplayObject)this).getNativeObject();
            return result;
        }
    }
}
