using System;
using P1.ImageSdk;

namespace ImageEngine.Contract
{
    /// <summary>Helpers for the two halves of a compound image.</summary>
    public static class Utils
    {
        /// <summary>
        /// Gains that bring the average luma of both halves' overlap to their mean. Without a luma
        /// for both, the gains stay neutral.
        /// </summary>
        public static (float, float) CalculateGain(int leftLuma, int rightLuma)
        {
            if (leftLuma <= 0 || rightLuma <= 0) return (1f, 1f);
            var mean = (leftLuma + rightLuma) / 2f;
            return (mean / leftLuma, mean / rightLuma);
        }

        /// <summary>
        /// Splits the compound gain polynomial (over the normalised x of the compound) into one
        /// polynomial per half, each over the normalised x of its half; the y polynomial stays. The
        /// halves are equally wide and share the overlap: the left starts at 0, the right ends at
        /// the compound width.
        /// </summary>
        public static void SplitPolynomial(ConvertConfig compound, ref ConvertConfig left, ref ConvertConfig right,
                                           float overlap, float width)
        {
            var coefficients = compound.PolynomialTransformNormalized;
            if (coefficients == null || width <= 0) return;

            var halfShare = (width + overlap) / 2 / width;
            if (left != null) SetHalf(left, compound, 0, halfShare);
            if (right != null) SetHalf(right, compound, 1 - halfShare, halfShare);
        }

        // x0..x2 become the coefficients of p(offset + scale * t) in t.
        private static void SetHalf(ConvertConfig half, ConvertConfig compound, double offset, double scale)
        {
            var c = compound.PolynomialTransformNormalized;
            half.SetPolynomialTransformationNormalized_EndPipeline(
                (float)(c[0] + c[1] * offset + c[2] * offset * offset),
                (float)((c[1] + 2 * c[2] * offset) * scale),
                (float)(c[2] * scale * scale),
                c[3], c[4], c[5]);
        }
    }
}
