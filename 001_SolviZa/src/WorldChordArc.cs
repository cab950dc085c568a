/*
 * Casts the DisplayObject base pointer to the native WorldChordArc type; the cast is not checked
 * at run time.
 */
namespace SolviZa
{
    public class WorldChordArc : WorldArea
    {
        public unsafe InterMAPhics.WorldChordArc* getNativeObject()
        {
            InterMAPhics.WorldChordArc* result;
            result = (InterMAPhics.WorldChordArc*)((DisplayObject)this).getNativeObject();
            return result;
        }
    }
}
