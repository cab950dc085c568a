/*
 * Holds the named events for image position checks: attitude, altitude, sun angle, speed and
 * footprint GSD limits, display options, and change or reset triggers. Each limit comes paired
 * with a Default counterpart that starts at the same value. This gives the group a separate
 * baseline value beside the working limit. All members are created in the constructor instead of
 * through property initializers. Consumers share these instances to read limits and to react when
 * triggers fire.
 */
using System;
using DalveRix.DataEvents;

#nullable enable

namespace iXProcess.EventGroups
{
   
    internal class PositionEventGroup
    {
        /// <summary>
        /// There are two reset triggers, one toward project limits and one toward project
        /// requirements. Both are given names prefixed "ResetPosition".
        /// </summary>
        public TriggerEvent ResetTolerancesToProjectLimits { get; set; }
        public TriggerEvent ResetTolerancesToProjectRequirements { get; set; }
        public TriggerEvent ImagesChanged { get; set; }
        public TriggerEvent ImageApprovedChanged { get; set; }
        public TriggerEvent ApplySelection { get; set; }

        /// <summary>
        /// Each working limit below is followed by a Default event built with the same starting
        /// number. For example, PitchTolerance and DefaultPitchTolerance both begin at 15.
        /// </summary>
        public DataEvent<double> PitchTolerance { get; set; }
        public DataEvent<double> DefaultPitchTolerance { get; set; }
        public DataEvent<double> RollTolerance { get; set; }
        public DataEvent<double> DefaultRollTolerance { get; set; }
        public DataEvent<double> YawTolerance { get; set; }
        public DataEvent<double> DefaultYawTolerance { get; set; }
        public DataEvent<double> MaxAltitude { get; set; }
        public DataEvent<double> DefaultMaxAltitude { get; set; }
        public DataEvent<double> MinAltitude { get; set; }
        public DataEvent<double> DefaultMinAltitude { get; set; }
        public DataEvent<double> MinSunAngle { get; set; }
        public DataEvent<double> DefaultMinSunAngle { get; set; }
        public DataEvent<double> MaxSpeed { get; set; }
        public DataEvent<double> DefaultMaxSpeed { get; set; }
        public DataEvent<double> MaxFootprintGsd { get; set; }
        public DataEvent<double> DefaultMaxGsd { get; set; }
        public DataEvent<double> MinFootprintGsd { get; set; }
        public DataEvent<double> DefaultMinGsd { get; set; }

        public DataEvent<Boolean> ShowAllCameras { get; set; }
        
        public DataEvent<Boolean> ShowOnlyApproval { get; set; }

        /// <summary>
        /// Builds every event with its registered name and starting value. Several registered names
        /// differ from the property names.
        /// </summary>
        public PositionEventGroup()
        {
            // The three triggers are named "PositionImagesChanged", "ImageApprovedChanged" and
            // "ApplyPositionSelection". These names are passed as given.
            ImagesChanged = new TriggerEvent("PositionImagesChanged");
            ImageApprovedChanged = new TriggerEvent("ImageApprovedChanged");
            ApplySelection = new TriggerEvent("ApplyPositionSelection");
            ResetTolerancesToProjectLimits = new TriggerEvent("ResetPositionTolerancesToProjectLimits");
            ResetTolerancesToProjectRequirements = new TriggerEvent("ResetPositionTolerancesToProjectRequirements");
            // Pitch, roll and yaw tolerances all start at 15.
            PitchTolerance = new DataEvent<double>("PitchTolerance", 15);
            DefaultPitchTolerance = new DataEvent<double>("DefaultPitchTolerance", 15);
            RollTolerance = new DataEvent<double>("RollTolerance", 15 );
            DefaultRollTolerance = new DataEvent<double>("DefaultRollTolerance", 15);
            YawTolerance = new DataEvent<double>("YawTolerance", 15);
            DefaultYawTolerance = new DataEvent<double>("DefaultYawTolerance", 15);
            // The altitude range starts at 0 to 50000, and the matching defaults start at the same
            // bounds.
            MaxAltitude = new DataEvent<double>("MaxAltitude", 50000);
            DefaultMaxAltitude = new DataEvent<double>("DefaultMaxAltitude", 50000);
            MinAltitude = new DataEvent<double>("MinAltitude", 0);
            DefaultMinAltitude = new DataEvent<double>("DefaultMinAltitude", 0);
            // The minimum sun angle starts at 30, and the maximum speed starts at 120.
            MinSunAngle = new DataEvent<double>("MinSunAngle",30);
            DefaultMinSunAngle = new DataEvent<double>("DefaultMinSunAngle", 30);
            MaxSpeed = new DataEvent<double>("MaxSpeed", 120);
            DefaultMaxSpeed = new DataEvent<double>("DefaultMaxSpeed", 120);
            // The GSD range starts at 0 to 0.2. Its defaults are named DefaultMaxGsd and
            // DefaultMinGsd rather than using the Footprint wording.
            MaxFootprintGsd= new DataEvent<double>("MaxFootprintGsd",0.2);
            DefaultMaxGsd = new DataEvent<double>("DefaultMaxGsd", 0.2);
            MinFootprintGsd = new DataEvent<double>("MinFootprintGsd",0);
            DefaultMinGsd = new DataEvent<double>("DefaultMinGsd", 0);
            // Both display flags start false.
            ShowAllCameras = new DataEvent<bool>("ShowAllCameras", false);
            // This event is registered as "ShowApproval", which differs from the property name.
            ShowOnlyApproval = new DataEvent<bool>("ShowApproval",false);
        }
    }
}
