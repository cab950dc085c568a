/*
 * Immutable X, Y pair of doubles, printed with two decimals each.
 */
namespace ObvoNo.Model.Geo {
	public readonly struct Point2D {
		public readonly double X;   // 0..1
		public readonly double Y;   // 0..1
		public Point2D(double x, double y) {
			X = x;
			Y = y;
		}
		public override string ToString() => $"({X:N2}, {Y:N2})";
	}
}
