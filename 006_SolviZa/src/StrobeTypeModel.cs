/*
 * Keeps a ring of StrobeAgeModel slots for one strobe type, with the same current-slot and age()
 * rotation as PlotTypeModel.
 */
namespace SolviZa
{
	public class StrobeTypeModel
	{
		private StrobeAgeModel[] m_ages;

		private int m_currentAge;

		private int m_numberOfAges;

		public StrobeTypeModel(int numberOfAges)
		{
			m_numberOfAges = numberOfAges;
			m_currentAge = m_numberOfAges - 1;
			m_ages = new StrobeAgeModel[numberOfAges];
		}

		public void addStrobe(StrobeModel strobe)
		{
			StrobeAgeModel strobeAgeModel = m_ages[m_currentAge];
			if (strobeAgeModel != null)
			{
				strobeAgeModel.addStrobe(strobe);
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
					int num3 = (m_currentAge + num) % numberOfAges;
					StrobeAgeModel strobeAgeModel = m_ages[num3];
					if (strobeAgeModel != null)
					{
						strobeAgeModel.Age = (num2 + numberOfAges) % numberOfAges;
					}
					num++;
					num2--;
				}
				while (num < m_numberOfAges);
			}
			m_currentAge = (m_currentAge + 1) % m_numberOfAges;
		}

		public StrobeAgeModel getStrobeAge(int age)
		{
			// Reducing age first keeps the sum positive for any int age: with 4 slots, current 1
			// and age 3, (1 - 3 + 4) % 4 = 2.
			return m_ages[(m_currentAge - age % m_numberOfAges + m_numberOfAges) % m_numberOfAges];
		}

		public void addStrobeAge(StrobeAgeModel strobeAge, int age)
		{
			// Unlike PlotTypeModel.addPlotAge, this does not dispose a replaced slot.
			m_ages[age] = strobeAge;
		}
	}
}
