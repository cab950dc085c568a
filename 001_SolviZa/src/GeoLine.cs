/*
 * Gives a line primitive typed access to its native engine object.
 */
namespace SolviZa {
	public partial class GeoLine : GeoPrimitive {
		LineStyle _lineStyle;

		/// <summary>
		/// Recasts the base pointer without creating a new object.
		/// </summary>
		public new unsafe InterMAPhics.GeoLine* getNativeObject() {
			return (InterMAPhics.GeoLine*)base.getNativeObject();
		}
	}
}
