/*
 * Roots the plot and strobe model tree of one scanning sensor and rotates through its sectors. The
 * constructor clamps every count to at least 1. When generateTree is set, it builds one
 * SectorModel per sector, each with plot and strobe types holding a ring of age slots. addPlot and
 * addStrobe stamp the sensor ID and route into the current sector. age closes that sector's
 * current slot, ages it, steps to the next sector and notifies listeners.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class SensorModel : PositionedModel
	{
		private int m_sensorID;

		private int m_scanRate;

		private int m_sectorsPerScan;

		private int m_numberOfAges;

		private int m_currentSectorID;

		private int m_currentAge;

		private int m_numberOfPlotTypes;

		private int m_numberOfStrobeTypes;

		private bool m_GenerateTree;

		private WorldDistance m_range;

		private SectorModel[] m_sectors;

		public int SensorID => m_sensorID;

		public int NumberOfAges => m_numberOfAges;

		public int NumberOfPlotTypes => m_numberOfPlotTypes;

		public int NumberOfStrobeTypes => m_numberOfStrobeTypes;

		public int ScanRate
		{
			get
			{
				return m_scanRate;
			}
			set
			{
				m_scanRate = value;
			}
		}

		public WorldDistance Range
		{
			get
			{
				return m_range;
			}
			set
			{
				m_range = value;
			}
		}

		public int NumberOfSectors => m_sectorsPerScan;

		public int CurrentSectorID => m_currentSectorID;

		public Angle CurrentAzimuth
		{
			get
			{
				int sectorsPerScan = m_sectorsPerScan;
				// With 8 sectors, sector 3 is at 3 × 45 = 135 degrees.
				double degrees = m_currentSectorID % sectorsPerScan * (360.0 / (double)sectorsPerScan);
				return new DegreeAngle(degrees);
			}
		}

		public SensorModel(int sensorID, int scanRate, int sectorsPerScan, int numberOfAges, int numberOfPlotTypes, int numberOfStrobeTypes, [MarshalAs(UnmanagedType.U1)] bool generateTree)
		{
			m_sensorID = sensorID;
			m_scanRate = scanRate;
			// Clamping keeps each count at least 1, so the % by sector and age counts never
			// divides by zero.
			int num = ((sectorsPerScan < 1) ? 1 : sectorsPerScan);
			int num2 = num;
			m_sectorsPerScan = num2;
			int num3 = ((numberOfAges < 1) ? 1 : numberOfAges);
			int num4 = num3;
			m_numberOfAges = num4;
			m_currentSectorID = 0;
			m_currentAge = 0;
			int num5 = ((numberOfPlotTypes < 1) ? 1 : numberOfPlotTypes);
			int num6 = num5;
			m_numberOfPlotTypes = num6;
			int num7 = ((numberOfStrobeTypes < 1) ? 1 : numberOfStrobeTypes);
			int num8 = num7;
			m_numberOfStrobeTypes = num8;
			m_GenerateTree = generateTree;
			m_range = (WorldDistance)new Meter();
			bool flag = false;
			try
			{
				// Without generateTree the sector array is not created here.
				if (!generateTree)
				{
					flag = true;
					return;
				}
				buildModelTree();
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
			plot.SensorID = m_sensorID;
			// Plots go to the sector the sweep is currently in.
			m_sectors[m_currentSectorID].addPlot(plot);
			GC.KeepAlive(this);
		}

		public void addStrobe(StrobeModel strobe)
		{
			strobe.SensorID = m_sensorID;
			m_sectors[m_currentSectorID].addStrobe(strobe);
			GC.KeepAlive(this);
		}

		public virtual void age()
		{
			// Completing before aging lets listeners of the current slot redraw with its full
			// contents before it is relabelled and cleared.
			m_sectors[m_currentSectorID].completeCurrentAge();
			m_sectors[m_currentSectorID].age();
			// Only the current sector ages, so each sector's slots turn once per full scan; with 4
			// sectors, sector 3 wraps to 0.
			m_currentSectorID = (m_currentSectorID + 1) % m_sectorsPerScan;
			notifyUpdate();
		}

		public SectorModel getSector(int sectorID)
		{
			// No range check: sectorID must be below NumberOfSectors.
			return m_sectors[sectorID];
		}

		public void addSector(SectorModel sector)
		{
			// Each sector is stored at the index given by its own SectorID.
			m_sectors[sector.SectorID] = sector;
			GC.KeepAlive(this);
		}

		protected virtual void buildModelTree()
		{
			int num = m_sectorsPerScan;
			m_sectors = new SectorModel[num];
			int num2 = 0;
			if (0 < num)
			{
				int num3;
				int num4;
				int num5;
				int num6;
				do
				{
					SectorModel sectorModel = new SectorModel(num2, m_numberOfAges, m_numberOfPlotTypes, m_numberOfStrobeTypes);
					num4 = 0;
					if (0 < m_numberOfPlotTypes)
					{
						do
						{
							PlotTypeModel plotTypeModel = new PlotTypeModel(m_numberOfAges);
							num6 = 0;
							if (0 < m_numberOfAges)
							{
								do
								{
									// Each slot gets the age count so presentations can
									// range-check ages against it.
									PlotAgeModel plotAgeModel = new PlotAgeModel(m_numberOfAges);
									plotTypeModel.addPlotAge(plotAgeModel, num6);
									num6++;
								}
								while (num6 < m_numberOfAges);
							}
							// One age() call after filling makes slot 0 current, labelling slot 0
							// as age 0 and the last slot as age 1.
							plotTypeModel.age();
							sectorModel.addPlotType(plotTypeModel, num4);
							num4++;
						}
						while (num4 < m_numberOfPlotTypes);
					}
					num5 = 0;
					if (0 < m_numberOfStrobeTypes)
					{
						do
						{
							StrobeTypeModel strobeTypeModel = new StrobeTypeModel(m_numberOfAges);
							num3 = 0;
							if (0 < m_numberOfAges)
							{
								do
								{
									StrobeAgeModel strobeAge = new StrobeAgeModel();
									strobeTypeModel.addStrobeAge(strobeAge, num3);
									num3++;
								}
								while (num3 < m_numberOfAges);
							}
							strobeTypeModel.age();
							sectorModel.addStrobeType(strobeTypeModel, num5);
							num5++;
						}
						while (num5 < m_numberOfStrobeTypes);
					}
					addSector(sectorModel);
					num2++;
				}
				while (num2 < m_sectorsPerScan);
			}
		}
	}
}
