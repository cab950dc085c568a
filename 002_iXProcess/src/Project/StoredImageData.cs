/*
 * Holds the stored state of one image in a project: footprint geometry for a main image and for
 * separate right and left images, ground sample distances, review and duplicate flags, capture
 * settings, tags and processing links. The class has no behavior of its own, so other code fills
 * and reads its settable properties. System.Text.Json serializes it through the converter named in
 * its attribute instead of mapping properties by default, so a new property is saved only if that
 * converter writes it.
 */
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.TerralensExtension;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace iXProcess.Project
{
    [JsonConverter(typeof(iXProcess.JsonConverters.StoredImageDataJsonConverter))]
    internal class StoredImageData
    {
        public string Key { get; set; }
        public UiImageTree.FlightItem.IncludedType IncludedState { get; set; }
        public string Notes { get; set; } = "";
        /// <summary>
        /// The footprint corner lists, centers and edges have no initializer and stay null until
        /// assigned, unlike the string and list properties further down.
        /// </summary>
        public List<SolviZa.GeoPoint> FootPrintCorners { get; set; }
        public SolviZa.GeoPoint FootprintCenter { get; set; }
        public List<SolviZa.GeoPoint> RightImgFootPrintCorners { get; set; }
        public SolviZa.GeoPoint RightImgFootprintCenter { get; set; }
        public List<SolviZa.GeoPoint> LeftImgFootPrintCorners { get; set; }
        public SolviZa.GeoPoint LeftImgFootprintCenter { get; set; }

        public FootPrintCalculator.CaptureVector CaptureVector { get; set; }
        public double GsdFromFootprint { get; set; }
        public double RightImgGsdFromFootprint { get; set; }
        public double LeftImgGsdFromFootprint { get; set; }
        public FootprintEdges FootprintEdges { get; set; }
        public FootprintEdges RightImgFootprintEdges { get; set; }
        public FootprintEdges LeftImgFootprintEdges { get; set; }
        public bool IsInROI { get; set; }
        /// <summary>
        /// This flag starts true while every other flag starts false, so a new instance counts as
        /// position-OK until something clears it.
        /// </summary>
        public bool IsRequiredPositionOK { get; set; } = true;
        public bool IsDuplicate { get; set; }
        public bool IsDuplicateInWorkingSet { get; set; }
        public int DuplicateState { get; set; }
        public bool IsPositionApproved { get; set; }
        public bool IsCheckImageApproved { get; set; }
        public bool IsProcessed { get; set; }
        public bool InvalidatePreview { get; set; }
        public CameraOrientation Rotation { get; set; }
        public ThumbnailAdjustments ThumbnailAdjustments { get; set; }
        /// <summary>
        /// Tags, ProblemTags and ProcessJobIds start as empty lists, not null.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();
        public List<string> ProblemTags { get; set; } = new List<string>();
        public double Aperture { get; set; }
        public double ShutterSpeed { get; set; }
        public string SerializedConfigData { get; set; } = "";
        /// <summary>
        /// PreviewSetIds starts with one entry, "Original", rather than empty.
        /// </summary>
        public List<string> PreviewSetIds { get; set; } = new List<string>() { "Original" };
        public string FlightPlanName { get; set; } = "";
        public List<Guid> ProcessJobIds { get; set; } = new List<Guid>();
        /// <summary>
        /// Iso starts at int.MinValue, which no real ISO setting can be, rather than 0.
        /// </summary>
        public int Iso { get; set; } = int.MinValue;
        public string RotationInMetadata { get; set; } = "";
        public string LensName { get; set; } = "";
        public string FirmwareVersion { get; set; } = "";
        public string RightRotationInMetadata { get; set; } = "";
    }
}
