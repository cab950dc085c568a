/*
 * Turns the camera range of a tracking viewport into a boolean, using a list of min/max distance
 * bands and a default value. checkRange evaluates filter on the current camera range, or takes the
 * default when the filter is disabled or there is no camera. It caches the result in the helper
 * object and raises the base update event only when that cached value flips. The helper's onRange
 * handler reruns checkRange. So do the setters that change the bands or the default, which keeps
 * filter() without arguments in step with the camera.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using SolviZa;






namespace SolviZa
{
	
	public class GeographicRangeFilter : Filter
	{
		
		public GeographicRangeFilter(TrackingViewport2D viewport, List<GeographicValueMapping> mappings)
		{
			this._impl = new Impl(this, viewport);
			this._defaultValue = true;
			this._valueMappings = mappings;
			// Bands are already in place here, so the first check evaluates them against the
			// current camera range.
			this.checkRange();
		}

		
		public GeographicRangeFilter(TrackingViewport2D viewport)
		{
			bool flag = true;
			this._impl = new Impl(this, viewport);
			// A fresh bool field is false, so this branch always runs. checkRange then sees a null
			// band list, and filter falls back to the default of true.
			if (flag != this._defaultValue)
			{
				this._defaultValue = true;
				this.checkRange();
			}
			this._valueMappings = new List<GeographicValueMapping>();
		}

		
		public TrackingViewport2D Viewport
		{
			get
			{
				return this._impl._viewport;
			}
		}

		
		/// <summary>
		/// An existing band with the same minimum and maximum gets the new Value in place.
		/// Otherwise the caller's object itself is added, so later changes to it feed filter
		/// without a recheck.
		/// </summary>
		public void setValueMapping(GeographicValueMapping mapping)
		{
			if (this._valueMappings == null)
			{
				this._valueMappings = new List<GeographicValueMapping>();
			}
			bool found = false;
			foreach (GeographicValueMapping geographicValueMapping in this._valueMappings)
			{
				WorldDistance minimum = geographicValueMapping.Minimum;
				if (minimum == mapping.Minimum)
				{
					WorldDistance maximum = mapping.Maximum;
					if (geographicValueMapping.Maximum == maximum)
					{
						geographicValueMapping.Value = mapping.Value;
						found = true;
						break;
					}
				}
			}
			if (!found)
			{
				this._valueMappings.Add(mapping);
			}
			this.checkRange();
		}

		
		public void setValueMapping(WorldDistance minimum, WorldDistance maximum, [MarshalAs(UnmanagedType.U1)] bool result)
		{
			if (this._valueMappings == null)
			{
				this._valueMappings = new List<GeographicValueMapping>();
			}
			bool found = false;
			foreach (GeographicValueMapping geographicValueMapping in this._valueMappings)
			{
				if (geographicValueMapping.Minimum == minimum)
				{
					if (geographicValueMapping.Maximum == maximum)
					{
						geographicValueMapping.Value = result;
						found = true;
						break;
					}
				}
			}
			if (!found)
			{
				List<GeographicValueMapping> valueMappings = this._valueMappings;
				GeographicValueMapping geographicValueMapping2 = new GeographicValueMapping(minimum, maximum, result);
				valueMappings.Add(geographicValueMapping2);
			}
			this.checkRange();
		}

		
		/// <summary>
		/// Null empties and drops the current list without a recheck, so the cached result stays as
		/// it was until the next range change. Passing the list already held is also not rechecked.
		/// </summary>
		public void setValueMappings(List<GeographicValueMapping> mappings)
		{
			if (mappings == null)
			{
				if (this._valueMappings != null)
				{
					this._valueMappings.Clear();
				}
				this._valueMappings = null;
				return;
			}
			if (mappings != this._valueMappings)
			{
				this._valueMappings = mappings;
				this.checkRange();
			}
		}

		
		public List<GeographicValueMapping> getValueMappings()
		{
			return this._valueMappings;
		}

		
		internal void checkRange()
		{
			// Example: with the filter disabled and the default true, flag stays true; if the
			// cached result was false, it becomes true and listeners are notified.
			bool flag = this._defaultValue;
			if (this.Enabled)
			{
				Camera2D camera = this._impl._viewport.Camera;
				if (camera != null)
				{
					flag = this.filter(camera.Range);
				}
			}
			Impl impl = this._impl;
			if (flag != impl._rangeResult)
			{
				impl._rangeResult = flag;
				this.notifyUpdate();
			}
		}

		
		public bool DefaultValue
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this._defaultValue;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				if (value != this._defaultValue)
				{
					this._defaultValue = value;
					this.checkRange();
				}
			}
		}

		
		/// <summary>
		/// Bands are tried in list order and the first match wins. Both bounds are exclusive: with
		/// a band of 0–1000 m set to false, 500 m gives false, while exactly 1000 m gives the
		/// default.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool filter(WorldDistance input)
		{
			bool result = this._defaultValue;
			if (this.Enabled)
			{
				List<GeographicValueMapping> valueMappings = this._valueMappings;
				if (valueMappings != null)
				{
					foreach (GeographicValueMapping geographicValueMapping in valueMappings)
					{
						if (input.MeterValue < geographicValueMapping.Maximum.MeterValue)
						{
							if (input.MeterValue > geographicValueMapping.Minimum.MeterValue)
							{
								result = geographicValueMapping.Value;
								break;
							}
						}
					}
				}
			}
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool filter()
		{
			// Returns the result cached by the last checkRange, not a fresh evaluation of the
			// current range.
			return this.Enabled ? this._impl._rangeResult : this._defaultValue;
		}

		
		private List<GeographicValueMapping> _valueMappings;

		
		private bool _defaultValue;

		
		private Impl _impl;
	}
}

internal partial class Impl : IGeographicContextListener2D
{
	
	/// <summary>
	/// Detaches this helper from the viewport, so range changes stop driving checkRange.
	/// </summary>
	public void finalize()
	{
		this._viewport.removeGeographicContextListener(this);
	}

	
	public override void onRange(object viewport, ChangeRangeEvent e)
	{
		this._filter.checkRange();
		GC.KeepAlive(this);
	}

	
	public override void onCenter(object viewport, ChangeCenterEvent e)
	{
	}

	
	public override void onOrientation(object viewport, ChangeOrientationEvent e)
	{
	}

	
	public override void onProjection(object viewport, ChangeProjectionEvent e)
	{
	}

	
	/// <summary>
	/// The viewport whose camera range is filtered; the filter's Viewport property exposes it.
	/// </summary>
	public TrackingViewport2D _viewport;

	
	/// <summary>
	/// The last value computed by checkRange. It is compared there to decide whether to notify.
	/// </summary>
	public bool _rangeResult;

	
	public GeographicRangeFilter _filter;
}
