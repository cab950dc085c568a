/*
 * Wraps a native text primitive: the constructor creates the native object and sets its text, and
 * every property then reads or writes it through Module1 calls on the typed pointer. The
 * alignments are translated case by case between this class's enums and the native ones rather
 * than cast. On the managed side, only the font and a _dynamicColor value are consulted. The font
 * wrapper is cached in _fontStyle but is rebuilt from the native pointer on each read.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldString : WorldPrimitive
	{
		/// <summary>
		/// A string of text in the world; the text is kept on the native object.
		/// </summary>
		public WorldString(string text)
		{
			// The native object must exist before Set runs, because Set is given the pointer that
			// getNativeObject returns.
			setNativeObject(InterMAPhics.Native.Create());
			InterMAPhics.Native.Set(getNativeObject(), "Text", text);
		}

		FontStyle _fontStyle = null;
		//! Class Attributes
		public string Text
		{
			get
			{
				char* d = Module1.gcq ((InterMAPhics.WorldString*)getNativeObject ());
				// A null native text pointer gives null rather than an empty string; otherwise the
				// null-terminated characters are copied into a new string.
				if (d != null)
				{
					return new string (d);
				}
				return null;
			}
		}

		public uint Length
		{
				get 		
				{
					return (uint)(Module1.gcs ((InterMAPhics.WorldString*)getNativeObject ()));
				}
				set 
				{
					Module1.gcr ((InterMAPhics.WorldString*)getNativeObject (), value);
				}
		} // End of Length
		
		public FontStyle Font
		{
				get 
				{
					InterMAPhics.FontStyle* b =  Module1.gcu ((InterMAPhics.WorldString*)getNativeObject ());
					// Every read replaces _fontStyle and sets it to null when the native side has
					// no font, so the cached value follows the native object.
					if (b != null)
					{
						_fontStyle = FontStyle.getFontStyle (b);
					}
					else
					{
						_fontStyle = null;
					}
					return _fontStyle;
				} // FontStyle() gcu()
				set 
				{
					// A null font is ignored, leaving both the native font and _fontStyle as they
					// were.
					if (value != null)
					{
						_fontStyle = value;
						unsafe 
						{
							Module1.gct ((InterMAPhics.WorldString*)getNativeObject (), (InterMAPhics.FontStyle*)value.getNativeObject ());
						}
					}
				}
		} // End of Font
		
		public uint FontSize
		{
				get 
				{
					return (uint)(Module1.gcw ((InterMAPhics.WorldString*)getNativeObject ()));
				}
				set 
				{
					Module1.gcv ((InterMAPhics.WorldString*)getNativeObject (), value);
				}
		} // End of FontSize	
		
		public HorizontalAlignment HAlignment
		{
				get 	
				{
					HorizontalAlignment horizontal = HorizontalAlignment.Left;
					InterMAPhics.WorldString.HorizontalAlignment tmp;
					unsafe
					{
						tmp = Module1.gcy ((InterMAPhics.WorldString*)getNativeObject ());
					}
					// Any native value outside the three listed falls to default and reads as
					// Left.
					switch (tmp)
					{
						case InterMAPhics.WorldString.HorizontalAlignment.Left:
							horizontal = HorizontalAlignment.Left;
							break;
						case InterMAPhics.WorldString.HorizontalAlignment.Center:
							horizontal = HorizontalAlignment.Center;
							break;
						case InterMAPhics.WorldString.HorizontalAlignment.Right:
							horizontal = HorizontalAlignment.Right;
							break;
						default:
							break;
					}
					return horizontal;
				} // HorizontalAlignment (withGCY)
				set 
				{
					// CENTER shares Center's value, so it takes the Center case. A value that
					// matches no case, such as (HorizontalAlignment)7, sends nothing and leaves
					// the native alignment unchanged.
					switch (value)
					{
						case HorizontalAlignment.Left:
							unsafe
							{
								Module1.gcx ((InterMAPhics.WorldString*)getNativeObject (), InterMAPhics.WorldString.HorizontalAlignment.Left);
							}
							break;
						case HorizontalAlignment.Center:
							unsafe
							{
								Module1.gcx ((InterMAPhics.WorldString*)getNativeObject (), InterMAPhics.WorldString.HorizontalAlignment.Center);
							}
							break;
						case HorizontalAlignment.Right:
							unsafe
							{
								Module1.gcx ((InterMAPhics.WorldString*)getNativeObject (), InterMAPhics.WorldString.HorizontalAlignment.Right);
							}
							break;
					}
				}
		} // End of HAlignment
		
		public VerticalAlignment VAlignment
		{
				get 	
				{
					VerticalAlignment vertical = VerticalAlignment.Top;
					InterMAPhics.WorldString.VerticalAlignment tmp;
					unsafe
					{
						tmp = Module1.gda ((InterMAPhics.WorldString*)getNativeObject ());
					}
					// Unmatched native values read as Top.
					switch (tmp)
					{
						case InterMAPhics.WorldString.VerticalAlignment.Top:
							vertical = VerticalAlignment.Top;
							break;
						case InterMAPhics.WorldString.VerticalAlignment.Middle:
							vertical = VerticalAlignment.Middle;
							break;
						case InterMAPhics.WorldString.VerticalAlignment.Bottom:
							vertical = VerticalAlignment.Bottom;
							break;
						default:
							break;
					}
					return vertical;
				} // VerticalAlignment (withGDA)
				set 
				{
					// MIDDLE equals Middle and goes to the Middle case; unmatched values leave the
					// native alignment unchanged.
					switch (value)
					{
						case VerticalAlignment.Top:
							unsafe
							{
								Module1.gcz ((InterMAPhics.WorldString*)getNativeObject (), InterMAPhics.WorldString.VerticalAlignment.Top);
							}
							break;
						case VerticalAlignment.Middle:
							unsafe
							{
								Module1.gcz ((InterMAPhics.WorldString*)getNativeObject (), InterMAPhics.WorldString.VerticalAlignment.Middle);
							}
							break;
						case VerticalAlignment.Bottom:
							unsafe
							{
								Module1.gcz ((InterMAPhics.WorldString*)getNativeObject (), InterMAPhics.WorldString.VerticalAlignment.Bottom);
							}
							break;
					}
				}
		} // End of VAlignment
		
		public bool AlwaysUpright
		{
				get 		
				{
					return (bool)(Module1.gdd ((InterMAPhics.WorldString*)getNativeObject ()));
				}
				set 
				{
					Module1.gdc ((InterMAPhics.WorldString*)getNativeObject (), value);
				}
		} // End of AlwaysUpright

		//! Class operations
		public void setAlwaysUpright(bool alwaysUpright)
		{
			// Makes the same native calls as the AlwaysUpright property, so the method pair and
			// the property are interchangeable.
			Module1.gdc ((InterMAPhics.WorldString*)getNativeObject (), alwaysUpright);
		} // End of setAlwaysUpright
		public bool getAlwaysUpright()
		{
			return (bool)(Module1.gdd ((InterMAPhics.WorldString*)getNativeObject ()));
		} // End of getAlwaysUpright
		//!***************************************************************
		public bool isUnicodeString()
		{
			return (bool)(Module1.gdb ((InterMAPhics.WorldString*)getNativeObject ()));
		} // End of isUnicodeString

		
		public Color BackgroundColor
		{
				get 
				{
					// A non-null _dynamicColor takes priority and is returned as is, without
					// reading the native colour.
					if (_dynamicColor != null)
					{
						return _dynamicColor;
					}
					InterMAPhics.Color* b = Module1.gdf ((InterMAPhics.WorldString*)getNativeObject ());
					if (b != null)
					{
						// The native colour is read as one packed ARGB value; a null native
						// pointer gives null.
						uint a = Module1.dgq (b, InterMAPhics.Color.ColorFormat.ARGB);
						return new Color (a);
					}
					return null;
				} 
		} // End of BackgroundColor

		
	
		public new unsafe InterMAPhics.WorldString* getNativeObject ()
		{
			return (InterMAPhics.WorldString*)base.getNativeObject();
		}
	
	
	/// <summary>
	/// Because CENTER aliases Center, both names convert to 1 and compare equal.
	/// </summary>
	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right,
		// The name the program's overlays use.
		CENTER = Center
	};
	public enum VerticalAlignment
	{
		Top,
		Middle,
		Bottom,
		MIDDLE = Middle
	};

	}
}
