/*
 * Holds a fixed set of named values describing a chart, all as public string fields with no
 * parsing or validation. Even fields such as SCALE or the WGS_SHIFT entries stay as text, and
 * callers must convert them themselves.
 */
namespace SolviZa
{
    public class ChartInfo
    {
        public string SUB_PANEL_NO;
        public string TOTAL_PANELS;
        public string PANEL_TITLE;
        public string PROJECTION;
        public string SPHEROID_NAME;
        public string SPHEROID_SEMI_MAJOR_AXIS;
        public string SPHEROID_ECCENTRICITY;
        public string SCALE;
        public string PROJ_PAR1;
        public string PROJ_PAR2;
        public string PROJ_PAR3;
        public string PROJ_PAR4;
        public string HOR_DATUM;
        public string HOR_DATUM_SUBAREA;
        public string DEPTH_UNITS;
        public string DEPTH_DATUM;
        public string HEIGHT_UNITS;
        public string HEIGHT_DATUM;
        public string WGS_SHIFT_NS_MINS;
        public string WGS_SHIFT_EW_MINS;
        public string WGS_SHIFT_ACCURACY_NS_MINS;
        public string WGS_SHIFT_ACCURACY_EW_MINS;
        public string EOR;

        /// <summary>
        /// Sets every field to an empty string, so a newly built ChartInfo holds no null field and
        /// callers can compare or concatenate fields without null checks until one is assigned
        /// null.
        /// </summary>
        public ChartInfo()
        {
            SUB_PANEL_NO = "";
            TOTAL_PANELS = "";
            PANEL_TITLE = "";
            PROJECTION = "";
            SPHEROID_NAME = "";
            SPHEROID_SEMI_MAJOR_AXIS = "";
            SPHEROID_ECCENTRICITY = "";
            SCALE = "";
            PROJ_PAR1 = "";
            PROJ_PAR2 = "";
            PROJ_PAR3 = "";
            PROJ_PAR4 = "";
            HOR_DATUM = "";
            HOR_DATUM_SUBAREA = "";
            DEPTH_UNITS = "";
            DEPTH_DATUM = "";
            HEIGHT_UNITS = "";
            HEIGHT_DATUM = "";

            WGS_SHIFT_NS_MINS = "";
            WGS_SHIFT_EW_MINS = "";
            WGS_SHIFT_ACCURACY_NS_MINS = "";
            WGS_SHIFT_ACCURACY_EW_MINS = "";
            EOR = "";
            
        }
    }
}
