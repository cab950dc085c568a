/*
 * Gives callers the native rectangle behind this screen area by casting the DisplayObject base
 * pointer to the native ScreenRectangle type, with no runtime check.
 */
using InterMAPhics;

namespace SolviZa
{
    public class ScreenRectangle : ScreenArea
    {
        public unsafe InterMAPhics.ScreenRectangle* getNativeObject()
        {
            InterMAPhics.ScreenRectangle* result;
            InterMAPhics.ScreenRectangle* returnResult;
            result = (InterMAPhics.ScreenRectangle*)((DisplayObject)this).getNativeObject();
             returnResult = result;
            return returnResult;
        }
    }
}
