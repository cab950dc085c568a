/*
 * Holds a strobe's azimuth, width, maximum range, type ID, sensor ID and age on top of its
 * position. Defaults are a range of 10000 meters, 0 degrees of azimuth and width, and type 0. The
 * sensor ID stays -1 until SensorModel.addStrobe sets it.
 */
namespace SolviZa
{
	public class StrobeModel : PositionedModel
	{
		private int m_sensorID;

		private int m_strobeTypeID;

		private WorldDistance m_range;

		private Angle m_azimuth;

		private Angle m_width;

		private int m_age;

		public int SensorID
		{
			get
			{
				return m_sensorID;
			}
			set
			{
				m_sensorID = value;
			}
		}

		public Angle Azimuth
		{
			get
			{
				return m_azimuth;
			}
			set
			{
				m_azimuth = value;
			}
		}

		public Angle StrobeWidth
		{
			get
			{
				return m_width;
			}
			set
			{
				m_width = value;
			}
		}

		public WorldDistance MaximumRange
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

		public int StrobeTypeID
		{
			get
			{
				return m_strobeTypeID;
			}
			set
			{
				m_strobeTypeID = value;
			}
		}

		/// <summary>
		/// Age is stored as an int and exposed as a uint; StrobeAgeModel writes it from its own int
		/// age.
		/// </summary>
		public uint Age
		{
			get
			{
				return (uint)m_age;
			}
			set
			{
				m_age = (int)value;
			}
		}

		public StrobeModel()
		{
			m_sensorID = -1;
			m_strobeTypeID = 0;
			m_range = (WorldDistance)new Meter(10000.0);
			m_azimuth = new DegreeAngle(0.0);
			m_width = new DegreeAngle(0.0);
		}
	}
}
