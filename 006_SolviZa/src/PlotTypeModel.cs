/*
 * Keeps a ring of PlotAgeModel slots for one plot type. m_currentAge names the slot that receives
 * new plots. age() relabels every slot relative to it and then advances it, and getPlotAge maps a
 * relative age back to a slot.
 */
using System;

namespace SolviZa
{
	public class PlotTypeModel
	{
		private PlotAgeModel[] m_ages;

		private int m_currentAge;

		private int m_numberOfAges;

		public int NumberOfAges => m_numberOfAges;

		public int CurrentAge => m_currentAge;

		public PlotTypeModel(int numberOfAges)
		{
			m_currentAge = 0;
			m_numberOfAges = numberOfAges;
			// Starting on the last slot means the first age() call makes slot 0 current with age
			// 0.
			m_currentAge = m_numberOfAges - 1;
			m_ages = new PlotAgeModel[numberOfAges];
		}

		public void addPlot(GeoPlotModel plot)
		{
			PlotAgeModel plotAgeModel = m_ages[m_currentAge];
			if (plotAgeModel != null)
			{
				plotAgeModel.addPlot(plot);
			}
		}

		public void age()
		{
			int num = 0;
			if (0 < m_numberOfAges)
			{
				int num2 = 1;
				do
				{
					int numberOfAges = m_numberOfAges;
					// With 3 slots and current slot 2, slot 2 gets age 1, slot 0 gets 0 and slot 1
					// gets 2, and slot 0 then becomes current.
					int num3 = (m_currentAge + num) % numberOfAges;
					PlotAgeModel plotAgeModel = m_ages[num3];
					if (plotAgeModel != null)
					{
						plotAgeModel.Age = (num2 + numberOfAges) % numberOfAges;
					}
					num++;
					num2--;
				}
				while (num < m_numberOfAges);
			}
			m_currentAge = (m_currentAge + 1) % m_numberOfAges;
		}

		public void completeCurrentAge()
		{
			PlotAgeModel plotAgeModel = m_ages[m_currentAge];
			if (plotAgeModel != null)
			{
				plotAgeModel.completeCurrentAge();
			}
		}

		/// <summary>
		/// The age is an offset counted backward from the current slot and wraps around the ring.
		/// </summary>
		public PlotAgeModel getPlotAge(int age)
		{
			// The added count and second % keep the index non-negative, because C# % takes the
			// sign of its left operand: with 4 slots, current 1 and age 3, -2 becomes 2.
			return m_ages[((m_currentAge - age) % m_numberOfAges + m_numberOfAges) % m_numberOfAges];
		}

		public void addPlotAge(PlotAgeModel plotAge, int age)
		{
			PlotAgeModel plotAgeModel = m_ages[age];
			if (plotAgeModel != null)
			{
				((IDisposable)plotAgeModel).Dispose();
			}
			m_ages[age] = plotAge;
		}
	}
}
