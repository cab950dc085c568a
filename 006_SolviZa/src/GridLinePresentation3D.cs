/*
 * Draws one grid line for a 3D view as a child polyline between two geographic points plus text
 * labels generated at a common altitude. setPoints fills the polyline with points spaced by
 * IntervalAngle, then placeLabels pairs the fractions in labelLocationArray with the
 * GridLabelString3D children, both in order. Labels should therefore be added through
 * addLabelLocations, which keeps the two sequences aligned. A new IntervalAngle takes effect at
 * the next setPoints call, and a new LabelAltitude at the next setPoints or updateLabel call.
 * LongitudesAsSet decides whether a second longitude below the first wraps eastward.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
	public class GridLinePresentation3D : BasicPresentation3D
	{
		/// <summary>
		/// Full turn in radians, used to lift the end longitude past the wrap when LongitudesAsSet
		/// is true.
		/// </summary>
		private const double PiTimes2 = 6.283185307179586;

		/// <summary>
		/// Label fractions along the line, 0 at the first point and 1 at the second, matched in
		/// order to the label children.
		/// </summary>
		private List<double> labelLocationArray;

		private GeoPolyline line;

		private bool _labelVisibility;

		private Angle angleInterval;

		/// <summary>
		/// Altitude for label text; read only by placeLabels and updateLabel, so setting it alone
		/// does not change existing labels.
		/// </summary>
		private WorldDistance _labelAltitude;

		private bool m_longitudesAsSet;

		public bool LabelVisibility
		{
			set
			{
				// The helper is handed every child, the polyline included, so the polyline's
				// visibility is saved and restored around the call.
				bool visibility = line.Visibility;
				_labelVisibility = value;
				LinePresentationTools.setLabelVisibilitys3D(enumerator(), value);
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
				// Null until setPoints has stored at least two points.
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

		public WorldDistance LabelAltitude
		{
			get
			{
				return _labelAltitude;
			}
			set
			{
				_labelAltitude = value;
			}
		}

		public GridLinePresentation3D(GridLinePresentation3D rhs)
		{
			bool flag = false;
			try
			{
				_labelVisibility = false;
				line = new GeoPolyline();
				add(line);
				m_longitudesAsSet = rhs.LongitudesAsSet;
				Color gridColor = rhs.GridColor;
				// A null source color falls back to white (all three channels at byte.MaxValue),
				// and a null style falls back to a BasicLine.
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
						// Only children whose runtime type is exactly GridLabelString3D are
						// cloned; subclasses and the source polyline are skipped.
						if (enumerator.Current.GetType().Equals(typeof(GridLabelString3D)))
						{
							GridLabelString3D gridLabelString3D = (GridLabelString3D)(object)enumerator.Current;
							add(gridLabelString3D.clone());
						}
						if (!enumerator.MoveNext())
						{
							break;
						}
					}
				}
				// A null source list leaves labelLocationArray null here.
				if (rhs.getLabelLocations() != null)
				{
					labelLocationArray = new List<double>(rhs.getLabelLocations());
				}
				LabelVisibility = rhs.LabelVisibility;
				Visibility = rhs.Visibility;
				Pickability = rhs.Pickability;
				if (rhs.IntervalAngle != null)
				{
					IntervalAngle = new Angle(rhs.IntervalAngle.Radians);
				}
				// Copied as a new Meter from the meter value; a null source altitude leaves
				// _labelAltitude null.
				if (rhs.LabelAltitude != null)
				{
					_labelAltitude = new Meter(rhs.LabelAltitude.MeterValue);
				}
				GC.KeepAlive(this);
				flag = true;
			}
			finally
			{
				// An exception before flag is set disposes the half-built object before it
				// propagates.
				if (!flag)
				{
					Dispose(true);
				}
			}
		}

		public GridLinePresentation3D()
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
				// Labels default to an altitude of 250,000 meters.
				_labelAltitude = new Meter(250000.0);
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

		public void addLabelLocations(GridLabelString3D labelPrototype, List<double> labelLocation)
		{
			// One prototype clone per location is appended after existing children, keeping
			// fractions and label children paired in order.
			labelLocationArray.AddRange(labelLocation);
			using List<double>.Enumerator enumerator = labelLocation.GetEnumerator();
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

		public void addLabelLocations(GridLabelString3D labelPrototype, uint numberOfLabels)
		{
			// Spaces labels evenly, leaving the ends bare: 4 labels use a step of 0.2, giving 0.2,
			// 0.4, 0.6 and 0.8; 1 label sits at 0.5.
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
			// The polyline is removed and re-added so clear() drops every label child while the
			// line survives.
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
			// A null interval or one at or below 1e-5 radians leaves only the two end points.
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
					// Samples start at the span start and stay below its end: a wrapped span from
					// 3.0 to 3.2832 with a one-degree step (about 0.01745 rad) adds 17 points, the
					// last near 3.2792.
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
			// Labels are repositioned from the two points as passed, not from the wrapped values.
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
			bool generateNegativeValues = true;
			if (longitude2.Radians - longitude.Radians == 0.0)
			{
				generateNegativeValues = false;
			}
			if (enumerator.MoveNext())
			{
				do
				{
					if (enumerator.Current.GetType().Equals(typeof(GridLabelString3D)))
					{
						GridLabelString3D gridLabelString3D = (GridLabelString3D)(object)enumerator.Current;
						// Keeps only the 2D part of each label's position and raises it to
						// _labelAltitude, so a changed LabelAltitude shows in the text here.
						GeoPoint3D position = new GeoPoint3D(gridLabelString3D.Position.GeoPoint2D, new Meter());
						position.Altitude = _labelAltitude;
						gridLabelString3D.generateLabelText(position, generateNegativeValues);
					}
				}
				while (enumerator.MoveNext());
			}
			GC.KeepAlive(this);
		}

		public virtual GridLinePresentation3D clone()
		{
			return new GridLinePresentation3D(this);
		}

		private void placeLabels(GeoPoint firstPoint, GeoPoint secondPoint)
		{
			// MoveNext runs at the start of each search below, so every child, the first included,
			// is tested before use, and a used label is passed over by the next search.
			IEnumerator<DisplayObject> enumerator = base.enumerator();
			LatLongPoint latLongPoint = new LatLongPoint();
			Angle latitude = firstPoint.Latitude;
			Angle longitude = firstPoint.Longitude;
			Angle latitude2 = secondPoint.Latitude;
			Angle longitude2 = secondPoint.Longitude;
			double num = longitude2.Radians - longitude.Radians;
			double num2 = latitude2.Radians - latitude.Radians;
			bool generateNegativeValues = true;
			// Equal longitudes mark a meridian, labelled without negative values; a wrapped line's
			// span is measured eastward, so 3.0 to -3.0 gives -3.0 + 6.2832 - 3.0 = 0.2832 rad.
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
				// Each location takes the next child of exactly GridLabelString3D type, in order.
				bool found;
				while ((found = enumerator.MoveNext()) && !enumerator.Current.GetType().Equals(typeof(GridLabelString3D)))
				{
				}
				// If label children run out before the fractions do, the remaining fractions place
				// nothing.
				if (found)
				{
					GridLabelString3D obj = (GridLabelString3D)(object)enumerator.Current;
					// Linear interpolation between the ends: at fraction 0.25, a latitude running
					// from 0 to 0.4 rad gives 0.1 rad.
					double radians = latitude.Radians + current * num2;
					double radians2 = longitude.Radians + current * num;
					latLongPoint.Latitude = new Angle(radians);
					latLongPoint.Longitude = new Angle(radians2);
					// The stored position uses a default Meter altitude; only the label text is
					// generated from a copy raised to _labelAltitude.
					obj.Position = new GeoPoint3D(latLongPoint, new Meter());
					GeoPoint3D geoPoint3D = new GeoPoint3D(latLongPoint, new Meter());
					geoPoint3D.Altitude = _labelAltitude;
					obj.generateLabelText(geoPoint3D, generateNegativeValues);
				}
			}
			GC.KeepAlive(this);
		}
	}
}
