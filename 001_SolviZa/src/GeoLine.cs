namespace SolviZa {
	public class GeoLine : GeoPrimitive {
		LineStyle _lineStyle;

		/// <summary>
		/// This narrows the base pointer to the GeoLine native type.
		/// </summary>
		public new unsafe D.GeoLine* getNativeObject() {
			return (D.GeoLine*)base.getNativeObject();
		}
	}
}
