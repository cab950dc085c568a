/*
 * Carries per-image metadata as a mutable struct. The first constructor fills the id, original
 * time, canvas size, XMP packet and serials from an SDK raw image and leaves every other value at
 * its default. The second copies a master's metadata and overrides size, orientation and system
 * serial for a compound image.
 */
using System;
using P1.ImageSdk;

namespace ImageEngine.Contract
{
    /// <summary>
    /// Metadata of an image: serials, times, position and attitude, sensor and lens values. Values
    /// the SDK does not give stay at their defaults.
    /// </summary>
    public struct ImageMetadata
    {
        /// <summary>
        /// Calling this() zeroes every field first, so values not set below stay null or zero. The
        /// canvas size comes from a default ConvertConfig, and the active size starts equal to it.
        /// </summary>
        public ImageMetadata(P1.ImageSdk.RawImage nativeImage) : this()
        {
            // The id and original time are read without a TagExists check, unlike the XMP packet
            // and serial below.
            UniqueId = nativeImage.GetTag(TagId.ImageUniqueId).StringValue;
            DateTimeOriginal = nativeImage.GetTag(TagId.DateTimeOriginal).StringValue;
            (Width, Height) = nativeImage.GetCanvasDimensions(new ConvertConfig());
            (ImageActiveWidth, ImageActiveHeight) = (Width, Height);
            if (nativeImage.TagExists(TagId.XmpPacket))
                Xmp = nativeImage.GetTag(TagId.XmpPacket).StringValue;
            // The system serial is read only when an XMP packet exists and contains the multihead
            // tag; otherwise it stays null.
            if (nativeImage.TagExists(TagId.SerialNumber))
                CameraSerialNo = nativeImage.GetTag(TagId.SerialNumber).StringValue;
            // A compound image's half carries its system serial in the XMP packet.
            if (Xmp != null && Xmp.Contains("<multiheadcamera:SystemSerialNumber>", StringComparison.InvariantCulture))
                SystemSerialNumber = CompoundImage.GetSystemSerialFromXmp(Xmp);
        }

        /// <summary>Metadata of a compound image: the master's, with the compound size, rotation and system serial.</summary>
        public ImageMetadata(ImageMetadata master, int width, int height, RawRotationAngle orientation, string systemSerial)
        {
            // Assigning this copies all of the master's values, including its XMP, active size and
            // camera serial, before the compound values replace size, orientation and system
            // serial.
            this = master;
            Width = width;
            Height = height;
            Orientation = orientation;
            SystemSerialNumber = systemSerial;
        }

        public string UniqueId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public RawRotationAngle Orientation { get; set; }
        public string Xmp { get; set; }
        public int ImageActiveWidth { get; set; }
        public int ImageActiveHeight { get; set; }
        public double PixelSizeUm { get; set; }
        public double SensorWidthMm { get; set; }
        public double SensorHeightMm { get; set; }

        public string CameraSerialNo { get; set; }
        public string SystemSerialNumber { get; set; }
        public uint SensorUnitNumber { get; set; }
        public string Model { get; set; }
        public string Lens { get; set; }
        public string Firmware { get; set; }
        public string ColorType { get; set; }

        public DateTime GpsTimeStampUTC { get; set; }
        public string DateTimeOriginal { get; set; }
        public ulong CaptureTimeStamp { get; set; }
        public uint CaptureNumber { get; set; }
        public uint GpsEventId { get; set; }

        public double ShutterSpeed { get; set; }
        public int Iso { get; set; }
        public double Aperture { get; set; }
        public double FocalLength { get; set; }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Yaw { get; set; }
        public double Pitch { get; set; }
        public double Roll { get; set; }
    }
}
