namespace SolviZa {
	/// <summary>
	/// This class represents polygon type <see cref="DisplayObject" />s, which are immutable
	/// in size and in space. Once these objects are instantiated, the <see cref="GeoPrimitive.Position" />
	/// and <see cref="GeoPrimitive.Size" />can NOT be changed, but
	/// the internal shape can be changed using <see cref="GeoPolygon.Positions" />.
	/// </summary>
	public partial class GeoPolygon : GeoArea {
		/// <summary>
		/// This narrows the base pointer to the GeoPolygon native type, the same way as in GeoArea.
		/// </summary>
		public new unsafe InterMAPhics.GeoPolygon* getNativeObject() {
			return (InterMAPhics.GeoPolygon*)base.getNativeObject();
		}
	}
}
