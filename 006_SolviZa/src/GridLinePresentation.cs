/*
 * Draws one grid line between two geographic points as a child polyline plus text labels, all held
 * as children of the presentation. setPoints fills the polyline with intermediate points spaced by
 * IntervalAngle. It then calls placeLabels, which pairs the fractions in labelLocationArray, in
 * order, with the GridLabelString children, in child order. Labels should therefore be added
 * through addLabelLocations, which appends fractions and clones together so the two sequences stay
 * aligned. LongitudesAsSet decides how a second longitude below the first is read, both for the
 * polyline and for label positions.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
	public class GridLinePresentation : BasicPresentation
	{
		/// <summary>
		/// Full turn in radians, added to the end longitude to carry a line eastward across the
		/// wrap when LongitudesAsSet is true.
		/// </summary>
		private const double PiTimes2 = 6.283185307179586;

		/// <summary>
		/// Fractions along the line, 0 at the first point and 1 at the second, one per label child
		/// and in the same order; stays null after copying a source whose list is null.
		/// </summary>
		private List<double> labelLocationArray;

		private GeoPolyline line;

		private bool _labelVisibility;

		private Angle angleInterval;

		/// <summary>
		/// When true, a second longitude below the first is treated as lying east of it past the
		/// wrap rather than as a reversed span.
		/// </summary>
		private bool m_longitudesAsSet;

		public bool LabelVisibility
		{
			set
			{
				// The helper is handed every child, the polyline included, so the polyline's own
				// visibility is saved here and restored afterwards.
				bool visibility = line.Visibility;
				_labelVisibility = value;
				LinePresentationTools.setLabelVisibilitys(enumerator(), value);
				line.Visibility = visibility;
				// GC.KeepAlive keeps this instance reachable until the child calls have finished,
				// so finalization cannot run during them.
				GC.KeepAlive(this);
			}
			get
			{
				return _labelVisibility;
			}
		}

		public GeoPoint FirstPoint
		{
			get
			{
				GeoPoint point = null;
				List<GeoPoint> points = line.getPoints();
				// Null until setPoints has stored at least two points; the polyline's first and
				// last points are the two points given to setPoints.
				if (points.Count >= 2)
				{
					point = points[0];
				}
				GC.KeepAlive(this);
				return point;
			}
		}

		public GeoPoint SecondPoint
		{
			get
			{
				GeoPoint point = null;
				List<GeoPoint> points = line.getPoints();
				if (points.Count >= 2)
				{
					point = points[points.Count - 1];
				}
				GC.KeepAlive(this);
				return point;
			}
		}

		public Color GridColor
		{
			get
			{
				Color primitiveColor = line.PrimitiveColor;
				GC.KeepAlive(this);
				return primitiveColor;
			}
			set
			{
				line.PrimitiveColor = value;
				GC.KeepAlive(this);
			}
		}

		public virtual LineStyle GridLineStyle
		{
			get
			{
				LineStyle style = line.Style;
				GC.KeepAlive(this);
				return style;
			}
			set
			{
				line.Style = value;
				GC.KeepAlive(this);
			}
		}

		public virtual uint LineWidth
		{
			get
			{
				uint lineWidth = line.LineWidth;
				GC.KeepAlive(this);
				return lineWidth;
			}
			set
			{
				line.LineWidth = value;
				GC.KeepAlive(this);
			}
		}

		public Angle IntervalAngle
		{
			get
			{
				return angleInterval;
			}
			set
			{
				angleInterval = value;
			}
		}

		public bool LongitudesAsSet
		{
			get
			{
				return m_longitudesAsSet;
			}
			set
			{
				m_longitudesAsSet = value;
			}
		}

		public GridLinePresentation(GridLinePresentation rhs)
		{
			bool flag = false;
			try
			{
				_labelVisibility = false;
				m_longitudesAsSet = rhs.LongitudesAsSet;
				line = new GeoPolyline();
				add(line);
				Color gridColor = rhs.GridColor;
				// A null color on the source falls back to white (all three channels at
				// byte.MaxValue), and a null style falls back to a BasicLine.
				if (gridColor != null)
				{
					line.PrimitiveColor = gridColor;
				}
				else
				{
					Color primitiveColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue);
					line.PrimitiveColor = primitiveColor;
				}
				LineStyle gridLineStyle = rhs.GridLineStyle;
				if (gridLineStyle != null)
				{
					line.Style = gridLineStyle;
				}
				else
				{
					BasicLine basicLine = new BasicLine();
					line.Style = basicLine;
				}
				LineWidth = rhs.LineWidth;
				IEnumerator<DisplayObject> enumerator = rhs.enumerator();
				if (enumerator.MoveNext())
				{
					while (true)
					{
						// Only children whose runtime type is exactly GridLabelString are cloned;
						// subclasses and the source polyline are skipped.
						if (enumerator.Current.GetType().Equals(typeof(GridLabelString)))
						{
							GridLabelString gridLabelString = (GridLabelString)(object)enumerator.Current;
							add(gridLabelString.clone());
						}
						if (!enumerator.MoveNext())
						{
							break;
						}
					}
				}
				if (rhs.getLabelLocations() != null)
				{
					labelLocationArray = new List<double>(rhs.getLabelLocations());
				}
				// Set after the clones exist so the copied visibility reaches them.
				LabelVisibility = rhs.LabelVisibility;
				Visibility = rhs.Visibility;
				Pickability = rhs.Pickability;
				// Without a source interval, angleInterval stays null and setPoints draws only the
				// two end points.
				if (rhs.IntervalAngle != null)
				{
					IntervalAngle = new Angle(rhs.IntervalAngle.Radians);
				}
				GC.KeepAlive(this);
				flag = true;
			}
			finally
			{
				// An exception before flag is set disposes the half-built object before the
				// exception propagates.
				if (!flag)
				{
					Dispose(true);
				}
			}
		}

		public GridLinePresentation()
		{
			m_longitudesAsSet = false;
			bool flag = false;
			try
			{
				labelLocationArray = new List<double>();
				line = new GeoPolyline();
				_labelVisibility = false;
				// Default spacing of one degree between intermediate polyline points.
				angleInterval = new DegreeAngle(1.0);
				add(line);
				LabelVisibility = false;
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					Dispose(true);
				}
			}
		}

		public void addLabelLocations(GridLabelString labelPrototype, List<double> labelLocations)
		{
			// One prototype clone per location is appended after the existing children, which
			// keeps fractions and label children paired in order.
			labelLocationArray.AddRange(labelLocations);
			using List<double>.Enumerator enumerator = labelLocations.GetEnumerator();
			if (enumerator.MoveNext())
			{
				do
				{
					add(labelPrototype.clone());
				}
				while (enumerator.MoveNext());
			}
			// Re-applies the stored visibility so the new clones match the earlier labels.
			LabelVisibility = _labelVisibility;
		}

		public void addLabelLocations(GridLabelString labelPrototype, uint numberOfLabels)
		{
			// Spaces labels evenly without touching the ends: for 3 labels the step is 1/4, giving
			// 0.25, 0.5 and 0.75; 0 labels adds nothing.
			double num = 1.0 / (double)(numberOfLabels + 1);
			for (uint num2 = 1u; num2 <= numberOfLabels; num2++)
			{
				labelLocationArray.Add((double)num2 * num);
				add(labelPrototype.clone());
			}
			LabelVisibility = _labelVisibility;
		}

		public List<double> getLabelLocations()
		{
			return labelLocationArray;
		}

		public void removeAllLabels()
		{
			// The polyline is taken out and put back so clear() can drop every label child while
			// the line survives.
			remove(line);
			labelLocationArray.Clear();
			clear();
			add(line);
		}

		public void setPoints(GeoPoint firstPoint, GeoPoint secondPoint)
		{
			List<GeoPoint> list = new List<GeoPoint>();
			list.Add(firstPoint);
			Angle angle = angleInterval;
			// A null interval or one at or below 1e-5 radians leaves the polyline as just the two
			// end points.
			if (angle != null && angle.Radians > 1E-05)
			{
				Angle latitude = firstPoint.Latitude;
				Angle longitude = firstPoint.Longitude;
				Angle latitude2 = secondPoint.Latitude;
				Angle longitude2 = secondPoint.Longitude;
				double num = longitude2.Radians - longitude.Radians;
				double num2 = latitude2.Radians - latitude.Radians;
				double num4;
				double num3;
				// Differing longitudes step along longitude at the first point's latitude; equal
				// longitudes step along latitude at the first point's longitude.
				if (num != 0.0)
				{
					// With LongitudesAsSet a westward difference is carried east across the wrap;
					// otherwise the span runs from the smaller to the larger longitude.
					if (num > 0.0)
					{
						num3 = longitude.Radians;
						num4 = longitude2.Radians;
					}
					else if (m_longitudesAsSet)
					{
						num3 = longitude.Radians;
						num4 = longitude2.Radians + PiTimes2;
					}
					else
					{
						num3 = longitude2.Radians;
						num4 = longitude.Radians;
					}
					// Sampling starts at the span start and stops before its end: from 0 to 0.05
					// rad with a one-degree step (about 0.01745 rad) it adds 0, 0.01745 and
					// 0.0349.
					double num5 = num3;
					if (num3 < num4)
					{
						do
						{
							list.Add(new LatLongPoint(latitude, new Angle(num5)));
							num5 = angle.Radians + num5;
						}
						while (num5 < num4);
					}
				}
				else
				{
					if (num2 > 0.0)
					{
						num3 = latitude.Radians;
						num4 = latitude2.Radians;
					}
					else
					{
						num3 = latitude2.Radians;
						num4 = latitude.Radians;
					}
					double num6 = num3;
					if (num3 < num4)
					{
						do
						{
							list.Add(new LatLongPoint(new Angle(num6), longitude));
							num6 = angle.Radians + num6;
						}
						while (num6 < num4);
					}
				}
			}
			list.Add(secondPoint);
			line.setPoints(list);
			// Labels are repositioned from the two points as passed, not from the wrapped values
			// used above.
			placeLabels(firstPoint, secondPoint);
		}

		public void updateLabel()
		{
			IEnumerator<DisplayObject> enumerator = base.enumerator();
			// Needs setPoints to have run, since FirstPoint and SecondPoint are null when the
			// polyline has fewer than two points.
			GeoPoint firstPoint = FirstPoint;
			Angle longitude = firstPoint.Longitude;
			GeoPoint secondPoint = SecondPoint;
			Angle longitude2 = secondPoint.Longitude;
			// Equal longitudes mark a meridian, whose label text is generated with
			// generateNegativeValues false.
			bool generateNegativeValues = true;
			if (longitude2.Radians - longitude.Radians == 0.0)
			{
				generateNegativeValues = false;
			}
			if (enumerator.MoveNext())
			{
				do
				{
					if (enumerator.Current.GetType().Equals(typeof(GridLabelString)))
					{
						GridLabelString gridLabelString = (GridLabelString)(object)enumerator.Current;
						GeoPoint position = gridLabelString.Position;
						gridLabelString.generateLabelText(position, generateNegativeValues);
					}
				}
				while (enumerator.MoveNext());
			}
			GC.KeepAlive(this);
		}

		public virtual GridLinePresentation clone()
		{
			return new GridLinePresentation(this);
		}

		private void placeLabels(GeoPoint firstPoint, GeoPoint secondPoint)
		{
			IEnumerator<DisplayObject> enumerator = base.enumerator();
			// Steps onto the first child; the inner loop then moves past the polyline and any
			// other child that is not exactly a GridLabelString.
			enumerator.MoveNext();
			LatLongPoint latLongPoint = new LatLongPoint();
			Angle latitude = firstPoint.Latitude;
			Angle longitude = firstPoint.Longitude;
			Angle latitude2 = secondPoint.Latitude;
			Angle longitude2 = secondPoint.Longitude;
			double num = longitude2.Radians - longitude.Radians;
			double num2 = latitude2.Radians - latitude.Radians;
			bool generateNegativeValues = true;
			if (num == 0.0)
			{
				generateNegativeValues = false;
			}
			else if (m_longitudesAsSet && longitude > longitude2)
			{
				double num3 = longitude2.Radians + PiTimes2;
				num = num3 - longitude.Radians;
			}
			using List<double>.Enumerator enumerator2 = labelLocationArray.GetEnumerator();
			while (enumerator2.MoveNext())
			{
				double current = enumerator2.Current;
				while (!enumerator.Current.GetType().Equals(typeof(GridLabelString)))
				{
					enumerator.MoveNext();
				}
				GridLabelString obj = (GridLabelString)(object)enumerator.Current;
				// Each fraction interpolates latitude and longitude linearly between the two ends.
				double radians = latitude.Radians + current * num2;
				double radians2 = longitude.Radians + current * num;
				latLongPoint.Latitude = new Angle(radians);
				latLongPoint.Longitude = new Angle(radians2);
				obj.Position = latLongPoint;
				obj.generateLabelText(latLongPoint, generateNegativeValues);
				// Moves past the label just used so the next fraction takes the next label child.
				enumerator.MoveNext();
			}
			GC.KeepAlive(this);
		}
	}
}
