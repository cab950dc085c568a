using System;

namespace SolviZa
{
	/// <summary>
	/// Base of the fill styles (basic, bitmap, elevation and marker fills) that fill the inside of
	/// areas.
	/// </summary>
	public abstract class FillStyle : BaseObject
	{
		public enum FillStyleType
		{
			Basic,
			Bitmap,
			Elevation,
			Marker
		}

		internal FillStyleType _fillStyleType;

		protected FillStyle(FillStyleType type)
		{
			_fillStyleType = type;
		}

		public FillStyleType StyleType
		{
			get
			{
				return _fillStyleType;
			}
		}

		unsafe public new InterMAPhics.FillStyle* getNativeObject()
		{
			return (InterMAPhics.FillStyle*)base.getNativeObject();
		}

		/// <summary>
		/// The wrapper of a native fill style: the one already attached to it, else a new basic fill.
		/// </summary>
		internal static unsafe FillStyle getFillStyle(InterMAPhics.FillStyle* native)
		{
			if (native == null)
				return null;
			void* peer = InterMAPhics.Object.getPeerReference((InterMAPhics.Object*)native, InterMAPhics.Object.PeerReference.PeerRefInternal);
			if (peer != null && System.Runtime.InteropServices.GCHandle.FromIntPtr((IntPtr)peer).Target is FillStyle style)
				return style;
			return new BasicFill((InterMAPhics.BasicFill*)native);
		}
	}
}
