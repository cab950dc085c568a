/*
 * Exposes the billboard mode of a native 3D world presentation as a property: the getter and
 * setter pass the native enum value straight through to native code, and GC.KeepAlive holds the
 * wrapper until each call returns.
 */
using System;

namespace SolviZa
{
    public class WorldPresentation3D : Presentation3D
    {
        public InterMAPhics.ScreenObjectBillboardMode ScreenBillboardMode
        {
            get
            {
	            unsafe
	            {
		            // No mapping to a managed enum is done; the native ScreenObjectBillboardMode
		            // value is returned as is.
		            InterMAPhics.ScreenObjectBillboardMode result =
			            InterMAPhics.WorldPresentation3D.getScreenBillboardMode((InterMAPhics.WorldPresentation3D*)
			                                                                    this.getNativeObject());

		            GC.KeepAlive(this);
		            return result;
	            }
            }

	        set
            {
	            unsafe
	            {
		            InterMAPhics.WorldPresentation3D.setScreenBillboardMode((InterMAPhics.WorldPresentation3D*)
		                                                                    this.getNativeObject(), value);
		            GC.KeepAlive(this);
	            }
            }
        }

        public unsafe InterMAPhics.WorldPresentation3D* getNativeObject()
        {
            return (InterMAPhics.WorldPresentation3D*)base.getNativeObject();
        }
    }
}
