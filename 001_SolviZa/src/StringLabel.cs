/*
 * Wraps a native string label, forwarding font, font size, outline size and fade, and text
 * alignment to the native object, while Type always reports String. Each accessor casts the base
 * native pointer to a string label and makes one call through InterMAPhicsSharp.StringLabel. It
 * then calls GC.KeepAlive so this wrapper stays reachable until that call has returned. Alignment
 * is write-only: its setter splits the combined Alignment value into the native horizontal and
 * vertical pair.
 */
using System;
using InterMAPhicsSharp;

namespace SolviZa
{
    /// <summary>
	/// Concrete implementation of Label that will display a string.
    /// </summary>
    public class StringLabel : Label
    {
        /// <summary>
		/// Returns the type of a StringLabel.
        /// </summary>
        /// <returns>LabelType.String</returns>
        public override LabelType Type
        {
            get
            {
                // Fixed for this class, so callers can tell a StringLabel from a MarkerLabel
                // without a cast.
                return LabelType.String;
            }
        }
		
		/// <summary>
		/// Method used to get and set font style of the string label.
		/// </summary>
		/// <value>Unmanaged style object will be copied to local FontStyle</value>
		public unsafe FontStyle Font
		{
			set
			{
				unsafe
				{
					InterMAPhics.FontStyle* nativeFont = value.getNativeObject();
					// A FontStyle whose native pointer is null is skipped, so the label keeps its
					// current font instead of receiving a null pointer.
					if (nativeFont != null) 
					{
		                InterMAPhicsSharp.StringLabel.imStringLabelSetFont((InterMAPhics.StringLabel*)base.getNativeObject(), nativeFont);
					}
					GC.KeepAlive(this);
				}
			}
			get
			{
				unsafe
				{
					InterMAPhics.FontStyle* fs = InterMAPhicsSharp.StringLabel.imStringLabelGetFont((InterMAPhics.StringLabel*)base.getNativeObject());
					FontStyle newFs;
					// A null native font becomes a null FontStyle; otherwise
					// FontStyle.getFontStyle builds the managed wrapper from the pointer.
					if (fs != null)
						newFs = FontStyle.getFontStyle(fs);
					else
						newFs = null;
					GC.KeepAlive(this);
					return newFs;
				}
				
			}
		}

		public unsafe int FontSize
		{
			get
			{
				int size = InterMAPhicsSharp.StringLabel.imStringLabelGetFontSize((InterMAPhics.StringLabel*)base.getNativeObject());
				GC.KeepAlive(this);
				return size;
			}
			set
			{
				// Zero or negative sizes are passed on unchanged; the managed side applies no
				// limits.
				InterMAPhicsSharp.StringLabel.imStringLabelSetFontSize((InterMAPhics.StringLabel*)base.getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}
		
		public unsafe float OutlineSize
		{
			get
			{
				// Read from the native label on every get; this wrapper keeps no managed copy.
				float value = InterMAPhicsSharp.StringLabel.imStringLabelGetOutlineSize((InterMAPhics.StringLabel*)base.getNativeObject());
				GC.KeepAlive(this);
				return value;
			}
			set
			{
				// Outline size and fade are floats forwarded as given, with no clamping here.
				InterMAPhicsSharp.StringLabel.imStringLabelSetOutlineSize((InterMAPhics.StringLabel*)base.getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}
		
		public unsafe float OutlineFade
		{
			get
			{
				float value = InterMAPhicsSharp.StringLabel.imStringLabelGetOutlineFade((InterMAPhics.StringLabel*)base.getNativeObject());
				GC.KeepAlive(this);
				return value;
			}
			set
			{
				InterMAPhicsSharp.StringLabel.imStringLabelSetOutlineFade((InterMAPhics.StringLabel*)base.getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}

		public unsafe Alignment TextAlignment
		{
			set
			{
				// Each Alignment value maps to one horizontal/vertical pair; for example,
				// MiddleRight sends halRight with valMiddle. A value outside the nine cases
				// matches nothing, so no native call is made and the alignment stays as it was.
				switch (value)
				{
				  case Alignment.TopLeft: 
					InterMAPhicsSharp.StringLabel.imStringLabelSetAlignment((InterMAPhics.StringLabel*)base.getNativeObject(), InterMAPhics.Style.HorizontalAlignment.halLeft, InterMAPhics.Style.VerticalAlignment.valTop); 
					break;
				  case Alignment.TopCenter: 
					InterMAPhicsSharp.StringLabel.imStringLabelSetAlignment((InterMAPhics.StringLabel*)base.getNativeObject(), InterMAPhics.Style.HorizontalAlignment.halCenter, InterMAPhics.Style.VerticalAlignment.valTop); 
					break;
				  case Alignment.TopRight: 
					InterMAPhicsSharp.StringLabel.imStringLabelSetAlignment((InterMAPhics.StringLabel*)base.getNativeObject(), InterMAPhics.Style.HorizontalAlignment.halRight, InterMAPhics.Style.VerticalAlignment.valTop); 
					break;
				  case Alignment.MiddleLeft: 
					InterMAPhicsSharp.StringLabel.imStringLabelSetAlignment((InterMAPhics.StringLabel*)base.getNativeObject(), InterMAPhics.Style.HorizontalAlignment.halLeft, InterMAPhics.Style.VerticalAlignment.valMiddle); 
					break;
				  case Alignment.MiddleCenter: 
					InterMAPhicsSharp.StringLabel.imStringLabelSetAlignment((InterMAPhics.StringLabel*)base.getNativeObject(), InterMAPhics.Style.HorizontalAlignment.halCenter, InterMAPhics.Style.VerticalAlignment.valMiddle); 
					break;
				  case Alignment.MiddleRight: 
					InterMAPhicsSharp.StringLabel.imStringLabelSetAlignment((InterMAPhics.StringLabel*)base.getNativeObject(), InterMAPhics.Style.HorizontalAlignment.halRight, InterMAPhics.Style.VerticalAlignment.valMiddle); 
					break;
				  case Alignment.BottomLeft: 
					InterMAPhicsSharp.StringLabel.imStringLabelSetAlignment((InterMAPhics.StringLabel*)base.getNativeObject(), InterMAPhics.Style.HorizontalAlignment.halLeft, InterMAPhics.Style.VerticalAlignment.valBottom); 
					break;
				  case Alignment.BottomCenter: 
					InterMAPhicsSharp.StringLabel.imStringLabelSetAlignment((InterMAPhics.StringLabel*)base.getNativeObject(), InterMAPhics.Style.HorizontalAlignment.halCenter, InterMAPhics.Style.VerticalAlignment.valBottom); 
					break;
				  case Alignment.BottomRight: 
					InterMAPhicsSharp.StringLabel.imStringLabelSetAlignment((InterMAPhics.StringLabel*)base.getNativeObject(), InterMAPhics.Style.HorizontalAlignment.halRight, InterMAPhics.Style.VerticalAlignment.valBottom); 
					break;
				}

				GC.KeepAlive(this);
			}
		}
		
		/// <summary>
		/// Gets the native object.
		/// </summary>
		internal unsafe InterMAPhics.StringLabel *getNativeObject()
		{
			return (InterMAPhics.StringLabel *)base.getNativeObject();
		}
    }
}
