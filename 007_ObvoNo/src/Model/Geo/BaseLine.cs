/*
 * A directed segment from Start to End with a marker and a number that may change later, while its
 * angle and bearing are derived once when it is built.
 */
namespace ObvoNo.Model.Geo {
	public sealed class BaseLine {
		public Point2D Start { get; init; }
		public Point2D End { get; init; }
		public double Angle { get; init; }
		public int Number { get; set; } = 0;
		public char Marker { get; set; }
		public Bearing Bearing { get; init; }

		// Default init for XML deserialization
		public BaseLine() { }
		public BaseLine(Point2D start, Point2D end, char marker = 'A') {
			Start = start;
			End = end;
			Marker = marker;
			// Only this constructor derives Angle and Bearing from the endpoints.
			Angle = Compass.GetAngleDegrees(start, end);
			Bearing = BearingCalculator.BearingFromAngle(Angle);
		}

		public override string ToString() {
			return $"BaseLine {Marker} = {Number}: from {Start} {Angle:N1}° " +
				$"{Bearing} ---> to {End}";
		}
	}
}
