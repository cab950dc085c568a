/*
 * Holds the strobes of one age slot. Setting Age pushes the new age to each strobe and has each
 * strobe notify its own listeners. Unlike PlotAgeModel, the list is kept and this model itself
 * does not notify.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
	public class StrobeAgeModel : Model
	{
		private List<StrobeModel> m_strobes;

		private int m_age;

		public int Age
		{
			set
			{
				m_age = value;
				List<StrobeModel> strobes = m_strobes;
				if (strobes != null)
				{
					using (List<StrobeModel>.Enumerator enumerator = strobes.GetEnumerator())
					{
						if (enumerator.MoveNext())
						{
							do
							{
								StrobeModel current = enumerator.Current;
								current.Age = (uint)m_age;
								// Each strobe is notified individually so its own listeners redraw
								// with the new age.
								current.notifyUpdate();
							}
							while (enumerator.MoveNext());
						}
					}
				}
				GC.KeepAlive(this);
			}
			get
			{
				return m_age;
			}
		}

		public StrobeAgeModel()
		{
			m_age = 0;
			bool flag = false;
			try
			{
				m_strobes = new List<StrobeModel>();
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

		public void addStrobe(StrobeModel strobe)
		{
			m_strobes.Add(strobe);
			GC.KeepAlive(this);
		}
	}
}
