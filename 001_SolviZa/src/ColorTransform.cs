using System;

namespace SolviZa
{
	/// <summary>
	/// A color transform describes a transformation of an RGB color to a new RGB color.  The new color 
	/// is determined by first multiplying each of the input color RGB components by the color components 
	/// and then adding the output color components.  
	/// </summary>
	public class ColorTransform : BaseObject
	{
        /// <summary>
		/// Gets and sets red component value, which is used when transforming colors.
        /// </summary>
        public float ScaleRed
        {
            // Example: with ScaleRed 0.5, an input red of 200 becomes 100 before the output
            // component is added.
            get
            {
                unsafe
                {
                    // Each read goes to the native object; no value is cached on the managed side.
                    float result = InterMAPhicsSharp.ColorTransform.imColorTransformGetScaleRed((InterMAPhics.ColorTransform*)base.getNativeObject ());
                    GC.KeepAlive(this);
                    return result;
                }
            }
            set
            {
                unsafe
                {
                    // The value is stored as given, with no range check; negative or large scales
                    // reach native code unchanged.
                    InterMAPhicsSharp.ColorTransform.imColorTransformSetScaleRed((InterMAPhics.ColorTransform*)base.getNativeObject (), value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
		/// Gets and sets green component value, which is used when transforming colors.
        /// </summary>
        public float ScaleGreen
        {
            get
            {
                unsafe
                {
                    float result = InterMAPhicsSharp.ColorTransform.imColorTransformGetScaleGreen((InterMAPhics.ColorTransform*)base.getNativeObject ());
                    GC.KeepAlive(this);
                    return result;
                }
            }
            set
            {
                unsafe
                {
                    InterMAPhicsSharp.ColorTransform.imColorTransformSetScaleGreen((InterMAPhics.ColorTransform*)base.getNativeObject (), value);
                    GC.KeepAlive(this);
                }
            }
        }
        
        /// <summary>
		/// Gets and sets blue component value, which is used when transforming colors.
        /// </summary>
        public float ScaleBlue
        {
            get
            {
                unsafe
                {
                    float result = InterMAPhicsSharp.ColorTransform.imColorTransformGetScaleBlue((InterMAPhics.ColorTransform*)base.getNativeObject ());
                    GC.KeepAlive(this);
                    return result;
                }
            }
            set
            {
                unsafe
                {
                    InterMAPhicsSharp.ColorTransform.imColorTransformSetScaleBlue((InterMAPhics.ColorTransform*)base.getNativeObject (), value);
                    GC.KeepAlive(this);
                }
            }
        }

		internal unsafe InterMAPhics.ColorTransform* getNativeObject()
		{
			return (InterMAPhics.ColorTransform *)base.getNativeObject();
		}
    }
    
    
}
