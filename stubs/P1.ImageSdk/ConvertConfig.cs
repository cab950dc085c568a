// Stand-in for the vendor raw camera-image SDK (P1.ImageSdk): the settings of one raw conversion.
namespace P1.ImageSdk
{
    public partial class ConvertConfig
    {
        public Rect Crop { get; set; }
        public float Gain { get; set; } = 1f;
        public double? OutputScaleFactor { get; private set; }
        public int? OutputWidth { get; private set; }
        public int? OutputHeight { get; private set; }
        public OrientationMode Orientation { get; private set; } = OrientationMode.Identity;

        /// <summary>Light fall-off polynomial over x / width of the image, lowest power first; null for none.</summary>
        public double[] PolynomialCoefficients { get; set; }

        public void SetCrop(int x, int y, int width, int height) =>
            Crop = new Rect { X = x, Y = y, Width = width, Height = height };

        // One output rule at a time: scale, width or height.
        public void SetOutputScale(double scale) => (OutputScaleFactor, OutputWidth, OutputHeight) = (scale, null, null);
        public void SetOutputWidth(int width) => (OutputScaleFactor, OutputWidth, OutputHeight) = (null, width, null);
        public void SetOutputHeight(int height) => (OutputScaleFactor, OutputWidth, OutputHeight) = (null, null, height);

        public void SetOrientation(OrientationMode mode) => Orientation = mode;

        public ConvertConfig Clone()
        {
            var clone = (ConvertConfig)MemberwiseClone();
            clone.PolynomialCoefficients = (double[])PolynomialCoefficients?.Clone();
            return clone;
        }

        /// <summary>Output size: the crop scaled by the output rule (the crop itself when none is set).</summary>
        public (int Width, int Height) GetOutputSize()
        {
            if (OutputScaleFactor is double scale)
                return ((int)(Crop.Width * scale), (int)(Crop.Height * scale));
            if (OutputWidth is int width)
                return (width, Crop.Width == 0 ? 0 : (int)((long)Crop.Height * width / Crop.Width));
            if (OutputHeight is int height)
                return (Crop.Height == 0 ? 0 : (int)((long)Crop.Width * height / Crop.Height), height);
            return (Crop.Width, Crop.Height);
        }
    }
}
