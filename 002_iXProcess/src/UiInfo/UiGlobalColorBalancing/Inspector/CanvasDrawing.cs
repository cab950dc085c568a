/*
 * Draws graphs and labels onto WPF canvases and prepares numeric series for them. Reduce and
 * SmoothArray turn a series into a shorter averaged one or a box-smoothed one. DrawLine plots a
 * series scaled to the canvas height, while DrawStepGraph and DrawTrendGraph plot raw values as
 * pixel offsets above and below the canvas midline. DrawAxis removes every child of the canvas
 * before adding the midline, so it has to run before the other drawing calls on that canvas, which
 * only add shapes. Every drawing method reads ActualWidth and ActualHeight, so the canvas needs to
 * be laid out first for the graph to have a size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DalveRix.Logging;


namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
    internal static class CanvasDrawing
    {
        /// <summary>
        /// Shrinks data to reducedSize values by averaging consecutive groups; the first
        /// data.Length % reducedSize groups each take one extra element, so every element is used.
        /// Example: 10 values reduced to 3 gives groups of 4, 3 and 3 (indices 0–3, 4–6 and 7–9).
        /// </summary>
        public static double[] Reduce(double[] data, int reducedSize)
        {
            // An out-of-range size returns the input array itself, not a copy, and so does any
            // size for an empty array. Callers must not assume they get a new array back.
            if ((reducedSize < 1) || (reducedSize > data.Length))
            {
                Logger.LogWarning($"Cannot reduce array of size {data.Length} to {reducedSize}");
                return data;
            }

            var reducedData = new double[reducedSize];

            // how many elements at least per group
            var minElementsPerGroup = data.Length / reducedSize;
            // elements left after group division
            var elementsLeft = data.Length - (minElementsPerGroup * reducedSize);

            // Adding a reminder to each first group element
            var currentLimit = minElementsPerGroup;
            // The first group takes one leftover element here; the remaining leftovers are handed
            // out one per group as each group closes.
            if (elementsLeft > 0)
            {
                // spread the remaing elemtents among the first groups
                currentLimit += 1;
                elementsLeft -= 1;
            }


            var i = 0;
            var reducedIndex = 0;
            var count = 0;
            double sum = 0;

            // The group sizes add up to data.Length, so i meets currentLimit exactly reducedSize
            // times and reducedIndex never runs past the end of reducedData.
            while (i < data.Length)
            {
                sum += data[i];
                i += 1;
                count += 1;

                // If we reached the current limit, save the average and reset the group
                if (i == currentLimit)
                {
                    reducedData[reducedIndex] = sum / count;
                    reducedIndex += 1;

                    // Reset
                    count = 0;
                    sum = 0;

                    // Expand limit for next group
                    currentLimit += minElementsPerGroup;

                    // spread the remaing elemtents among the first groups
                    if (elementsLeft > 0)
                    {
                        currentLimit += 1;
                        elementsLeft -= 1;
                    }
                }
            }

            return reducedData;
        }

        /// <summary>
        /// Draws the data scaled so that maxValue reaches the top edge, with y clamped to the
        /// canvas height. The first point uses data[1], not data[0], so the start point and the
        /// first segment share the same value. Without a maxValue (0), the data's own maximum
        /// reaches the top edge.
        /// </summary>
        public static void DrawLine(this Canvas canvas, double[] data, Brush color, float maxValue = 0)
        {
            // Fewer than two values return without drawing, which also keeps the division by
            // data.Length - 1 below from dividing by zero.
            if (data.Length < 2)
            {
                return;
            }
            if (maxValue == 0)
                maxValue = (float)data.Max();
            var height = canvas.ActualHeight;

            // Spacing that puts the last value exactly at ActualWidth - 1. Example: width 101 with
            // 6 values gives 20 px, so data[1]..data[5] land at x = 20, 40, 60, 80 and 100, and
            // data[0] is never plotted.
            var widthOffset = (canvas.ActualWidth - 1) / (data.Length - 1);

            double widthCoordinates = 0;

            double yCoordinate = height - ((height * data[1]) / maxValue);


            if (yCoordinate < 0)
            {
                yCoordinate = 0;
            }

            var pathFigure = new PathFigure
            {
                StartPoint = new Point(0, yCoordinate) // Set the starting point of the path

            };

            var segments = new PathSegmentCollection();

            for (var i = 1; i < data.Length; i++)
            {
                var value = data[i];


                // Math.Min keeps rounding in the repeated additions from pushing the last point
                // past ActualWidth - 1.
                widthCoordinates = Math.Min(widthCoordinates + widthOffset, canvas.ActualWidth - 1);

                // Example: with height 100 and maxValue 50, a value of 25 lands at y = 50 and a
                // value of 50 at y = 0. Values above maxValue give a negative y and negative
                // values give a y beyond height, hence the two clamps.
                yCoordinate = height - ((height * value) / maxValue);

                if (yCoordinate > height)
                {
                    yCoordinate = height;
                }

                if (yCoordinate < 0)
                {
                    yCoordinate = 0;
                }

                if (yCoordinate <= height)
                {
                    segments.Add(new LineSegment { Point = new Point(widthCoordinates, yCoordinate) });
                }
            }

            // Extends the last level 2 px further right; when the points fill the width this ends
            // at x = ActualWidth + 1 (102 for width 101).
            segments.Add(new LineSegment { Point = new Point(widthCoordinates + 2, yCoordinate) });
            pathFigure.Segments = segments;

            var pathFigureCollection = new PathFigureCollection { pathFigure };
            var pathGeometry = new PathGeometry { Figures = pathFigureCollection };

            var path = new Path
            {
                Stroke = color,
                StrokeThickness = 1, // Set the line thickness

                Data = pathGeometry
            };

            canvas.Children.Add(path);
        }

        /// <summary>
        /// Centred moving average of width boxSize. Samples outside the array repeat the nearest
        /// end value, so the output keeps the input length; with boxSize 3, result[0] = (data[0] +
        /// data[0] + data[1]) / 3. A boxSize of 0 yields all zeros because the kernel is empty.
        /// </summary>
        public static double[] SmoothArray(this double[] data, int boxSize)
        {
            // Create a simple average weight kernel fo the given box size
            var kernel = Enumerable.Repeat(1.0 / boxSize, boxSize).ToArray();
            var result = new double[data.Length];

            // Apply kernel using convolution
            // And take to account the correct values at the seams
            for (var i = 0; i < data.Length; i++)
            {
                double sum = 0;
                for (var j = 0; j < boxSize; j++)
                {
                    // Offsets run from -(boxSize / 2) upward: -1, 0, 1 for boxSize 3. An even size
                    // takes one more sample before i than after, e.g. i-2..i+1 for boxSize 4.
                    var idx = i + j - (boxSize / 2);
                    // Use value from the closest edge
                    idx = Math.Max(idx, 0);
                    idx = Math.Min(idx, data.Length - 1);
                    sum += data[idx] * kernel[j];
                }
                result[i] = sum;
            }
            return result;
        }


        /// <summary>
        /// Draws each value as a horizontal step of width ActualWidth / Count at y = midline -
        /// value, so values are unscaled pixel offsets with positive meaning up. The vertical move
        /// into a step is stroked except at every linesPerImage-th value, starting with the first;
        /// with the default 3, the risers at indices 0, 3 and 6 are left undrawn, which visually
        /// groups the steps in threes.
        /// </summary>
        public static void DrawStepGraph(Canvas canvas, List<double> graphData, Brush graphColor, int linesPerImage = 3)
        {
            if (canvas is null)
            {
                return;
            }
            if (graphData is null)
            {
                return;
            }

            var height = canvas.ActualHeight;
            var width = canvas.ActualWidth;
            var centerHeight = height / 2;

            double x0 = 0;
            // An empty list draws nothing: lineWidth becomes infinite, but the loop never runs and
            // the path holds only its start point.
            var lineNo = graphData.Count;


            var lineWidth = width / lineNo;

            double y0 = centerHeight;
            double x = x0;

            var pathFigure = new PathFigure
            {
                StartPoint = new Point(x0, centerHeight) // Set the starting point of the path

            };
            var segments = new PathSegmentCollection();
            y0 = centerHeight;
            x = x0;
            for (var i = 0; i < lineNo; i++)
            {
                var temperature = graphData[i];
                var digit = i % linesPerImage != 0;

                y0 = centerHeight - temperature;
                var d1 = new LineSegment(new Point(x, y0), digit);
                segments.Add(d1);

                x += lineWidth;


                var d2 = new LineSegment(new Point(x, y0), true);
                segments.Add(d2);
            }

            pathFigure.Segments = segments;

            var pathFigureCollection = new PathFigureCollection { pathFigure };
            var pathGeometry = new PathGeometry { Figures = pathFigureCollection };

            var path = new Path
            {
                Stroke = graphColor,
                StrokeThickness = 1, // Set the line thickness

                Data = pathGeometry
            };

            canvas.Children.Add(path);
        }

        /// <summary>
        /// Reads graphData as (start, end) pairs. Each pair becomes one sloped segment across a
        /// slot of width ActualWidth / pairs, running from midline - start to midline - end. The
        /// move to each segment's start is not stroked, so neighbouring slots stay unjoined.
        /// </summary>
        public static void DrawTrendGraph(Canvas canvas, List<double> graphData, Brush graphColor)
        {
            if (canvas is null)
            {
                return;
            }
            if (graphData is null)
            {
                return;
            }

            var height = canvas.ActualHeight;
            var width = canvas.ActualWidth;
            var centerHeight = height / 2;

            double x0 = 0;
            // Integer division drops an odd trailing value: 5 values give 2 slots and the fifth
            // value is ignored, while fewer than 2 values draw nothing.
            var lineNo = graphData.Count / 2;


            var lineWidth = width / lineNo;

            double y0 = centerHeight;
            double x = x0;

            var pathFigure = new PathFigure
            {
                StartPoint = new Point(x0, centerHeight) // Set the starting point of the path

            };
            var segments = new PathSegmentCollection();

            var index = 0;
            for (var i = 0; i < lineNo; i++)
            {
                var temperature = graphData[index++];
                double temperature2 = graphData[index++];

                y0 = centerHeight - temperature;
                var d1 = new LineSegment(new Point(x, y0), false);
                segments.Add(d1);


                y0 = centerHeight - temperature2;
                x += lineWidth;
                var d2 = new LineSegment(new Point(x, y0), true);
                segments.Add(d2);

            }

            pathFigure.Segments = segments;

            var pathFigureCollection = new PathFigureCollection { pathFigure };
            var pathGeometry = new PathGeometry { Figures = pathFigureCollection };

            var path = new Path
            {
                Stroke = graphColor,
                StrokeThickness = 1, // Set the line thickness

                Data = pathGeometry
            };

            canvas.Children.Add(path);
        }

        /// <summary>
        /// Draws a dark gray horizontal line at half the height, which is the zero level that
        /// DrawStepGraph and DrawTrendGraph measure their values from.
        /// </summary>
        public static void DrawAxis(Canvas canvas)
        {
            if (canvas is null)
            {
                return;
            }

            // Clearing here is what resets the canvas between redraws, so anything drawn before
            // this call is lost.
            canvas.Children.Clear();

            // Draw zero line
            var brush = Brushes.DarkGray;
            var height = canvas.ActualHeight;
            var width = canvas.ActualWidth;
            var centerHeight = height / 2;


            double x0 = 0;
            var middle = new Line
            {
                Stroke = brush,
                X1 = x0,
                X2 = width,
                Y1 = centerHeight,
                Y2 = centerHeight,
                StrokeThickness = 1

            };

            canvas.Children.Add(middle);
        }

        /// <summary>
        /// Places one TextBlock per label with its top at y0, the i-th at x0 + i * ActualWidth /
        /// Count + 2. When the counts agree and x0 is 0, this matches the step widths of
        /// DrawStepGraph; an empty list adds nothing.
        /// </summary>
        public static void DrawLabels(Canvas canvas, List<string> labelList, double x0, double y0, Brush graphColor)
        {
            if (canvas is null)
            {
                return;
            }


            // Draw Labels
            _ = canvas.ActualHeight;
            var width = canvas.ActualWidth;

            var lineNo = labelList.Count;
            var lineWidth = width / lineNo;
            var x = x0;

            for (var i = 0; i < lineNo; i++)
            {
                var label = labelList[i];
                var txtTemperature = new TextBlock
                {
                    Text = label,
                    Foreground = graphColor,
                    Margin = new Thickness(0)
                };

                Canvas.SetLeft(txtTemperature, x + 2);
                Canvas.SetTop(txtTemperature, y0);
                canvas.Children.Add(txtTemperature);

                x += lineWidth;
            }
        }
    }
}
