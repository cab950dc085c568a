/*
 * Draws the plots of one PlotAgeModel as a single pickable GeoMarker, coloured by age. initialize
 * builds the marker and applies the starting colour, and the constructor then attaches to the
 * model. Each model notification syncs the age, reloads every plot position and raises age-1 plots
 * to the front. calculateBlendedColorVector builds a linear ramp that callers can pass in as the
 * age colours.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
	public class PlotAgePresentation : BasicPresentation, IModelListener
	{
		protected GeoMarker _point;

		private PlotAgeModel _plotAgeModel;

		private int _age;

		private int _typeID;

		private int _sensorID;

		private int _symbolSize;

		private List<Color> _ageColors;

		public int Age
		{
			set
			{
				PlotAgeModel plotAgeModel = _plotAgeModel;
				// Values outside 0 to NumberOfAges-1, or any value while no model is attached,
				// leave the age and colour unchanged.
				if (plotAgeModel != null && value >= 0 && value < plotAgeModel.NumberOfAges)
				{
					_age = value;
					// The colour index is age minus one with wrap-around: with 4 ages, age 1 takes
					// colour 0, age 3 takes colour 2, and age 0 wraps to colour 3.
					int num = value - 1;
					if (num == -1)
					{
						num = _plotAgeModel.NumberOfAges - 1;
					}
					List<Color> ageColors = _ageColors;
					// A short list or a null entry keeps whatever colour the marker already has.
					if (ageColors != null && ageColors.Count > num && _ageColors[num] != (Color)null)
					{
						GeoMarker point = _point;
						Color color = _ageColors[num];
						((Primitive)point).PrimitiveColor = color;
					}
				}
				GC.KeepAlive(this);
			}
			get
			{
				return _age;
			}
		}

		public int TypeID
		{
			get
			{
				return _typeID;
			}
			set
			{
				_typeID = value;
			}
		}

		public int SensorID => _sensorID;

		public int SymbolSize
		{
			set
			{
				_point.SymbolSize = (uint)value;
				_symbolSize = value;
			}
			get
			{
				return _symbolSize;
			}
		}

		public Symbol PlotSymbol
		{
			set
			{
				_point.MarkerSymbol = value;
				GC.KeepAlive(this);
			}
			get
			{
				Symbol markerSymbol = _point.MarkerSymbol;
				GC.KeepAlive(this);
				return markerSymbol;
			}
		}

		public PlotAgeModel Model
		{
			get
			{
				return _plotAgeModel;
			}
			set
			{
				// Moves the listener from the old model to the new one; the marker is not redrawn
				// until the new model next notifies.
				PlotAgeModel plotAgeModel = _plotAgeModel;
				if (plotAgeModel != null)
				{
					PlotAgeModel plotAgeModel2 = plotAgeModel;
					Model.DestroyModelEventHandler p = onDestruction;
					Model.UpdateModelEventHandler r = onUpdate;
					plotAgeModel2.removeModelListener(this, r, p);
				}
				_plotAgeModel = value;
				if (value != null)
				{
					Model.DestroyModelEventHandler p2 = onDestruction;
					Model.UpdateModelEventHandler r2 = onUpdate;
					value.addModelListener(this, r2, p2);
				}
			}
		}

		public PlotAgePresentation(PlotAgeModel plotAgeModel, int typeID, int age, int sensorID, List<Color> ageColors)
		{
			// Fields are set before initialize because its Age assignment reads _plotAgeModel,
			// _age and _ageColors.
			_plotAgeModel = plotAgeModel;
			_age = age;
			_typeID = typeID;
			_sensorID = sensorID;
			_symbolSize = 20;
			_ageColors = ageColors;
			bool flag = false;
			try
			{
				initialize();
				PlotAgeModel plotAgeModel2 = _plotAgeModel;
				if (plotAgeModel2 == null)
				{
					flag = true;
					return;
				}
				PlotAgeModel plotAgeModel3 = plotAgeModel2;
				Model.DestroyModelEventHandler p = onDestruction;
				Model.UpdateModelEventHandler r = onUpdate;
				plotAgeModel3.addModelListener(this, r, p);
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Steps each channel from youngest toward oldest in whole per-age steps, dividing before
		/// multiplying: red 200 to 0 over 4 ages gives a step of 66, so age 3 yields 2, not 0. With
		/// one age the divisor would be zero, so the full difference times age is used, and age 0
		/// returns youngest.
		/// </summary>
		public static Color calculateBlendedColor(Color youngest, Color oldest, int age, int numAges)
		{
			int red = youngest.Red;
			int green = youngest.Green;
			int blue = youngest.Blue;
			int red2 = oldest.Red;
			int green2 = oldest.Green;
			int blue2 = oldest.Blue;
			int red3;
			int green3;
			int blue3;
			if (numAges != 1)
			{
				red3 = red - (red - red2) / (numAges - 1) * age;
				green3 = green - (green - green2) / (numAges - 1) * age;
				blue3 = blue - (blue - blue2) / (numAges - 1) * age;
			}
			else
			{
				red3 = red - (red - red2) * age;
				green3 = green - (green - green2) * age;
				blue3 = blue - (blue - blue2) * age;
			}
			return new Color((byte)red3, (byte)green3, (byte)blue3);
		}

		public static void calculateBlendedColorVector(Color youngest, Color oldest, int numAges, List<Color> ageColors)
		{
			// The list is refilled from scratch with one entry per age, at an index equal to that
			// age; zero or negative numAges leaves it empty.
			ageColors.Clear();
			int num = 0;
			if (0 < numAges)
			{
				do
				{
					Color item = calculateBlendedColor(youngest, oldest, num, numAges);
					ageColors.Add(item);
					num++;
				}
				while (num < numAges);
			}
		}

		public virtual void onUpdate(object @object, UpdateModelEvent e)
		{
			PlotAgeModel plotAgeModel = _plotAgeModel;
			// Notifications from other models are ignored, and the age is written back only when
			// it differs.
			if (plotAgeModel != null && @object == plotAgeModel)
			{
				int age = plotAgeModel.Age;
				if (_age != age)
				{
					Age = age;
				}
				GeoMarker point = _point;
				List<GeoPoint> modelPoints = _plotAgeModel.getModelPoints();
				point.setPoints(modelPoints);
				// After a PlotTypeModel.age call, age 1 is the slot that was just closed, so its
				// plots are drawn over older ones.
				if (_age == 1)
				{
					base.Parent.bringToFront((DisplayObject)this);
				}
			}
		}

		public virtual void onDestruction(object @object, DestroyModelEvent e)
		{
			PlotAgeModel plotAgeModel = _plotAgeModel;
			if (plotAgeModel != null)
			{
				PlotAgeModel plotAgeModel2 = plotAgeModel;
				Model.DestroyModelEventHandler p = onDestruction;
				Model.UpdateModelEventHandler r = onUpdate;
				plotAgeModel2.removeModelListener(this, r, p);
			}
			// Dropping the reference makes later Age sets and cleanUp skip the model.
			_plotAgeModel = null;
		}

		protected virtual void initialize()
		{
			// The marker must exist before Age = _age runs, because the setter colours it.
			GeoMarker geoMarker2 = (_point = new GeoMarker());
			geoMarker2.MarkerSymbol = (Symbol)new BasicSymbol();
			Age = _age;
			_point.SymbolSize = (uint)_symbolSize;
			base.Pickability = true;
			base.add((GeoPrimitive)_point);
		}

		protected override void cleanUp()
		{
			PlotAgeModel plotAgeModel = _plotAgeModel;
			if (plotAgeModel != null)
			{
				PlotAgeModel plotAgeModel2 = plotAgeModel;
				Model.DestroyModelEventHandler p = onDestruction;
				Model.UpdateModelEventHandler r = onUpdate;
				plotAgeModel2.removeModelListener(this, r, p);
			}
			base.cleanUp();
		}
	}
}
