using System;

namespace SolviZa
{
	/// <summary>
	/// Base of the line styles (basic, elevation, user, marker and vector lines) that draw the
	/// outlines of primitives and map features.
	/// </summary>
	public abstract class LineStyle : BaseObject
	{
		public enum LineStyleType
		{
			Basic,
			Elevation,
			User,
			Marker,
			VectorLine
		}

		public enum CapStyleType
		{
			None,
			Flat,
			Round,
			Squared
		}

		public enum JoinStyleType
		{
			None,
			Miter,
			Round,
			Bevel
		}

		internal LineStyleType _lineStyleType;

		protected LineStyle(LineStyleType type)
		{
			_lineStyleType = type;
		}

		public LineStyleType StyleType
		{
			get
			{
				return _lineStyleType;
			}
		}

		unsafe public new InterMAPhics.LineStyle* getNativeObject()
		{
			return (InterMAPhics.LineStyle*)base.getNativeObject();
		}

		/// <summary>
		/// The wrapper of a native line style: the one already attached to it, else a new basic line.
		/// </summary>
		internal static unsafe LineStyle getLineStyle(InterMAPhics.LineStyle* native)
		{
			if (native == null)
				return null;
			void* peer = InterMAPhics.Object.getPeerReference((InterMAPhics.Object*)native, InterMAPhics.Object.PeerReference.PeerRefInternal);
			if (peer != null && System.Runtime.InteropServices.GCHandle.FromIntPtr((IntPtr)peer).Target is LineStyle style)
				return style;
			return new BasicLine((InterMAPhics.BasicLine*)native);
		}
	}
}
