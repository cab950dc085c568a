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
        /// Splits the compound light fall-off polynomial (over x / width of the compound) into one
        /// polynomial per half, each over x / width of its half. The halves are equally wide and
        /// share the overlap: the left starts at 0, the right ends at the compound width.
        /// </summary>
        public static void SplitPolynomial(ConvertConfig compound, ref ConvertConfig left, ref ConvertConfig right,
                                           float overlap, float width)
        {
            var coefficients = compound.PolynomialCoefficients;
            if (coefficients == null || width <= 0) return;

            var halfShare = (width + overlap) / 2 / width;
            if (left != null) left.PolynomialCoefficients = Substitute(coefficients, 0, halfShare);
            if (right != null) right.PolynomialCoefficients = Substitute(coefficients, 1 - halfShare, halfShare);
        }

        // Coefficients of p(offset + scale * t) in t.
        private static double[] Substitute(double[] coefficients, double offset, double scale)
        {
            var result = new double[coefficients.Length];
            for (var k = 0; k < coefficients.Length; k++)
            {
                double binomial = 1;
                for (var j = 0; j <= k; j++)
                {
                    result[j] += coefficients[k] * binomial * Math.Pow(offset, k - j) * Math.Pow(scale, j);
                    binomial = binomial * (k - j) / (j + 1);
                }
            }
            return result;
        }
    }
}
