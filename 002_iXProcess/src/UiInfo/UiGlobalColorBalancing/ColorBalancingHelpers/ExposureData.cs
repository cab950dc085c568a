/*
 * Holds the Iso, Av, Tv and Ev values passed to the constructor as read-only properties, plus a
 * settable Gain.
 */
namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers
{
	internal class ExposureData
	{
		public ExposureData(int iso, double av, double tv, float ev)
		{
			Iso = iso;
			Av = av;
			Tv = tv;
			Ev = ev;
			// Gain starts at 1.0 and is the only value that can change after construction.
			Gain = 1.0;
		}

		public int Iso { get; }

		public double Av { get; }

		public double Tv { get; }

		public float Ev { get; }

		public double Gain { get; set; }
	}
}
