/*
 * Exposes a 3D world line's style and width by forwarding each to the native line. The style
 * getter rebuilds the managed LineStyle from the native pointer on every read.
 */
using System;

namespace SolviZa
{ 
	public class WorldLine3D : WorldPrimitive3D
	{
		private LineStyle _lineStyle;

		public virtual LineStyle Style
		{
			set
			{
				unsafe
				{
					// A null style is ignored, which leaves both the native style and the cached
					// field unchanged.
					if (value != null)
					{
					    _lineStyle = value;
					    getNativeObject()->SetLineStyle(
						value.getNativeObject());
					}
				}
				GC.KeepAlive(this);
			}
			get
			{
				unsafe
				{
					InterMAPhics.LineStyle* lsNative 
						= getNativeObject()->GetLineStyle();
					if (lsNative != null)
					{
						// The field is overwritten on each read, so it mirrors whatever the native
						// line currently reports, including null.
						_lineStyle = LineStyle.getLineStyle(lsNative);
					}
					else
						_lineStyle = null;
				}
				return _lineStyle;
			}
		}

		public virtual uint LineWidth
		{
			get
			{
				uint lineWidth;
				unsafe
				{
					lineWidth = getNativeObject()->GetLineWidth();
				}
				GC.KeepAlive(this);
				return lineWidth;
			}
			set
			{
				unsafe
				{
				getNativeObject()->SetLineWidth(value);
				}
				GC.KeepAlive(this);
			}
		}

		unsafe public InterMAPhics.WorldLine3D* getNativeObject()
        {
            return (InterMAPhics.WorldLine3D*)base.getNativeObject();
        }
	}
}
