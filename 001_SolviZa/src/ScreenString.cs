/*
 * Wraps a native on-screen text object. The constructors create it and set its text and position
 * through InterMAPhics.Native. Most properties then forward to the native pointer, followed by
 * GC.KeepAlive so the wrapper stays reachable during the call. The alignment properties translate
 * between the managed and native enums case by case rather than by casting. Font and background
 * color keep managed values, which the getters either prefer or refresh.
 */
using System;

namespace SolviZa {
	public partial class ScreenString : ScreenPrimitive
	{
		/// <summary>
		/// A string of text on the screen; the text is kept on the native object.
		/// </summary>
		public unsafe ScreenString(string text)
		{
			// Creation comes first because the Set call just below needs the native object to
			// exist.
			setNativeObject(InterMAPhics.Native.Create());
			InterMAPhics.Native.Set(getNativeObject(), "Text", text);
		}

		public unsafe ScreenString(string text, ScreenPoint position)
			: this(text)
		{
			// Position is sent as a two-element int array of pixel values, X first and then Y.
			InterMAPhics.Native.Set(getNativeObject(), "Position", new int[] { position.X.PixelValue, position.Y.PixelValue });
		}

		// CENTER and MIDDLE are the names the program's overlays use.
		public enum HorizontalAlignment { Left, Center, Right, CENTER = Center };
		public enum VerticalAlignment { Top, Middle, Bottom, MIDDLE = Middle };

		public unsafe string Text
		{
			get {
				// new string(char*) copies characters up to the first null character, and a null
				// pointer gives null text.
				char* text = getNativeObject()->text();
				if( text != null){
					GC.KeepAlive(this);
					return new string( text);
				}
				return null;
			}
		}

		public unsafe uint Length
		{
			get {
				uint ret = getNativeObject()->length();
				GC.KeepAlive(this);
				return ret;
			}
			set {
				getNativeObject()->setLength( value);
				GC.KeepAlive(this);
			}
		}

		public unsafe FontStyle Font
		{
			set {
				// A null font is ignored, and the native font stays unchanged.
				if( value != null){
					_fontStyle = value;
					getNativeObject()->setFontStyle( value.getNativeObject());
				}
				GC.KeepAlive(this);
			}
			get {
				// The getter re-reads the native font on each call and overwrites the cached
				// _fontStyle, setting it to null when no font is set.
				InterMAPhics.FontStyle* nativeFontStyle = getNativeObject()->fontStyle();
				if( nativeFontStyle != null)
					_fontStyle = FontStyle.getFontStyle( nativeFontStyle);
				else
					_fontStyle = null;
				return _fontStyle;
			}
		}

		public unsafe uint FontSize
		{
			get {
				uint ret = getNativeObject()->fontSize();
				GC.KeepAlive(this);
				return ret;
			}
			set {
				getNativeObject()->setFontSize( value);
				GC.KeepAlive(this);
			}
		}

		public unsafe HorizontalAlignment HAlignment
		{
			get {
				HorizontalAlignment alignment = HorizontalAlignment.Left;
				// A native value outside these three cases leaves the default Left.
				switch( getNativeObject()->horizontalAlignment()){
					case InterMAPhics.ScreenString.HorizontalAlignment.Left:
						alignment = HorizontalAlignment.Left;
						break;
					case InterMAPhics.ScreenString.HorizontalAlignment.Center:
						alignment = HorizontalAlignment.Center;
						break;
					case InterMAPhics.ScreenString.HorizontalAlignment.Right:
						alignment = HorizontalAlignment.Right;
						break;
				}
				GC.KeepAlive(this);
				return alignment;
			}
			set {
				// CENTER shares Center's value, so it takes the Center case. Any other unlisted
				// value sets nothing.
				switch( value){
					case HorizontalAlignment.Left:
						getNativeObject()->setHorizontalAlignment( InterMAPhics.ScreenString.HorizontalAlignment.Left);
						break;
					case HorizontalAlignment.Center:
						getNativeObject()->setHorizontalAlignment( InterMAPhics.ScreenString.HorizontalAlignment.Center);
						break;
					case HorizontalAlignment.Right:
						getNativeObject()->setHorizontalAlignment( InterMAPhics.ScreenString.HorizontalAlignment.Right);
						break;
				}
				GC.KeepAlive(this);
			}
		}

		public unsafe VerticalAlignment VAlignment
		{
			get {
				VerticalAlignment alignment = VerticalAlignment.Top;
				// The getter falls back to Top for a native value the switch does not list.
				switch( getNativeObject()->verticalAlignment()){
					case InterMAPhics.ScreenString.VerticalAlignment.Top:
						alignment = VerticalAlignment.Top;
						break;
					case InterMAPhics.ScreenString.VerticalAlignment.Middle:
						alignment = VerticalAlignment.Middle;
						break;
					case InterMAPhics.ScreenString.VerticalAlignment.Bottom:
						alignment = VerticalAlignment.Bottom;
						break;
				}
				GC.KeepAlive(this);
				return alignment;
			}
			set {
				switch( value){
					case VerticalAlignment.Top:
						getNativeObject()->setVerticalAlignment( InterMAPhics.ScreenString.VerticalAlignment.Top);
						break;
					case VerticalAlignment.Middle:
						getNativeObject()->setVerticalAlignment( InterMAPhics.ScreenString.VerticalAlignment.Middle);
						break;
					case VerticalAlignment.Bottom:
						getNativeObject()->setVerticalAlignment( InterMAPhics.ScreenString.VerticalAlignment.Bottom);
						break;
				}
				GC.KeepAlive(this);
			}
		}

		public unsafe bool AlwaysUpright
		{
			get {
				bool ret = getNativeObject()->alwaysUpright();
				GC.KeepAlive(this);
				return ret;
			}
			set {
				getNativeObject()->setAlwaysUpright( value);
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// This makes the same native call as the AlwaysUpright setter, so the method and property
		/// forms are interchangeable.
		/// </summary>
		public unsafe void setAlwaysUpright( bool alwaysUpright){
			getNativeObject()->setAlwaysUpright( alwaysUpright);
			GC.KeepAlive(this);
		}

		public unsafe bool getAlwaysUpright(){
			bool ret = getNativeObject()->alwaysUpright();
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe bool isUnicodeString(){
			bool ret = getNativeObject()->isUnicodeString();
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe Color BackgroundColor
		{
			get {
				// A stored dynamic color is returned without reading the native color.
				if( _dynamicColor != null){
					GC.KeepAlive(this);
					return _dynamicColor;
				}

				InterMAPhics.Color* nativeColor = getNativeObject()->backgroundColor();
				// The native color is read packed as RGBA8888; with no native color, the getter
				// returns null.
				if( nativeColor != null){
					uint color = nativeColor->getValue( InterMAPhics.Color.ColorFormat.Format_RGBA8888);
					GC.KeepAlive(this);
					return new Color( color);
				}
				return null;
			}
			set {
				// Stored as the native background color, read back by the getter above.
				InterMAPhics.Color* nativeColor = getNativeObject()->backgroundColor();
				InterMAPhics.Native.Set( nativeColor, "BackgroundColor", value.RGBA);
				GC.KeepAlive(this);
			}
		}

		public unsafe InterMAPhics.ScreenString* getNativeObject(){
			return (InterMAPhics.ScreenString*) ((DisplayObject)this).getNativeObject();
		}

		private FontStyle _fontStyle;
	}
} // SolviZa
