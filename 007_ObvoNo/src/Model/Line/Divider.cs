/*
 * Splits a double division into a whole-number quotient truncated toward zero and the remainder
 * left over. For example, (7.5, 2) gives (3, 1.5), and (-7.5, 2) gives (-3, -1.5).
 */
using System;

namespace ObvoNo.Model.Line
{
    public static class Divider
    {
        public static Tuple<int, double> DivRem(double left, double right)
        {
            if (right == 0)
            {
                throw new DivideByZeroException("The divisor (right) cannot be zero.");
            }

            int quotient = (int)(left / right);
            double remainder = left - (quotient * right);

            // Return the results as a tuple: quotient and remainder
            return Tuple.Create(quotient, remainder);
        }
    }
}
