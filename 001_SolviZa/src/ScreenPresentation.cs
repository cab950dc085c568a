/*
 * Typed access to a native screen presentation: getNativeObject recasts the base pointer.
 */
using InterMAPhics;

namespace SolviZa
{

    public class ScreenPresentation: Presentation2D
    {
        public unsafe InterMAPhics.ScreenPresentation* getNativeObject()
        {
            return (InterMAPhics.ScreenPresentation*)base.getNativeObject();
        }
    }
}
