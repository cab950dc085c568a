/*
 * Turns a BaseLine into evenly spaced, timed capture points and exposes the line's number, marker
 * and bearing, each of which can be overridden or reversed without touching the wrapped BaseLine.
 */
using ObvoNo.Model.Readers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvoNo.Model.Geo {
	public class CaptureLine {
		public CaptureLine(BaseLine line, int numPoints, double startTimeSecs, double deltaTimeSecs) {
			BaseLine = line ?? throw new ArgumentNullException(nameof(line));
			CapturePoints = GenerateCapturePoints(line, numPoints, startTimeSecs, deltaTimeSecs);
		}
		public BaseLine BaseLine {	get; private set; }
		public List<CapturePoint> CapturePoints { get; set; }
		private bool _reversed = false;
		public bool Reversed {
			get { return _reversed; }
			set {
				_reversed = value;
				// Bearing is assigned only here, so it keeps its default until Reversed is set;
				// true gives the polar opposite of the base bearing.
				Bearing = _reversed ? BearingCalculator.PolarOpposite(BaseLine.Bearing) : BaseLine.Bearing;
			}
		}
		public Bearing BaseBearing => BaseLine.Bearing;
		public Bearing Bearing { get; private set; }
		public int BaseNumber => BaseLine.Number;
		private int _number = -1;
		public int Number {
			// A negative value, the default -1, means no override and falls back to the base
			// line's number.
			get { return _number >= 0 ? _number : BaseLine.Number; }
			set { _number = value; }
		}
		private char _marker = '-';
		public char Marker {
			get { return _marker == '-' ? BaseLine.Marker : _marker; }
			set { _marker = value; }
		}
		/// <summary>
		/// First and Last throw on an empty point list, which is what numPoints of 0 produces.
		/// </summary>
		public override string ToString() {
			return $"CaptureLine {Marker} = {Number}: from {CapturePoints.First().Point} {Bearing} " +
				$"---> {CapturePoints.Last().Point} (Reversed? {Reversed}" +
				$" from {BaseBearing})";
		}

		private static List<CapturePoint> GenerateCapturePoints(BaseLine line, int numPoints, double startTimeSecs, double deltaTimeSecs) {
			List<CapturePoint> points = new List<CapturePoint>(numPoints);

			double distTotalX = line.End.X - line.Start.X;
			double distTotalY = line.End.Y - line.Start.Y;

			// tau = i/(n-1) runs from 0 to 1, so the first point equals Start and the last equals
			// End: 5 points give tau 0, 0.25, 0.5, 0.75, 1. A single point sits at Start.
			for (int i = 0; i < numPoints; i++) {
				// τ in [0, 1]
				double tau = numPoints > 1 ? (double)i / (numPoints - 1) : 0.0;

				// Parametric equation of a straight line in a 2D space
				// The X and Y will be [0, 1] on the UnitSquare as long as Start & End points are
				double x = line.Start.X + distTotalX * tau;
				double y = line.Start.Y + distTotalY * tau;

				CapturePoint cp = new CapturePoint {
					 Point = new Point2D(x, y),
					 NumberInLine = i + 1,
					 TimestampSecs = startTimeSecs + i * deltaTimeSecs
				};

				points.Add(cp);
			}
			return points;
		}
	}
}
