/*
 * Gives callers the native sector arc behind this screen area by casting the DisplayObject base
 * pointer to the native ScreenSectorArc type, with no runtime check.
 */
using InterMAPhics;

namespace SolviZa
{
    public class ScreenSectorArc : ScreenArea
    {
        public unsafe InterMAPhics.ScreenSectorArc* getNativeObject()
        {
            InterMAPhics.ScreenSectorArc* result;
            InterMAPhics.ScreenSectorArc* returnResult;
            result = (InterMAPhics.ScreenSectorArc*)((DisplayObject)this).getNativeObject();
            returnResult = result;
            return returnResult;
        }
    }
}
