/*
 * Three small option sets choosing which outputs to produce for single-, dual- and triple-head
 * imagery. Each offers value equality over its flags, a ToString listing the flags that are set,
 * and a DeepCopy returning a new instance with the same flags; ProcessRecipe uses all three for
 * its comparison, text and copying.
 */
using System;
using System.Collections.Generic;

namespace iXProcess.Utils
{
    public class SingleHeadConfig : IEquatable<SingleHeadConfig>
    {
        public bool GenericRGB { get; set; }

        public bool CorrectedRGB { get; set; }

        /// <summary>
        /// Expects a non-null argument; the flags are compared directly.
        /// </summary>
        public bool Equals(SingleHeadConfig other)
        {
            return
                other.GenericRGB == GenericRGB &&
                other.CorrectedRGB == CorrectedRGB;
        }

        public override string ToString()
        {
            List<string> outputFiles = new List<string>();
            if (GenericRGB)
            {
                outputFiles.Add("GenericRGB");
            }

            if (CorrectedRGB)
            {
                outputFiles.Add("CorrectedRGB");
            }

            // Example: both flags set gives "[GenericRGB, CorrectedRGB]", and none set gives "[]".
            return $"[{string.Join(", ", outputFiles)}]";
        }

        public SingleHeadConfig DeepCopy()
        {
            return new SingleHeadConfig()
            {
                CorrectedRGB = this.CorrectedRGB, GenericRGB = this.GenericRGB
            };
        }
    }

    public class DualHeadConfig : IEquatable<DualHeadConfig>
    {
        public bool StitchedRGB { get; set; }

        public bool Equals(DualHeadConfig other)
        {
            return
                other.StitchedRGB == StitchedRGB;
        }

        public override string ToString()
        {
            // Gives "[StitchedRGB]" when set and "[]" otherwise, matching the bracketed form of
            // the other two configs.
            return $"[{(StitchedRGB ? "StitchedRGB" : "")}]";
        }

        public DualHeadConfig DeepCopy()
        {
            return new DualHeadConfig()
            {
                StitchedRGB = this.StitchedRGB
            };
        }
    }

    public class TripleHeadConfig : IEquatable<TripleHeadConfig>
    {
        public bool ThreeBand { get; set; }

        public bool FourBand { get; set; }

        public bool NDVI { get; set; }

        public bool Equals(TripleHeadConfig other)
        {
            return other.ThreeBand == ThreeBand &&
                   other.FourBand == FourBand &&
                   other.NDVI == NDVI;
        }

        public override string ToString()
        {
            List<string> outputFiles = new List<string>();
            if (ThreeBand)
            {
                outputFiles.Add("ThreeBand");
            }

            if (FourBand)
            {
                outputFiles.Add("FourBand");
            }

            if (NDVI)
            {
                outputFiles.Add("NDVI");
            }

            // Flags appear in the fixed order ThreeBand, FourBand, NDVI; FourBand and NDVI
            // together give "[FourBand, NDVI]".
            return $"[{string.Join(", ", outputFiles)}]";
        }

        public TripleHeadConfig DeepCopy()
        {
            return new TripleHeadConfig()
            {
                ThreeBand = this.ThreeBand,
                FourBand = this.FourBand,
                NDVI = this.NDVI
            };
        }
    }
}
