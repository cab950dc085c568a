using System;
using System.Collections.Generic;
using System.Linq;
using DalveRix.DataEvents;

namespace iXProcess.Project
{
    /// <summary>
    /// The extremes of a set's images: attitude, altitude, sun angle, ground speed and GSD, and per
    /// line (LinePass.UniqueKey) its mean heading, against which the yaw of each image is measured.
    /// Values are as logged: degrees, metres, ground speed and GSD in the units of the image data.
    /// </summary>
    internal class PositionLimits
    {
        private readonly TriggerEvent _limitsUpdated;

        public PositionLimits(TriggerEvent limitsUpdated)
        {
            _limitsUpdated = limitsUpdated;
        }

        public double ProjectMaxPitch { get; private set; }
        public double ProjectMaxRoll { get; private set; }
        public double ProjectMaxYaw { get; private set; }
        public double ProjectMinAltitude { get; private set; }
        public double ProjectMaxAltitude { get; private set; }
        public double ProjectMinSunAngle { get; private set; }
        public double ProjectMaxSpeed { get; private set; }
        public double ProjectMinGsd { get; private set; }
        public double ProjectMaxGsd { get; private set; }
        public Dictionary<string, double> LineYaw { get; } = new Dictionary<string, double>();

        /// <summary>
        /// Recomputes all limits over the images of the missions and signals the update.
        /// With no images every limit is 0.
        /// </summary>
        public void FindProjectLimits(List<Mission> missions)
        {
            LineYaw.Clear();
            var lines = missions.SelectMany(m => m.Lines.Values)
                                .Select(l => (l.UniqueKey, Images: l.CapturePoints.Values.SelectMany(c => c.Images.Values)
                                                                   .Where(i => i.LoggedImage?.Position != null).ToList()))
                                .Where(l => l.Images.Count > 0).ToList();
            foreach (var line in lines)
            {
                // Circular mean, so headings around north (359 and 1) average to 0, not 180.
                double sin = line.Images.Sum(i => Math.Sin(i.LoggedImage.Position.Yaw * Math.PI / 180));
                double cos = line.Images.Sum(i => Math.Cos(i.LoggedImage.Position.Yaw * Math.PI / 180));
                LineYaw[line.UniqueKey] = (Math.Atan2(sin, cos) * 180 / Math.PI + 360) % 360;
            }

            var images = lines.SelectMany(l => l.Images.Select(i => (Line: l.UniqueKey, Image: i))).ToList();
            var positions = images.Select(i => i.Image.LoggedImage.Position).ToList();
            ProjectMaxPitch = Max(positions.Select(p => Math.Abs(p.Pitch)));
            ProjectMaxRoll = Max(positions.Select(p => Math.Abs(p.Roll)));
            ProjectMaxYaw = Max(images.Select(i => Math.Abs(AngleDifference(i.Image.LoggedImage.Position.Yaw, LineYaw[i.Line]))));
            ProjectMinAltitude = Min(positions.Select(p => p.Altitude));
            ProjectMaxAltitude = Max(positions.Select(p => p.Altitude));
            ProjectMinSunAngle = Min(images.Select(i => Math.Abs(i.Image.SunAngleData)));
            ProjectMaxSpeed = Max(images.Select(i => i.Image.LoggedImage.GroundSpeed).Where(s => !double.IsNaN(s)));
            ProjectMinGsd = Min(images.Select(i => i.Image.GsdFromFootprint));
            ProjectMaxGsd = Max(images.Select(i => i.Image.GsdFromFootprint));
            _limitsUpdated?.Signal();
        }

        private static double Max(IEnumerable<double> values) => values.DefaultIfEmpty(0).Max();

        private static double Min(IEnumerable<double> values) => values.DefaultIfEmpty(0).Min();

        /// <summary>
        /// Shortest signed difference a2 - a1 in degrees, within [-180, 180].
        /// </summary>
        private static double AngleDifference(double a1, double a2) => ((a2 - a1) % 360 + 540) % 360 - 180;
    }
}
