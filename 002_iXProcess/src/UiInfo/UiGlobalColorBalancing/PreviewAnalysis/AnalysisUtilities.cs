namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    //===============================================================================================
    // Utilities for performing analysis on the previews.
    //===============================================================================================

    /// <summary>
    /// Collection of utilities for color balancing.
    /// </summary>
    internal class AnalysisUtilities
    {
        /// <summary>
        /// Given an overlap collect the luminosity values for the two overlapping images.
        /// The two images are stored inside the connection.
        /// </summary>
        /// <param name="isPasPana">Whether or not we are in Pas Pana mode.</param>
        /// <param name="previewList">The list of <see cref="Preview"/> items.</param>
        /// <param name="connection">The connection structure to analyse.</param>
        /// <param name="useMidTones">whether to use mid tones or full luminosity.</param>
        public static void AnalyzeConnection (bool isPasPana, Dictionary<String, Preview> previewList, Connection connection, bool useMidTones)
        {
            // A null connection is ignored, so no luminosity is written and the existing values
            // stay as they were.
            if (connection == null)
            {
                return;
            }

            if (isPasPana)
            {
                AnalysisUtilities.PasPanaAnalyzeConnection (previewList, connection, useMidTones);
            }
            else
            {
                AnalysisUtilities.StandardAnalyzeConnection (previewList, connection, useMidTones);
            }
        }

        /// <summary>
        /// Standard algorithm for calculating the luminosity overlaps.
        /// Is able to use "Mid Tones" luminosity or full luminosity.
        /// </summary>
        /// <param name="previewList">The list of <see cref="Preview"/> items.</param>
        /// <param name="connection">The connection to analyze.</param>
        /// <param name="useMidTones">Whether to use Mid Tone or Full Luminosity.</param>
        private static void StandardAnalyzeConnection (Dictionary<String, Preview> previewList, Connection connection, bool useMidTones)
        {
            Preview leftImage;
            // An image with no preview entry leaves its luminosity at the previous value, so a
            // stale or constructor value can survive on that side.
            if (previewList.TryGetValue (connection.LeftImage.ImageData.UniqueID, out leftImage))
            {
                leftImage.GetOverlapImage (connection.Overlap, out double fullIntensity, out double midtones);
                // Only one of the two measurements is kept; the other is discarded.
                connection.LeftLuminosity = useMidTones? midtones : fullIntensity;
            }

            Preview rightImage;
            if (previewList.TryGetValue (connection.RightImage.ImageData.UniqueID, out rightImage))
            {
                rightImage.GetOverlapImage (connection.Overlap, out double fullIntensity, out double midtones);
                connection.RightLuminosity = useMidTones ? midtones : fullIntensity;
            }
        }

        /// <summary>
        /// Algorithm for calculating the luminosity overlaps for PasPana.
        /// There are always 3 lines per mission, and the NadIr line never has an
        /// overlap, so it does not appear in the images list.
        /// What we need to do is take the two images on the "left" flank and sum their
        /// luminosity values, then the two images on the "right" flank and sum their
        /// luminosity values.
        /// When a specific overlap is calculated we need to know which of the lines is
        /// on the "outside" and should be added to the left flank luminosity and which
        /// is on the "inside" and should be added to the right flank luminosity.
        /// In theory we could have just stored this information right from the start rather
        /// than calculate it here.
        /// If we are calculating mid tones then we just sum up the mid tones.
        /// Is able to use "Mid Tones" luminosity or full luminosity.
        /// </summary>
        /// <param name="previewList">The list of <see cref="Preview"/> items.</param>
        /// <param name="connection">The connection to analyze.</param>
        /// <param name="useMidTones">Whether to use Mid Tone or Full Luminosity.</param>
        private static void PasPanaAnalyzeConnection (Dictionary<String, Preview> previewList, Connection connection, bool useMidTones)
        {
            // The PasPana lines are each a single "mission" in iXProcess.
            // The final output mosaic is a single project.
            // This means that 
            // when calculating two overlaps between each of the three missions
            // the two adjacent missions that overlap will be done first since
            // the overlap code always does the missions in the same order they
            // appear in the Project dictionary.
            //
            // For example A = ND-mission,  B = IL-Mission,  C = IR-Mission
            // The overlap code calculates:
            //           AAA-->BBB
            //           BBB-->AAA
            //           BBB-->CCC
            //           CCC-->BBB
            //
            //  Now each of the three Nadir lines has no overlaps so all the overlaps will 
            // be between the two end mimages (<A) and C->) and the two center images, (B--->) & <---B)
            // If A and B are adjacent lines then the first overlap calculated will be AAA-->BBB
            // and the second overlap calculated will be CCC-->BBB
            //
            // So when calculating the sum of the luminosity of the left side <A and B> and also the 
            // sum of the luminosity of <C and <B, we need to identify which two images belong
            // together first!
            //
            // We need to make sure that we identify the FromID and ToID correctly,
            // The FromId always refers to the side we are overlapping, and the ToId
            // refers to the correct side.  For example "C-->B" means that "C" must
            // be on the right, "B" is on the left.
            // However, each overlap is calculated over the full mission, where
            // the mission is all the images from the first one in the first line
            // to the last one in the last line.
            // Since we cannot guaranteee that we will
            // call this code in the same order that the overlaps were generated
            // (although in all likelihood this will not happen)
            // we must check to determine which image of the overlap we are
            // comparing to our connection and to invert the FromID and ToID
            // if they are swapped.



            String left;
            String right;
            // Both sums start at zero, so a side whose preview is missing ends as 0 rather than
            // keeping its old value, unlike the standard path.
            double leftLumens = 0;
            double rightLumens = 0;

            // Are we calculating the output of two adjacent missions,
            // or are we calculating the same output as it was generated?
            // We need to verify this so we can identify the two 
            // images on the left separately from the two images on the right.
            bool isReverseOrder;
            // Images on different lines are told apart by line number; on the same line only the
            // position in the line can tell them apart.
            bool linesMatch = (connection.LeftImage.ImageData.LineNo == connection.RightImage.ImageData.LineNo);
            if (!linesMatch)
            {
                // Reverse order means the overlap's from image is not the connection's left image,
                // so from and to must be swapped.
                isReverseOrder =
                    !(connection.Overlap.FromImage.LineNo == connection.LeftImage.ImageData.LineNo);
            }
            else
            {
                isReverseOrder =
                    !(connection.Overlap.FromImage.NoInLine == connection.LeftImage.ImageData.NoInLine);
            }

            // assign the image ids based on the correct connection order.
            if (! isReverseOrder)
            {
                // In the stored order the from id is the left side and the to id the right side.
                left = connection.Overlap.FromImageId;
                right = connection.Overlap.ToImageId;
            }
            else
            {
                left = connection.Overlap.ToImageId;
                right = connection.Overlap.FromImageId;
            }

            // Get the luminosities of the two images and sum them up.
            Preview leftImage;
            if (previewList.TryGetValue (left, out leftImage))
            {
                leftImage.GetOverlapImage (connection.Overlap, out double fullIntensity, out double midtones);
                // Each call adds one image's value, so the result is a single value per side and
                // the += only matters if more terms are added.
                leftLumens += useMidTones? midtones : fullIntensity; 
            }

            Preview rightImage;
            if (previewList.TryGetValue (right, out rightImage))
            {
                rightImage.GetOverlapImage (connection.Overlap, out double fullIntensity, out double midtones);
                rightLumens += useMidTones ? midtones : fullIntensity; 
            }

            // set the sums in the connection.
            connection.LeftLuminosity = leftLumens;
            // Both sides are always overwritten here, even when a preview lookup failed.
            connection.RightLuminosity = rightLumens;
        }
    }
}
