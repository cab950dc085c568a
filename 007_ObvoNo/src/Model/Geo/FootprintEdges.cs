/*
 * Holds four edge lengths A to D plus their average and maximum. Avg and Max are stored values,
 * not computed on read: they change only when Calculate or one of its two helpers runs after the
 * edges are set, or when they are assigned directly.
 */
using ObvoNo.Model.Readers;
using System;
using System.Linq;
using System.Security.Policy;
using static System.Formats.Asn1.AsnWriter;
#pragma warning disable CS8618, CS1591 // Non-nullable field is uninitialized

namespace ObvoNo.Model.Geo {
	public class FootprintEdges {
		private double _a;
		private double _b;
		private double _c;
		private double _d;
		private double _avg;
		private double _max;
		// Constructor
		public FootprintEdges() {
		}
		public double A {
			get { return _a; }
			set { _a = value; }
		}

		public double B {
			get { return _b; }
			set { _b = value; }
		}

		public double C {
			get { return _c; }
			set { _c = value; }
		}

		public double D {
			get { return _d; }
			set { _d = value; }
		}
		public double Avg {
			get { return _avg; }
			set { _avg = value; }
		}
		public double Max {
			get { return _max; }
			set { _max = value; }
		}

		public void Calculate() {
			CalcAverageLength();
			FindMaximumLength();
		}
		public double CalcAverageLength() {
			// Example: edges 2, 3, 3, 4 give avg 3 and max 4.
			_avg = (_a + _b + _c + _d) / 4.0;
			return _avg;
		}

		public double FindMaximumLength() {
			_max = Math.Max(_a, Math.Max(_b, Math.Max(_c, _d)));
			return _max;
		}
		/// <summary>
		/// Every value prints with two decimals.
		/// </summary>
		public override string ToString() {
			return
				$"a: {A.ToString("0.00")} " +
				$"b: {B.ToString("0.00")} " +
				$"c: {C.ToString("0.00")} " +
				$"d: {D.ToString("0.00")} " +
				$"avg: {Avg.ToString("0.00")} " +
				$"max: {Max.ToString("0.00")}";
		}
	}
}
