/*
 * Wraps a list of base lines; the first line decides the set's bearing.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObvoNo.Model.Geo {
	public sealed class LineSet {

		public List<BaseLine> Lines { get; }
		public Bearing Bearing => Lines.Count > 0 ? Lines[0].Bearing : Bearing.None;
		/// <summary>
		/// Adding 2 modulo 8 turns enum value 7 into 1.
		/// </summary>
		public Bearing PerpendicularBearing => Lines.Count > 0 ? 
			(Bearing)(((int)Bearing + 2) % 8) : Bearing.None;
		public LineSet(IEnumerable<BaseLine> lines) {
			Lines = lines.ToList();
		}
	}
}
