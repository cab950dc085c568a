/*
 * Carries one plot's sensor ID, plot type and owning PlotAgeModel on top of its position. The
 * sensor ID starts at -1 until SensorModel.addPlot stamps it, PlotTypeID indexes SectorModel's
 * plot-type array, and PlotAgeModel.addPlot sets ParentModel.
 */
namespace SolviZa
{
	public class GeoPlotModel : PositionedModel
	{
		private PlotAgeModel m_pParentModel;

		private int m_sensorID;

		private int m_plotTypeID;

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

		public int PlotTypeID
		{
			get
			{
				return m_plotTypeID;
			}
			set
			{
				m_plotTypeID = value;
			}
		}

		public PlotAgeModel ParentModel
		{
			get
			{
				return m_pParentModel;
			}
			set
			{
				m_pParentModel = value;
			}
		}

		public GeoPlotModel()
		{
			m_pParentModel = null;
			m_sensorID = -1;
			m_plotTypeID = 0;
		}
	}
}
