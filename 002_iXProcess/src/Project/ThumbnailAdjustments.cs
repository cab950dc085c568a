/*
 * Carries per-image thumbnail adjustments: a gain, optional X and Y coefficient arrays and an
 * optional levels matrix, each paired with a Has flag recording whether it was supplied. The
 * setters accept only correctly shaped arrays, so a set flag marks a value a consumer can use;
 * JSON reading and writing go through ThumbnailAdjustmentsJsonConverter.
 */
using System.Text.Json.Serialization;
using iXProcess.JsonConverters;

namespace iXProcess.Project
{
    [JsonConverter(typeof(ThumbnailAdjustmentsJsonConverter))]
    class ThumbnailAdjustments
    {
        /// <summary>
        /// Gain always counts as present, and the coefficient flags follow nullness without a
        /// length check, while levels pass through the property setter so only a 3x3 matrix is
        /// kept.
        /// </summary>
        public ThumbnailAdjustments(ulong imageId, double gain, double[] coefficientsX = null, double[] coefficientsY = null, float[,] levels = null)
        {
            this._imageId = imageId;
            this._gain = gain;
            this._coefficientsX = coefficientsX;
            this._coefficientsY = coefficientsY;
            this._hasGain = true;
            this._hasCoefficientsX = coefficientsX != null;
            this._hasCoefficientsY = coefficientsY != null;
            
            this.Levels = levels;
        }

        public ulong ImageId { get { return this._imageId; } }
        private ulong _imageId;

        public double Gain
        {
            get
            {
                return this._gain; 
            }
            set
            {
                this._gain = value;
                _hasGain = true;
            }
        }
        /// <summary>
        /// The initial 1.0 is replaced by the constructor's gain argument in every instance.
        /// </summary>
        private double _gain = 1.0;

        public double[] CoefficientsX
        {
            get
            {
                return this._coefficientsX;
            }
            set
            {
                // Arrays of any other length are ignored, leaving the previous array and flag
                // unchanged; no setter clears this flag once set.
                if (value.Length == 3)
                {
                    this._coefficientsX = value;
                    this._hasCoefficientsX = true;
                }
            }
        }
        private double[] _coefficientsX;

        public double[] CoefficientsY
        {
            get
            {
                return this._coefficientsY;
            }
            set
            {
                if (value.Length == 3)
                {
                    this._coefficientsY = value;
                    this._hasCoefficientsY = true;
                }
            }
        }
        private double[] _coefficientsY;

        public float[,] Levels
        {
            get
            {
                return this._levels;
            }
            set
            {
                // Null is the only way to clear levels; a non-null matrix of another shape is
                // ignored and the previous value kept.
                if (value == null)
                {
                    this._levels = null;
                    this._hasLevels = false;
                }
                else
                {
                    if (value.GetLength(0) == 3 && value.GetLength(1) == 3)
                    {
                        this._levels = value;
                        this._hasLevels = true;
                    }
                }
            }
        }
        private float[,] _levels;

        public bool HasGain { get { return this._hasGain; } }
        public bool HasCoefficientsX { get { return this._hasCoefficientsX; } }
        public bool HasCoefficientsY { get { return this._hasCoefficientsY; } }
        public bool HasLevels { get { return this._hasLevels; } }

        private bool _hasGain;
        private bool _hasCoefficientsX;
        private bool _hasCoefficientsY;
        private bool _hasLevels;
    }
}
