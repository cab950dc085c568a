/*
 * Holds the plots of one age slot and tells listeners when they should be redrawn. addPlot links
 * each plot back to this model and completeCurrentAge only notifies. getModelPoints copies the
 * plot positions into a new list, and setting Age empties the slot before notifying.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
	public class PlotAgeModel : Model
	{
		private List<GeoPlotModel> m_plots;

		private int m_age;

		private int m_numberOfAges;

		public int Age
		{
			set
			{
				m_age = value;
				// Every assignment clears, even one that repeats the current age, so listeners
				// reading getModelPoints after a relabelling get an empty list.
				m_plots.Clear();
				GC.KeepAlive(this);
				notifyUpdate();
			}
			get
			{
				return m_age;
			}
		}

		public int NumberOfAges => m_numberOfAges;

		public PlotAgeModel(int numberOfAges)
		{
			m_age = 0;
			m_numberOfAges = numberOfAges;
			bool flag = false;
			try
			{
				m_plots = new List<GeoPlotModel>();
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

		public void addPlot(GeoPlotModel plot)
		{
			plot.ParentModel = this;
			m_plots.Add(plot);
			GC.KeepAlive(this);
		}

		public void completeCurrentAge()
		{
			notifyUpdate();
		}

		public void clear()
		{
			m_plots.Clear();
			GC.KeepAlive(this);
		}

		public List<GeoPoint> getModelPoints()
		{
			List<GeoPoint> list = new List<GeoPoint>();
			using (List<GeoPlotModel>.Enumerator enumerator = m_plots.GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					do
					{
						GeoPlotModel current = enumerator.Current;
						list.Add(current.Position);
					}
					while (enumerator.MoveNext());
				}
			}
			GC.KeepAlive(this);
			return list;
		}
	}
}
