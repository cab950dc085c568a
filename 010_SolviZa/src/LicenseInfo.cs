/*
 * Groups license details into public string fields, including six numbered fixed-site lines. The
 * constructor sets every field to an empty string, so a fresh instance has no null fields.
 */
namespace SolviZa
{
	public class LicenseInfo
	{
		public string LICENSEE;

		public string VESSEL_NAME;

		public string FIXED_SITE_LINE1;

		public string FIXED_SITE_LINE2;

		public string FIXED_SITE_LINE3;

		public string FIXED_SITE_LINE4;

		public string FIXED_SITE_LINE5;

		public string FIXED_SITE_LINE6;

		public string HOST_SYSTEM_NAME;

		public string USER_PERMIT;

		public string LICENSE_TYPE;

		public LicenseInfo()
		{
			LICENSEE = "";
			VESSEL_NAME = "";
			FIXED_SITE_LINE1 = "";
			FIXED_SITE_LINE2 = "";
			FIXED_SITE_LINE3 = "";
			FIXED_SITE_LINE4 = "";
			FIXED_SITE_LINE5 = "";
			FIXED_SITE_LINE6 = "";
			HOST_SYSTEM_NAME = "";
			USER_PERMIT = "";
			LICENSE_TYPE = "";
		}
	}
}
