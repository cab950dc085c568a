using System;

namespace SolviZa {
	/// <summary>
	/// This class forms the basis for a <see cref="DisplayObject" /> that takes up a 2D surface area, such as a
	/// <see cref="GeoImage" />, <see cref="GeoPolygon" />, or <see cref="GeoEllipse" />. If you're looking to 
	/// create a surface area polygon, use <see cref="GeoPolygon" /> instead.
	/// </summary>
	public abstract partial class GeoArea : GeoPrimitive {
		LineStyle _lineStyle;

		FillStyle _fillStyle;

		DynamicColor _dynamicFillColor;

		/// <summary>
		/// Gets or sets the fill color.
		/// </summary>
		public virtual Color FillColor {
			get {
				unsafe {
					// When a dynamic fill colour is set, it takes precedence and the native fill
					// colour is never read.
					if (_dynamicFillColor != null) {
						// This keeps the managed wrapper reachable until the call returns, so that
						// it cannot be finalized while its native object might still be in use.
						GC.KeepAlive(this);
						return _dynamicFillColor;
					}
					// The colour is requested in RGBA form so that it matches the packed value the
					// Color constructor receives on the next line.
					var RGBA = D.GeoArea_getFillColor(getNativeObject(), InterMAPhics.Color.ColorFormat.RGBA);
					// This call comes after the native read so the wrapper outlives the use of its
					// native pointer.
					GC.KeepAlive(this);
					return new Color(RGBA);
				}
			}
			set {
				unsafe {
					// A dynamic fill colour is kept and read back as it is; any other colour is
					// handed to the engine as RGBA.
					_dynamicFillColor = value as DynamicColor;
					D.GeoArea_setFillColor(getNativeObject(), value.RGBA, InterMAPhics.Color.ColorFormat.RGBA);
					GC.KeepAlive(this);
				}
			}
		}

		/// <summary>
		/// If EdgeCentered, the edges are drawn with the centerline of the area
		/// passed to SetPositions. If EdgeOutside, the area is larger by the width of the edge.
		/// </summary>
		public enum EdgeAlignment {
			/// <summary>
			/// The edges are drawn with the centerline of the area
			/// passed to SetPositions.
			/// </summary>
			EdgeCentered = 0,

			/// <summary>
			/// The area is larger by the width of the edge.
			/// </summary>
			EdgeOutside = 1
		}

		/// <summary>
		/// This narrows the base pointer to the GeoArea native type. The cast assumes that the
		/// native object really is a GeoArea.
		/// </summary>
		public new unsafe InterMAPhics.GeoArea* getNativeObject() {
			return (InterMAPhics.GeoArea*)base.getNativeObject();
		}
	}
}
