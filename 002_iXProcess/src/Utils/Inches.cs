/*
 * Stores a length in metres and exposes it in inches by dividing or multiplying by 0.0254; setting
 * InchValue to 10 stores 0.254.
 */
namespace iXProcess.Utils
{
    public class Inches
    {
        protected static double metersPerInch = 0.0254;
        internal double _meterValue;

        public double InchValue
        {
            get { return _meterValue / metersPerInch; }
            set { _meterValue = value * metersPerInch; }
        }

        public double MeterValue
        {
            get { return _meterValue; }
            set { _meterValue = value; }
        }
    }
}
