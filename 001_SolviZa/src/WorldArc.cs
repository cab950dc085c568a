/*
 * Casts the DisplayObject base pointer to the native WorldArc type; the cast is not checked at run
 * time.
 */
using InterMAPhics;

namespace SolviZa
{
    public class WorldArc : WorldLine
    {
        public unsafe InterMAPhics.WorldArc* getNativeObject()
        {
            InterMAPhics.WorldArc* result;
            result = (InterMAPhics.WorldArc*)((DisplayObject)this).getNativeObject();
            return result;
        }
    }
}
