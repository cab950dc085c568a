/*
 * Plain record of a position, its number within a line, and a time.
 */
namespace ObvoNo.Model.Geo {
	public class CapturePoint {
		public Point2D Point;
		public int NumberInLine;
		public double TimestampSecs;
	}
}
