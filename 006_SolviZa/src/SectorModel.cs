/*
 * Groups the plot-type and strobe-type models of one sensor sector in fixed-size arrays indexed by
 * type ID. New plots and strobes go to the entry for their type ID. completeCurrentAge and age fan
 * out to every present entry, skipping null ones.
 */
using System;

namespace SolviZa
{
	public class SectorModel
	{
		private PlotTypeModel[] m_plotTypes;

		private StrobeTypeModel[] m_strobeTypes;

		private int m_sectorID;

		private int m_numberOfAges;

		private int m_numberOfStrobeTypes;

		private int m_numberOfPlotTypes;

		public int SectorID => m_sectorID;

		public int NumberOfAges => m_numberOfAges;

		public int NumberOfPlotTypes => m_numberOfPlotTypes;

		public int NumberOfStrobeTypes => m_numberOfStrobeTypes;

		public SectorModel(int sectorID, int numberOfAges, int numberOfPlotTypes, int numberOfStrobeTypes)
		{
			m_sectorID = sectorID;
			m_numberOfAges = numberOfAges;
			m_numberOfStrobeTypes = numberOfStrobeTypes;
			m_numberOfPlotTypes = numberOfPlotTypes;
			m_plotTypes = new PlotTypeModel[numberOfPlotTypes];
			m_strobeTypes = new StrobeTypeModel[numberOfStrobeTypes];
		}

		public void addPlot(GeoPlotModel plot)
		{
			// PlotTypeID is used directly as an index, so it must lie in 0 to NumberOfPlotTypes-1;
			// a missing type drops the plot.
			if (m_plotTypes[plot.PlotTypeID] != null)
			{
				m_plotTypes[plot.PlotTypeID].addPlot(plot);
			}
		}

		public void addStrobe(StrobeModel strobe)
		{
			if (m_strobeTypes[strobe.StrobeTypeID] != null)
			{
				m_strobeTypes[strobe.StrobeTypeID].addStrobe(strobe);
			}
		}

		/// <summary>
		/// Only plot types are told to complete; strobe types have no such step.
		/// </summary>
		public void completeCurrentAge()
		{
			int num = 0;
			if (0 < m_numberOfPlotTypes)
			{
				do
				{
					PlotTypeModel plotTypeModel = m_plotTypes[num];
					if (plotTypeModel != null)
					{
						plotTypeModel.completeCurrentAge();
					}
					num++;
				}
				while (num < m_numberOfPlotTypes);
			}
		}

		public void age()
		{
			int num = 0;
			if (0 < m_numberOfPlotTypes)
			{
				do
				{
					PlotTypeModel plotTypeModel = m_plotTypes[num];
					if (plotTypeModel != null)
					{
						plotTypeModel.age();
					}
					num++;
				}
				while (num < m_numberOfPlotTypes);
			}
			int num2 = 0;
			if (0 >= m_numberOfStrobeTypes)
			{
				return;
			}
			do
			{
				StrobeTypeModel strobeTypeModel = m_strobeTypes[num2];
				if (strobeTypeModel != null)
				{
					strobeTypeModel.age();
				}
				num2++;
			}
			while (num2 < m_numberOfStrobeTypes);
		}

		public void addStrobeType(StrobeTypeModel strobeType, int type)
		{
			// Types at or above the count are ignored; only the upper bound is checked.
			if (type >= m_numberOfStrobeTypes)
			{
				return;
			}
			StrobeTypeModel strobeTypeModel = m_strobeTypes[type];
			if (strobeTypeModel != null)
			{
				// The replaced entry is disposed only when its runtime type implements
				// IDisposable.
				object obj = strobeTypeModel as IDisposable;
				if (obj != null)
				{
					((IDisposable)obj).Dispose();
				}
			}
			m_strobeTypes[type] = strobeType;
		}

		public void addPlotType(PlotTypeModel plotType, int type)
		{
			if (type >= m_numberOfPlotTypes)
			{
				return;
			}
			PlotTypeModel plotTypeModel = m_plotTypes[type];
			if (plotTypeModel != null)
			{
				object obj = plotTypeModel as IDisposable;
				if (obj != null)
				{
					((IDisposable)obj).Dispose();
				}
			}
			m_plotTypes[type] = plotType;
		}

		public PlotTypeModel getPlotType(int typeID)
		{
			// Returns null rather than throwing for IDs at or above the count.
			if (typeID >= m_numberOfPlotTypes)
			{
				return null;
			}
			return m_plotTypes[typeID];
		}

		public StrobeTypeModel getStrobeType(int typeID)
		{
			if (typeID >= m_numberOfStrobeTypes)
			{
				return null;
			}
			return m_strobeTypes[typeID];
		}
	}
}
