// Stand-in for the vendor raw camera-image SDK (P1.ImageSdk): the settings of one raw conversion,
// kept as set and serialised as JSON.
using System.Linq;
using System.Text.Json;

namespace P1.ImageSdk
{
    /// <summary>The limits and the neutral value of one conversion setting.</summary>
    public class ParameterRange
    {
        public ParameterRange(float minValue, float maxValue, float? defaultValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            DefaultValue = defaultValue;
        }

        public float MinValue { get; }
        public float MaxValue { get; }
        public float? DefaultValue { get; }
    }

    /// <summary>The clarity method number and its strength.</summary>
    public class ClaritySetting
    {
        public int Method { get; set; }
        public float Factor { get; set; }
    }

    public class ConvertConfig
    {
        // The stand-in's limits: exposure in stops, tone settings as signed fractions, levels and
        // amounts as fractions of full scale, curve points on the 0 to 255 scale the curves tool uses.
        public static ParameterRange ExposureRange { get; } = new(-4f, 4f, 0f);
        public static ParameterRange ContrastRange { get; } = new(-1f, 1f, 0f);
        public static ParameterRange BrightnessRange { get; } = new(-1f, 1f, 0f);
        public static ParameterRange SaturationRange { get; } = new(-1f, 1f, 0f);
        public static ParameterRange HighlightRecoveryRange { get; } = new(0f, 1f, 0f);
        public static ParameterRange ShadowRecoveryRange { get; } = new(0f, 1f, 0f);
        public static ParameterRange CurveInOutRange { get; } = new(0f, 255f, null);
        public static ParameterRange WhiteLevelRange { get; } = new(0f, 1f, 1f);
        public static ParameterRange MidtoneLevelRange { get; } = new(-1f, 1f, 0f);
        public static ParameterRange BlackLevelRange { get; } = new(0f, 1f, 0f);
        public static ParameterRange SharpeningAmountRange { get; } = new(0f, 10f, 0f);
        public static ParameterRange SharpeningRadiusRange { get; } = new(0f, 10f, 1f);
        public static ParameterRange SharpeningThresholdRange { get; } = new(0f, 1f, 0f);
        public static ParameterRange LuminanceNoiseReductionAmountRange { get; } = new(0f, 1f, 0f);
        public static ParameterRange ColorNoiseReductionAmountRange { get; } = new(0f, 1f, 0f);
        public static ParameterRange HaloSuppressionAmountRange { get; } = new(0f, 1f, 0f);
        public static ParameterRange ClarityFactorRange { get; } = new(-1f, 1f, 0f);

        public Rect Crop { get; set; }
        public float Gain { get; set; } = 1f;
        public double? OutputScaleFactor { get; set; }
        public int? OutputWidth { get; set; }
        public int? OutputHeight { get; set; }
        public OrientationMode Orientation { get; set; } = OrientationMode.Identity;
        public BitmapFormat OutputFormat { get; set; } = BitmapFormat.Bgr24;

        public Color BlackLevel { get; set; }
        public Color MidtoneLevel { get; set; }
        public Color WhiteLevel { get; set; } = new Color(1f, 1f, 1f);
        public Color WhiteBalanceGain { get; set; } = new Color(1f, 1f, 1f);
        public float Exposure { get; set; }
        public float Contrast { get; set; }
        public float Brightness { get; set; }
        public float Saturation { get; set; }
        public float HighlightRecovery { get; set; }
        public float ShadowRecovery { get; set; }
        public float SharpeningAmount { get; set; }
        public bool LightFalloffCorrectionEnabled { get; set; }
        public float SharpeningRadius { get; set; } = 1f;
        public float SharpeningThreshold { get; set; }
        public float ColorNoiseReductionAmount { get; set; }
        public float LuminanceNoiseReductionAmount { get; set; }
        public bool NoiseReductionSinglePixel { get; set; }
        public float HaloSuppressionAmount { get; set; }
        public WhiteBalanceMode WhiteBalanceMode { get; set; }
        public bool EnableLinearPath { get; set; }
        public DualExposureOutput DualExposureOutput { get; set; }
        public ClaritySetting Clarity { get; set; } = new();

        // Tone curves as points normalised 0 to 1; the two end points alone leave the tones as they are.
        public Point2D[] RGBCurve { get; set; } = IdentityCurve();
        public Point2D[] LumaCurve { get; set; } = IdentityCurve();
        public Point2D[] RedCurve { get; set; } = IdentityCurve();
        public Point2D[] GreenCurve { get; set; } = IdentityCurve();
        public Point2D[] BlueCurve { get; set; } = IdentityCurve();

        private static Point2D[] IdentityCurve() => new[] { new Point2D(0, 0), new Point2D(1, 1) };

        public void SetGain(float gain) => Gain = gain;
        public void SetBlackLevel(float red, float green, float blue) => BlackLevel = new Color(red, green, blue);
        public void SetMidtoneLevel(float red, float green, float blue) => MidtoneLevel = new Color(red, green, blue);
        public void SetWhiteLevel(float red, float green, float blue) => WhiteLevel = new Color(red, green, blue);
        public void SetEnableLinearPath(bool enabled) => EnableLinearPath = enabled;
        public void SetClarity(int method, float factor) => Clarity = new ClaritySetting { Method = method, Factor = factor };
        public void SetIccProfile(string fileName) => IccProfileFileName = fileName;
        public void SetFilmCurve(string fileName) => FilmCurveFileName = fileName;

        /// <summary>The whole frame again: no crop.</summary>
        public ConvertConfig ResetCrop()
        {
            Crop = new Rect();
            return this;
        }

        /// <summary>No output rule: the output has the crop's size.</summary>
        public ConvertConfig ResetOutputScaling()
        {
            (OutputScaleFactor, OutputWidth, OutputHeight) = (null, null, null);
            return this;
        }

        /// <summary>Two configs are equal when every setting is the same.</summary>
        public bool Compare(ConvertConfig other) => other != null && Serialize() == other.Serialize();

        /// <summary>
        /// The curve through the points (normalised 0 to 1, joined by straight lines, flat beyond the
        /// end points) sampled at 2^bits evenly spaced inputs from 0 to 1.
        /// </summary>
        public static double[] Discretize(Point2D[] points, int bits)
        {
            var sorted = points.OrderBy(p => p.x).ToArray();
            var result = new double[1 << bits];
            for (int i = 0; i < result.Length; i++)
            {
                double x = i / (double)(result.Length - 1);
                int k = 0;
                while (k < sorted.Length && sorted[k].x < x) k++;
                if (sorted.Length == 0) result[i] = x;
                else if (k == 0) result[i] = sorted[0].y;
                else if (k == sorted.Length) result[i] = sorted[^1].y;
                else
                {
                    var (a, b) = (sorted[k - 1], sorted[k]);
                    result[i] = a.y + (b.y - a.y) * (x - a.x) / (b.x - a.x);
                }
            }
            return result;
        }
        public bool GeometricCorrectionEnabled { get; set; }
        public GeometricCorrection GeometricCorrection { get; set; } = new();
        public bool GeometricCorrectionCompensationEnabled { get; set; }
        public GeometricCorrectionMethod GeometricCorrectionMethod { get; set; }
        public float GeometricCompensationPressure { get; set; }

        public void SetGeometricCorrectionEnabled(bool enabled) => GeometricCorrectionEnabled = enabled;
        public bool ChromaticAberrationCorrectionEnabled { get; set; }
        public string FilmCurveFileName { get; set; }
        public string IccProfileFileName { get; set; }
        /// <summary>The gain mask applied in conversion; "&lt;serial&gt;" names the camera's own mask.</summary>
        public string GainMaskFileName { get; set; }

        /// <summary>Gain polynomials c0 + c1 * u + c2 * u^2 over the normalised x, then y, position: x0, x1, x2, y0, y1, y2.</summary>
        public float[] PolynomialTransformNormalized { get; set; }
        public float[] PolynomialTransform { get; set; }
        public PolynomialTransformStage PolynomialTransformStage { get; set; }

        public void SetPolynomialTransformationNormalized_EndPipeline(float x0, float x1, float x2, float y0, float y1, float y2)
        {
            PolynomialTransformNormalized = new[] { x0, x1, x2, y0, y1, y2 };
            PolynomialTransformStage = PolynomialTransformStage.EndPipeline;
        }

        public void SetCrop(int x, int y, int width, int height) =>
            Crop = new Rect { X = x, Y = y, Width = width, Height = height };

        public void SetCrop(Rect crop) => Crop = crop;

        // One output rule at a time: scale, width or height.
        public void SetOutputScale(double scale) => (OutputScaleFactor, OutputWidth, OutputHeight) = (scale, null, null);
        public void SetOutputWidth(int width) => (OutputScaleFactor, OutputWidth, OutputHeight) = (null, width, null);
        public void SetOutputHeight(int height) => (OutputScaleFactor, OutputWidth, OutputHeight) = (null, null, height);

        public void SetOrientation(OrientationMode mode) => Orientation = mode;

        public void SetOutputFormat(BitmapFormat format) => OutputFormat = format;

        public ConvertConfig Clone()
        {
            var clone = (ConvertConfig)MemberwiseClone();
            clone.PolynomialTransformNormalized = (float[])PolynomialTransformNormalized?.Clone();
            clone.PolynomialTransform = (float[])PolynomialTransform?.Clone();
            clone.GeometricCorrection = GeometricCorrection?.Clone();
            clone.Clarity = new ClaritySetting { Method = Clarity.Method, Factor = Clarity.Factor };
            clone.RGBCurve = (Point2D[])RGBCurve?.Clone();
            clone.LumaCurve = (Point2D[])LumaCurve?.Clone();
            clone.RedCurve = (Point2D[])RedCurve?.Clone();
            clone.GreenCurve = (Point2D[])GreenCurve?.Clone();
            clone.BlueCurve = (Point2D[])BlueCurve?.Clone();
            return clone;
        }

        // Curve points keep their coordinates in fields.
        private static readonly JsonSerializerOptions JsonOptions = new() { IncludeFields = true };

        public string Serialize() => JsonSerializer.Serialize(this, JsonOptions);

        public static ConvertConfig Deserialize(string serialized) => JsonSerializer.Deserialize<ConvertConfig>(serialized, JsonOptions);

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
