/*
 * Holds base lines and the capture lines generated from them, then rearranges the capture lines
 * into test patterns. CreateCaptureLinesFromBaseLines must run first, since every other operation
 * works on CaptureLines, which start empty. Reversing alternate lines flips point order while
 * timestamps keep their positions. The slice operations move line number, marker and points
 * between positions, swapping two separate slices or rotating a region when they overlap. Moves
 * change the contents of the existing CaptureLine and BaseLine objects, not the list order, so
 * each Reversed flag stays with its position.
 */
using System.Diagnostics;

namespace ObvoNo.Model.Geo {

    public class LinePattern {
            public List<BaseLine> BaseLines { get; private set; }
            public Point2D ZoneBoxMin { get; private set; }
            public Point2D ZoneBoxMax { get; private set; }
            public List<CaptureLine> CaptureLines { get; private set; } // Additional list for generated points


        public LinePattern(List<BaseLine> baseLines, Point2D zoneBoxMin, Point2D zoneBoxMax) {
                // ToList gives this pattern its own list, so later changes to the caller's list do
                // not reach it; the BaseLine objects themselves are shared.
                BaseLines = baseLines.ToList();
                ZoneBoxMin = zoneBoxMin;
                ZoneBoxMax = zoneBoxMax;
            CaptureLines = new List<CaptureLine>();
            }

            /// <summary>
            /// Each line starts at the previous line's last timestamp plus a gap of deltaTimeSecs ×
            /// 100, so with 0.5 the next line begins 50 s after the previous one ends. Earlier
            /// capture lines are discarded first, and Last() throws if a created line has no
            /// points.
            /// </summary>
            public void CreateCaptureLinesFromBaseLines(int numPoints, double startTimeSecs, double deltaTimeSecs) {
                CaptureLines.Clear();

                // Time gap between the end of one CaptureLine and the start of the next
                var timeExtentPerLineInSecs = deltaTimeSecs * 100;

                // Iterate through BaseLines and create CaptureLine instances
                foreach (var baseLine in BaseLines) {
                // Create a new CaptureLine starting at the current startTimeSecs
                CaptureLines.Add(new CaptureLine(baseLine, numPoints, startTimeSecs, deltaTimeSecs));

                    // Update startTimeSecs past the end timestamp of the current CaptureLine
                    startTimeSecs = CaptureLines.Last().CapturePoints.Last().TimestampSecs + timeExtentPerLineInSecs;
                }
            }

            // every other line is flagged as reversed and point timestamps are swapped
            public void ReverseAlternatingLinesAndReMapTimestamps(bool reverseEvenNotOddIndices) {
            for (int index = 0; index < CaptureLines.Count; index++) {
                CaptureLine captureLine = CaptureLines[index];
                if (reverseEvenNotOddIndices ? index % 2 == 0 : index % 2 != 0) {
                    captureLine.Reversed = true;

                    if (captureLine.CapturePoints == null || captureLine.CapturePoints.Count <= 1) {
                        return;
                    }

                    // Timestamps are saved in list order before the reversal and then reassigned
                    // by position, so times stay ascending while the points swap: A@0, B@1, C@2
                    // becomes C@0, B@1, A@2, renumbered 1 to 3.
                    int count = captureLine.CapturePoints.Count;
                    double[] timestamps = new double[count];
                    for (int i = 0; i < count; i++) {
                        timestamps[i] = captureLine.CapturePoints[i].TimestampSecs;
                    }

                    captureLine.CapturePoints.Reverse();
                    for (int j = 0; j < count; j++) {
                        CapturePoint capturePoint = captureLine.CapturePoints[j];
                        capturePoint.NumberInLine = j + 1;
                        capturePoint.TimestampSecs = timestamps[j];
                    }

                    if (captureLine.Reversed) {
                        captureLine.BaseLine.Marker = TextUtility.FlipCharCase(captureLine.BaseLine.Marker);
                    }
                }
                else {
                    captureLine.Reversed = false;
                }
            }
            }

        /// <summary>
        /// Draws a slice length and two independent start positions that keep both ranges inside
        /// the first Count - 1 lines. With 9 lines, maxSliceSize is 8, halfMax is 4 and sliceCount
        /// is 2 to 4. For 3, the wiggle room is 5, so each start is 0 to 5 and a slice ends by
        /// index 7. The two ranges may overlap.
        /// </summary>
        public (int sliceStartIndex, int sliceCount, int destinationStartIndex) GenerateSliceData(Random rand) {
            int maxSliceSize = CaptureLines.Count - 1;
            int halfMax = Math.Max(maxSliceSize / 2, 2);
            int sliceCount = rand.Next(2, halfMax + 1); // Start from at least 2

            int wiggleRoom = maxSliceSize - sliceCount;
            int sliceStartIndex = rand.Next(0, wiggleRoom + 1);
            int destinationStartIndex = rand.Next(0, wiggleRoom + 1);

            return (sliceStartIndex, sliceCount, destinationStartIndex);
        }


        public void ShuffleLineAssignments(int sliceStartIndex, int sliceCount, bool reverseSliceAssignments, int destinationStartIndex) {
            bool isValidRequest = false;
            // isValidRequest becomes true when the count is not positive or either range leaves
            // CaptureLines; the method then traces a message and returns with nothing changed.
            if (sliceCount <= 0)
                isValidRequest = true;
            else if (sliceStartIndex < 0 || sliceStartIndex + sliceCount > CaptureLines.Count)
                isValidRequest = true;
            else if (destinationStartIndex < 0 || destinationStartIndex + sliceCount > CaptureLines.Count)
                isValidRequest |= true;

            if (isValidRequest) {
                Trace.WriteLine("Cannot ShuffleLineAssignments due to bad params!");
                return;
            }

        // after determining it's a valid request...
            if (Overlaps(sliceStartIndex, sliceCount, destinationStartIndex)) {
                RotateOverlappingSlice(sliceStartIndex, sliceCount, reverseSliceAssignments, destinationStartIndex);
                return;
            }


            // Temporary storage for the current and destination slice data
            var currentSliceData = new List<(int, char, List<CapturePoint>)>(sliceCount);
            // Both slices, point lists included, are copied before any write, so each pass reads
            // original data. With lines a–f, start 0, count 2, destination 4 and reversal on,
            // positions 4 and 5 get b and a and positions 0 and 1 get e and f, giving e,f,c,d,b,a.
            // The displaced slice returns in its own order.
            var destinationSliceData = new List<(int, char, List<CapturePoint>)>(sliceCount);

            // Store current and destination slice data
            for (var i = 0; i < sliceCount; i++) {
                var sourceIndex = sliceStartIndex + i;
                var destinationIndex = destinationStartIndex + i;

                var currentData = CaptureLines[sourceIndex];
                currentSliceData.Add((currentData.BaseLine.Number, currentData.BaseLine.Marker, currentData.CapturePoints.ToList()));

                var destData = CaptureLines[destinationIndex];
                destinationSliceData.Add((destData.BaseLine.Number, destData.BaseLine.Marker, destData.CapturePoints.ToList()));
            }

            // Shuffle the line assignments
            for (var i = 0; i < sliceCount; i++) {
                var targetIndex = destinationStartIndex + i;
                var sourceIndex = reverseSliceAssignments ? (sliceCount - 1 - i) : i;

                var (number, marker, points) = currentSliceData[sourceIndex];
                CaptureLines[targetIndex].BaseLine.Number = number;
                CaptureLines[targetIndex].BaseLine.Marker = marker;
                CaptureLines[targetIndex].CapturePoints = points.ToList();
            }

            // Copy destination slice data back into the original positions
            for (var i = 0; i < sliceCount; i++) {
                var targetIndex = sliceStartIndex + i;
                var (number, marker, points) = destinationSliceData[i];
                CaptureLines[targetIndex].BaseLine.Number = number;
                CaptureLines[targetIndex].BaseLine.Marker = marker;
                CaptureLines[targetIndex].CapturePoints = points.ToList();
            }
        }

        /// <summary>
        /// Copies the whole region spanned by both ranges and rotates it by sliceStartIndex -
        /// destinationStartIndex, so the slice lands at the destination and the displaced lines
        /// wrap round into the gap. Indices must be in range and overlapping; adding
        /// totalRegionSize keeps the modulo operand non-negative only while the offset is smaller
        /// than the region.
        /// </summary>
        public void RotateOverlappingSlice(int sliceStartIndex, int sliceCount, bool reverseSliceAssignments, int destinationStartIndex) {
            // Calculate the region of overlap
            int minIndex = Math.Min(sliceStartIndex, destinationStartIndex);
            int maxIndex = Math.Max(sliceStartIndex + sliceCount, destinationStartIndex + sliceCount);
            int totalRegionSize = maxIndex - minIndex;

            // Temporary storage for the current slice data
            var tempSliceData = new List<(int, char, List<CapturePoint>)>(totalRegionSize);

            int rotationOffset;   
 
            // Store current slice data
            for (var i = 0; i < totalRegionSize; i++) {
                var sourceIndex = minIndex + i;
                var currentData = CaptureLines[sourceIndex];
                tempSliceData.Add((currentData.BaseLine.Number, currentData.BaseLine.Marker, currentData.CapturePoints.ToList()));
            }

            // Calculate the rotation offset
            rotationOffset = sliceStartIndex - destinationStartIndex;

            // Shuffle the line assignments within the overlapping region
            for (var i = 0; i < totalRegionSize; i++) {
                var targetIndex = minIndex + i;

                // With lines a–f, start 1, count 3 and destination 2, region indices 1–4 hold
                // b,c,d,e and the offset is -1, giving a,e,b,c,d,f. With reversal, the destination
                // range is filled from the slice back to front, giving a,e,d,c,b,f.
                var sourceIndex = (i + rotationOffset + totalRegionSize) % totalRegionSize;
                if (reverseSliceAssignments && targetIndex >= destinationStartIndex && targetIndex < destinationStartIndex + sliceCount)
                    sourceIndex = sliceStartIndex - minIndex + (sliceCount - 1 - (targetIndex - destinationStartIndex));

                var (number, marker, points) = tempSliceData[sourceIndex];
                CaptureLines[targetIndex].BaseLine.Number = number;
                CaptureLines[targetIndex].BaseLine.Marker = marker;
                CaptureLines[targetIndex].CapturePoints = points.ToList();
            }
        }

        /// <summary>
        /// Tests whether the half-open ranges [start, start+count) and [dest, dest+count)
        /// intersect. Adjacent ranges, such as start 1 and destination 4 with count 3, do not.
        /// </summary>
        private bool Overlaps(int sliceStartIndex, int sliceCount, int destinationStartIndex) {
            return sliceStartIndex < destinationStartIndex + sliceCount && destinationStartIndex < sliceStartIndex + sliceCount;
        }

        /// <summary>
        /// Writes each base line, its capture line and every point with its in-line number and its
        /// time to two decimals, under the given label.
        /// </summary>
        public void TraceCaptureLines(string txt) {
            Trace.WriteLine(txt + ":");
            foreach (var cl in this.CaptureLines) {
                Trace.WriteLine($"{cl.BaseLine}");
                Trace.WriteLine($"{cl}");

                foreach (var p in cl.CapturePoints) {
                    Trace.WriteLine($" P {p.NumberInLine} {p.TimestampSecs,5:F2}s: {p.Point}");
                }
            }
        }

    }
}
