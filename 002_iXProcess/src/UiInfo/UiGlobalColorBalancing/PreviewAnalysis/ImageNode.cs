/*
 * Represents one image in a flight-line layout. It holds links to its neighbours in the same line
 * and up to two links to each adjacent line. Each Connection records the luminosity on both of its
 * sides. The methods read those values from the side that belongs to this node or from the side
 * that belongs to the neighbour, so a connection can be shared by the two images it joins.
 */
using iXProcess.MapManagement.Overlaps;
using iXProcess.Project;
using System.Collections.Generic;
using System.Linq;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    class ImageNode : IImageNode
    {
        public ImageNode(ImageData imageData, IOverlapInfo overlapInfo, Preview preview)
        {
            ImageData = imageData;
            Preview = preview;
            OverlapInfo = overlapInfo;
        }

        public Preview Preview { get; private set; }

        /// <summary>
        /// Reads 0 when there is no preview.
        /// </summary>
        public double Luminosity => Preview == null ? 0 : Preview.Luminosity;

        public Connection? NextInLine { get; set; }
        public Connection? PreviousInLine { get; set; }

        public Connection? PreviousLine0 { get; set; }
        public Connection? PreviousLine1 { get; set; }
        public Connection? NextLine0 { get; set; }
        public Connection? NextLine1 { get; set; }

        /// <summary>
        /// Decides whether Front and Back map to the next or the previous connection in the line.
        /// </summary>
        public bool IsLineFlownBackwards { get; set; }

        public bool IsLeftSideNext { get; set; }

        /// <summary>
        /// Connection to the image next in the flight direction in the line
        /// </summary>
        public Connection? Front => IsLineFlownBackwards ? PreviousInLine : NextInLine;

        /// <summary>
        /// Connection to the image before in the flight direction in the line
        /// </summary>
        public Connection? Back => IsLineFlownBackwards ? NextInLine : PreviousInLine;

        /// <summary>
        /// This node's own luminosity in the overlap with the next image in the line. It falls back
        /// to the whole-image Luminosity when there is no next image.
        /// </summary>
        public double NextInLineOverlapLuminosity { 
            get {

                if (NextInLine == null)
                {
                    return Luminosity;
                } 
                else
                {
                    // This node is taken to be the right image whenever it is not the left one.
                    return NextInLine.LeftImage != this ? 
                        NextInLine.RightLuminosity : NextInLine.LeftLuminosity;
                }
            }
        }

        public double PreviousInLineOverlapLuminosity
        {
            get
            {
                if (PreviousInLine == null)
                {
                    return Luminosity;
                }
                else
                {
                    return PreviousInLine.LeftImage != this ?
                        PreviousInLine.RightLuminosity : PreviousInLine.LeftLuminosity;
                }
            }
        }

        /// <summary>
        /// Averages the luminosities found in up to two connections to the previous line. With
        /// getFromThis it reads this node's side, otherwise the neighbour's side. A value of 0,
        /// including a missing connection, is left out: 0.4 and 0 give 0.4, and two zeros give 0.
        /// </summary>
        public double PreviousLineLuminosity(bool getFromThis)
        {
            var array = new List<double>();
            
            double lum0;
            double lum1;

            if (getFromThis)
            {
                lum0 = GetThisLuminosity(PreviousLine0);
                lum1 = GetThisLuminosity(PreviousLine1);
            } else
            {
                lum0 = GetOtherLuminosity(PreviousLine0);
                lum1 = GetOtherLuminosity(PreviousLine1);

            }

            if (lum0 != 0)
            {
                array.Add(lum0);
            }

            if (lum1 != 0)
            {
                array.Add(lum1);
            }

            if (array.Count > 0)
            {
                return array.Average();
            }
             
            return 0;
        }

        /// <summary>
        /// Works like PreviousLineLuminosity but over the two connections to the next line.
        /// </summary>
        public double NextLineLuminosity(bool getFromThis)
        {
            var array = new List<double>();

            double lum0;
            double lum1;

            if (getFromThis)
            {
                lum0 = GetThisLuminosity(NextLine0);
                lum1 = GetThisLuminosity(NextLine1);
            }
            else
            {
                lum0 = GetOtherLuminosity(NextLine0);
                lum1 = GetOtherLuminosity(NextLine1);
            }

            if (lum0 != 0)
            {
                array.Add(lum0);
            }

            if (lum1 != 0)
            {
                array.Add(lum1);
            }

            if (array.Count > 0)
            {
                return array.Average();
            }

            return 0;
        }

        /// <summary>
        /// Returns the luminosity on this node's side of the connection, or the default when there
        /// is no connection.
        /// </summary>
        private double GetThisLuminosity(Connection? connection, double defaultLuminosity = 0)
        {
            if (connection == null)
            {
                return defaultLuminosity;
            } 
            else
            {
                return connection.LeftImage != this ?
                connection.RightLuminosity : connection.LeftLuminosity;
            }
        }

        /// <summary>
        /// Returns the luminosity on the neighbour's side. If this node is the right image, that is
        /// the left value; otherwise it is the right value.
        /// </summary>
        private double GetOtherLuminosity(Connection? connection, double defaultLuminosity = 0)
        {
            if (connection == null)
            {
                return defaultLuminosity;
            }
            else
            {
                return connection.RightImage != this ?
                    connection.RightLuminosity : connection.LeftLuminosity;
            }
        }

        public ImageData ImageData { get; }

        public IOverlapInfo OverlapInfo { get; }
    }
}
