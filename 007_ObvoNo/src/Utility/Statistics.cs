/*
 * Static helpers that compare number sequences: mode, median, mean absolute error, root mean
 * square error, mean difference and Pearson correlation. The paired metrics log a warning and
 * return NaN when the lengths differ. CalculateSBI splits each sequence into runs of rising and
 * falling steps with GetRunLengths. It then compares the share of steps in each kind of run and
 * the spread of run lengths, and uses OrderSensitiveDiff to compare the run lengths position by
 * position. It folds these into one score where 1 means identical behavior.
 */
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvoNo.Utility
{
    internal static class Statistics
    {
        /// <summary>
        /// Keys are exact doubles, so 1.0 and 1.0000001 count separately. A value needs a strictly
        /// higher count to win, so on a tie the key enumerated first is kept. An empty list returns
        /// 0.
        /// </summary>
        public static double Mode(List<double> numbers)
        {
            // Grouping the numbers by their frequency
            Dictionary<double, int> frequency = new Dictionary<double, int>();

            foreach (var num in numbers)
            {
                if (!frequency.ContainsKey(num))
                {
                    frequency[num] = 0;
                }
                frequency[num]++;
            }

            double mode = 0;
            int maxCount = 0;

            foreach (var pair in frequency)
            {
                if (pair.Value > maxCount)
                {
                    maxCount = pair.Value;
                    mode = pair.Key;
                }
            }

            return mode;
        }

        /// <summary>
        /// The list is not sorted here, so callers must pass sorted numbers. For [1,3,5,7], mid is
        /// 2 and the result is (3+5)/2 = 4. An empty list fails on index -1.
        /// </summary>
        public static double Median(List<double> numbers)
        {
            int mid = numbers.Count / 2;

            if (numbers.Count % 2 == 0)
            {
                return (numbers[mid - 1] + numbers[mid]) / 2;
            }
            else
            {
                return numbers[mid];
            }
        }

        /// <summary>
        /// For actual [1,2,3] and predicted [2,2,5], the result is (1+0+2)/3 = 1. Two empty lists
        /// give 0/0, which is NaN.
        /// </summary>
        public static double CalculateMAE(List<double> actual, List<double> predicted)
        {
            if (actual.Count != predicted.Count)
            {
                Logger.LogWarning("CalculateMAE: Input lists must have the same length");
                return double.NaN;
            }

            int numStates = actual.Count;
            double sumAbsDistance = 0;

            for (int i =0; i < numStates; i++)
            {
                sumAbsDistance += Math.Abs(actual[i] - predicted[i]);
            }

            return sumAbsDistance / numStates;
        }

        /// <summary>
        /// The same example gives sqrt((1+0+4)/3), about 1.29. Two empty lists give NaN.
        /// </summary>
        public static double CalculateRMSE(List<double> actual, List<double> predicted)
        {
            if (actual.Count != predicted.Count)
            {
                Logger.LogWarning("CalculateRMSE: Input lists must have the same length");
                return double.NaN;
            }

            int numStates = actual.Count;
            double sumSqrDistance = 0;

            for (int i = 0; i < numStates; i++)
            {
                double diff = actual[i] - predicted[i];
                sumSqrDistance += diff * diff;
            }

            return Math.Sqrt(sumSqrDistance / numStates);
        }

        /// <summary>
        /// Averages seq2 minus seq1, so a positive result means seq2 runs higher. Empty lists make
        /// Average throw.
        /// </summary>
        public static double CalculateBias(List<double> seq1, List<double> seq2)
        {
            if (seq1.Count != seq2.Count)
            {
                Logger.LogWarning("CalculateBias: Input lists must have the same length");
                return double.NaN;
            }

            return seq2.Zip(seq1, (c2, c1) => (c2 - c1)).Average();
        }

        /// <summary>
        /// Uses the single-pass sum formula. For x [1,2,3] and y [2,4,6], the numerator is 84 - 72
        /// = 12 and the denominator is sqrt(6*24) = 12, so the result is 1. A constant list makes
        /// the denominator 0, giving NaN or an unstable value.
        /// </summary>
        public static double CalculatePCC(List<double> x, List<double> y)
        {
            int n = x.Count;
            if (n != y.Count)
            {
                Logger.LogWarning("CalculatePCC: Input lists must have the same length");
                return double.NaN;
            }

            double sumXY = 0.0;
            double sumXX = 0.0;
            double sumYY = 0.0;
            double sumX = 0.0;
            double sumY = 0.0;

            for (int i = 0; i < n; i++)
            {
                sumXY += x[i] * y[i];
                sumXX += x[i] * x[i];
                sumYY += y[i] * y[i];
                sumX += x[i];
                sumY += y[i];
            }

            return (n * sumXY - sumX * sumY) / Math.Sqrt((n * sumXX - sumX * sumX) * (n * sumYY - sumY * sumY));
        }

        /// <summary>
        /// If either sequence has fewer than two elements, the result is 1.0. The proportion
        /// differences lie between 0 and 1, but the coefficient-of-variation differences can exceed
        /// 1, so the score can drop below 0.
        /// </summary>
        public static double CalculateSBI(IEnumerable<double> seq1, IEnumerable<double> seq2)
        {
            double[] x = seq1.ToArray();
            double[] y = seq2.ToArray();

            if (x.Length < 2 || y.Length < 2) return 1.0;

            var (posRunsA, negRunsA) = GetRunLengths(x);
            var (posRunsB, negRunsB) = GetRunLengths(y);

            int totalStepsA = x.Length - 1;
            int totalStepsB = y.Length - 1;

            // Share of steps that fall in rising or falling runs. For [1,2,3,2], the runs are
            // rising [2] and falling [1] over 3 steps, giving 2/3 and 1/3. Leading flat steps join
            // no run, so the two shares can sum to less than 1.
            double pA_pos = Proportion(posRunsA, totalStepsA);
            double pA_neg = Proportion(negRunsA, totalStepsA);
            double pB_pos = Proportion(posRunsB, totalStepsB);
            double pB_neg = Proportion(negRunsB, totalStepsB);

            // cvA and cvC come from the rising runs of each sequence, and cvB and cvD from the
            // falling runs.
            var (_, cvA) = AvgAndCv(posRunsA);
            var (_, cvB) = AvgAndCv(negRunsA);
            var (_, cvC) = AvgAndCv(posRunsB);
            var (_, cvD) = AvgAndCv(negRunsB);

            // All rising lengths come first, then the falling lengths negated. Positions therefore
            // pair rising runs with rising runs rather than following the original interleaving.
            var combinedA =
                posRunsA.Select(v => v)
                .Concat(negRunsA.Select(v => -v))
                .ToList();

            var combinedB =
                posRunsB.Select(v => v)
                .Concat(negRunsB.Select(v => -v))
                .ToList();

            // For [1,2,3,2] the combined runs are [2,-1], and for [1,2,1,2] they are [1,1,-1]. The
            // absolute differences sum to 1+2+1 = 4 over a norm of 3+3, giving about 0.667.
            double orderSensitiveDiff = OrderSensitiveDiff(combinedA, combinedB); // Orders matter here

            double diff1 = Math.Abs(pA_pos - pB_pos);
            double diff2 = Math.Abs(pA_neg - pB_neg);
            double diff3 = Math.Abs(cvA - cvC);
            double diff4 = Math.Abs(cvB - cvD);
            // The weights sum to 8, and the run-order term carries half of the total.
            double weightedAverageX = (1 * diff1 + 1 * diff2 + 1 * diff3 + 1 * diff4 + 4 * orderSensitiveDiff) / 8.0;

            return 1.0 - weightedAverageX;
        }
        /// <summary>
        /// A flat step (sign 0) extends the current run, so [1,2,2,1] gives rising [2] and falling
        /// [1]. Flat steps before the first change have curSign 0, so they end up in neither list.
        /// </summary>
        private static (List<double> pos, List<double> neg) GetRunLengths(double[] seq)
        {
            List<double> pos = new List<double>();
            List<double> neg = new List<double>();

            if (seq.Length < 2)
            {
                return (pos, neg);
            }

            double cur = 0.0;
            int curSign = 0;


            for (int i = 1; i < seq.Length; ++i)
            {
                int sign = Math.Sign(seq[i] - seq[i - 1]);
                if (sign == 0) sign = curSign; // Rule 1
                if (sign == curSign)
                {
                    cur += 1;
                }
                else // not same sign
                {
                    // finish previous run
                    if (curSign == 1)
                    {
                        pos.Add(cur);
                    }
                    else if (curSign == -1)
                    {
                        neg.Add(cur);
                    }

                    // The new run starts with the step that broke the old one, so its length
                    // begins at 1.
                    curSign = sign;
                    cur = 1.0;
                }
            }

            // final run
            if (curSign == 1)
            {
                // A run closes only on a sign change, so the last one is added here. If every step
                // was flat, curSign stays 0 and both lists stay empty.
                pos.Add(cur);
            }
            else if (curSign == -1)
            {
                neg.Add(cur);
            }

            return (pos, neg);
        }

        // two-run („as is“ and „inverse“) approach for runs:
        private static double Proportion(IEnumerable<double> runs, int totalSteps)
        {
            // With no steps, the result is 0 instead of a division by zero.
            return totalSteps == 0 ? 0.0 : runs.Sum() / totalSteps;
        }

        private static (double avg, double cv) AvgAndCv(IEnumerable<double> runs)
        {
            if (!runs.Any()) return (0.0, 0.0);
            double avg = runs.Average();
            // Population standard deviation (divided by the count). For runs [1,3], avg is 2, std
            // is 1 and cv is 0.5. Run lengths are at least 1, so avg is never 0.
            double std = Math.Sqrt(runs.Select(v => Math.Pow((v - avg), 2)).Sum() / runs.Count());
            return (avg, std / avg);
        }

        /// <summary>
        /// Compares the runs position by position so that their order matters.
        /// Returns the sum of the absolute differences normalized by the sum of
        /// the absolute run lengths of both sequences, or 0 when both are empty.
        /// </summary>
        private static double OrderSensitiveDiff(List<double> runsA, List<double> runsB)
        {
            int maxLen = Math.Max(runsA.Count, runsB.Count);
            double sumDiff = 0;
            double sumA = 0;
            double sumB = 0;

            for (int i = 0; i < maxLen; i++)
            {
                // The shorter list is padded with 0, so each unmatched run adds its full length to
                // both sumDiff and the norm.
                double a = i < runsA.Count ? runsA[i] : 0;
                double b = i < runsB.Count ? runsB[i] : 0;

                sumDiff += Math.Abs(a - b);
                sumA += Math.Abs(a);
                sumB += Math.Abs(b);
            }

            double norm = sumA + sumB;
            // Because |a-b| <= |a|+|b| at each position, the result lies between 0 and 1.
            return norm != 0 ? sumDiff / norm : 0.0;
        }
    }
}
