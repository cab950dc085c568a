/*
 * Holds one catalog record's fields as public strings. The constructor sets each field to an empty
 * string, so a fresh instance has no null fields.
 */
namespace SolviZa
{
	public class CatalogInfo
	{
		public string ORIGIN;

		public string CHART_NO;

		public string EDITION_DATE;

		public string LATEST_NM;

		public string NUMBER_OF_PLANS;

		public string CHART_CD_NUMBER;

		public string SCALE;

		public CatalogInfo()
		{
			ORIGIN = "";
			CHART_NO = "";
			EDITION_DATE = "";
			LATEST_NM = "";
			NUMBER_OF_PLANS = "";
			CHART_CD_NUMBER = "";
			SCALE = "";
		}
	}
}
