/*
 * Base for filled screen primitives, with typed access to the native ScreenArea.
 */
using System;

namespace SolviZa
{
	public abstract class ScreenArea : ScreenPrimitive
	{
		public enum EdgeAlignment
		{
			EdgeCentered,
			EdgeOutside
		}

		private LineStyle _lineStyle;
		private FillStyle _fillStyle;
		private DynamicColor _dynamicFillColor;

		/// <summary>
		/// A stored dynamic fill color takes precedence. Otherwise the native fill color is read
		/// packed as RGBA8888 and wrapped in a new Color on every call.
		/// </summary>
		public virtual unsafe Color FillColor
		{
			get {
				if( _dynamicFillColor != null){
					GC.KeepAlive( this);
					return _dynamicFillColor;
				}

				uint fillColor = getNativeObject()->fillColor(InterMAPhics.Color.ColorFormat.Format_RGBA8888);

				GC.KeepAlive(this);

				return new Color( fillColor);
			}
		}

		public unsafe InterMAPhics.ScreenArea* getNativeObject(){
			return (InterMAPhics.ScreenArea*) ((DisplayObject)this).getNativeObject();
		}
	}
} // SolviZa
