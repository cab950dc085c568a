namespace IIQAnalyzer.UiMain.UiGainMap; 

using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

/// <summary>
/// Drawing and data helpers for graphs on a WPF canvas; every draw method adds shapes to
/// canvas.Children, and only DrawAxis clears it, so DrawAxis must be called first to start a fresh
/// graph.
/// </summary>
internal static class CanvasDrawing {

    /// <summary>
    /// Averages consecutive blocks so the result has reducedSize values. Sizes below 1 or above
    /// data.Length are logged and the input array itself is returned. Example: 10 values to 3 gives
    /// blocks of 4, 3 and 3.
    /// </summary>
    public static double[] Reduce(double[] data, int reducedSize) {
        if ( (reducedSize < 1) || (reducedSize > data.Length)) {
            Logger.LogWarning($"Cannot reduce array of size {data.Length} to {reducedSize}");
            return data;
        }

        var reducedData = new double[reducedSize];
        // Integer division; the leftover values (restFactor) are spread one each over the first
        // blocks instead of being dropped.
        Int32 step = data.Length / reducedSize;
        Int32 restFactor = data.Length - reducedSize * step;
        // loopCnt is the exclusive end index of the current block in data.
        Int32 loopCnt = step;
        if (restFactor > 0) {
            loopCnt++;
            restFactor--;
        }

        Int32 i = 0;
        Int32 j = 0;
        Int32 qty = 0;
        double sum = 0;
        while (i < data.Length) {
            sum += data[i];
            i++;
            qty++;
            // When the block end is reached the average is stored and the next end moves by step,
            // plus one more while leftovers remain, so the last block ends exactly at data.Length.
            if (i == loopCnt) {
                reducedData[j] = sum / qty;
                j++;
                qty = 0;
                sum = 0;
                loopCnt += step;
                if (restFactor > 0) {
                    loopCnt++;
                    restFactor--;
                }
            }
        }
        return reducedData;
    }

    /// <summary>
    /// Draws data as a polyline scaled so maxValue reaches the top edge, with points spread evenly
    /// over the canvas width. Fewer than two points draw nothing.
    /// </summary>
    public static void DrawLine(Canvas canvas, double[] data, Brush color, float maxValue) {
        if (data.Length < 2) { return; }

        double height = canvas.ActualHeight;
        // Spacing between points; with a 101 pixel canvas and 11 values each step is 10 pixels.
        double width = (canvas.ActualWidth - 1) / (data.Length - 1);
        double xCoordinate = 0;

        // The start point uses data[1], not data[0], and the loop also starts at index 1, so
        // data[0] is never plotted.
        double lastValue = data[1];
        double yCoordinate = height - height * lastValue / maxValue;
        if (yCoordinate < 0) { yCoordinate = 0; }

        PathFigure pathFigure = new PathFigure();
        pathFigure.StartPoint = new Point(0, yCoordinate);
        PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();

        for (int i = 1; i < data.Length; i++) {

            var value = data[i];
            // Clamped so rounding cannot push the last point past the right edge.
            xCoordinate = Math.Min(xCoordinate + width, canvas.ActualWidth - 1);

            yCoordinate = height - height * value / maxValue;
            // Values above maxValue clamp to the top and negative values to the bottom edge.
            if (yCoordinate > height) { yCoordinate = height; }
            if (yCoordinate < 0) { yCoordinate = 0; }
            if (yCoordinate <= height) {
                LineSegment lineSegmentStep1 = new LineSegment();
                lineSegmentStep1.Point = new Point(xCoordinate, yCoordinate);
                pathSegmentCollection.Add(lineSegmentStep1);
            }
        }

        // Short horizontal extension of 2 pixels past the last point.
        LineSegment lineSegment2 = new LineSegment();
        lineSegment2.Point = new Point(xCoordinate + 2, yCoordinate);
        pathSegmentCollection.Add(lineSegment2);

        pathFigure.Segments = pathSegmentCollection;

        PathFigureCollection pathFigureCollection = new PathFigureCollection();
        pathFigureCollection.Add(pathFigure);
        PathGeometry pathGeometry = new PathGeometry();
        pathGeometry.Figures = pathFigureCollection;

        Path path = new Path();
        path.Stroke = color;
        path.StrokeThickness = 1;
        path.Data = pathGeometry;
        canvas.Children.Add(path);
    }

    /// <summary>
    /// Moving average over boxSize neighbours with every weight 1/boxSize; indices past either end
    /// reuse the first or last value, so edges are not pulled toward zero. Output length equals
    /// input length.
    /// </summary>
    public static double[] SmoothArray(double[] data, int boxSize) {
        double[] kernel = Enumerable.Repeat((double)1 / boxSize, boxSize).ToArray();
        double[] smoothedData = new double[data.Length];
        for (int i = 0; i < data.Length; i++) {

            double val = 0.0;
            for (int j = 0; j < boxSize; j++) {
                // The window is centred on i; for an even boxSize it reaches one further left than
                // right.
                int index = i + j - boxSize / 2;
                index = Math.Max(index, 0);
                index = Math.Min(index, data.Length - 1);
                val += data[index] * kernel[j];
            }
            smoothedData[i] = val;
        }

        return smoothedData;
    }

    /// <summary>
    /// Draws step graph (log steps) in the canvas Graph
    /// </summary>
    /// <param name="canvas">The canvas for this graph - nothing is drawn if null</param>
    /// <param name="graphData">Graph data</param>
    /// <param name="graphColor">Color of this step graph</param>
    /// <param name="linesPerImage">No of points per image</param>
    public static void DrawStepGraph(Canvas canvas, List<double> graphData, Brush graphColor, Int32 linesPerImage =3) {

        if (canvas is null) { return; }
        if (graphData is null) { return; }

        double height = canvas.ActualHeight;
        double width = canvas.ActualWidth;

        double zeroStop = height / 2.0;     // Set point in middle
        double xCoordinate = 0.0;

        Int32 size = graphData.Count;
        // Each value gets an equal horizontal span of the canvas width.
        width = width / size;  // Set graph span from zero pixel

        // Prepare for graph
        double yCoordinate = zeroStop;
        double lastxCoordinate = xCoordinate;
        PathFigure pathFigure = new PathFigure();
        pathFigure.StartPoint = new Point(xCoordinate, zeroStop);
        PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
        yCoordinate = zeroStop;
        lastxCoordinate = xCoordinate;

        // Create path og all plot elements
        for (int i = 0; i < size; i++) {

            // Get value at next position 
            double value = graphData[i];
            // A new image starts every linesPerImage values; there the vertical step is drawn
            // unstroked so the graph shows a gap in the rise between images.
            var isSameImage = ((i % linesPerImage) != 0);

            // Make step at current position
            yCoordinate = zeroStop - value;
            LineSegment lineSegmentStep1 = new LineSegment(new Point(lastxCoordinate, yCoordinate), isSameImage);
            pathSegmentCollection.Add(lineSegmentStep1);

            // Make step line to next position
            lastxCoordinate = lastxCoordinate + width;
            LineSegment lineSegmentStep2 = new LineSegment(new Point(lastxCoordinate, yCoordinate), true);
            pathSegmentCollection.Add(lineSegmentStep2);
        }

        // Add all segmens to path and make graph
        pathFigure.Segments = pathSegmentCollection;
        PathFigureCollection pathFigureCollection = new PathFigureCollection();
        pathFigureCollection.Add(pathFigure);
        PathGeometry pathGeometry = new PathGeometry();
        pathGeometry.Figures = pathFigureCollection;
        Path path = new Path();
        path.Stroke = graphColor;
        path.StrokeThickness = 1;
        path.Data = pathGeometry;
        canvas.Children.Add(path);
    }


    /// <summary>
    /// Draws Trend graph (Mean/Max)) in the canvas Graph
    /// </summary>
    /// <param name="canvas">The canvas for this graph - nothing is drawn if null</param>
    /// <param name="graphData">Graph data</param>
    /// <param name="graphColor">Color of this step graph</param>
    public static void DrawTrendGraph(Canvas canvas, List<double> graphData, Brush graphColor) {

        if (canvas is null) { return; }
        if (graphData is null) { return; }

        double height = canvas.ActualHeight;
        double width = canvas.ActualWidth;

        double zeroStop = height / 2;     // Set point in middle
        double xCoordinate = 0;

        // graphData holds pairs, so only Count / 2 positions are drawn and an odd last value is
        // ignored.
        Int32 size = graphData.Count / 2;
        width = width / size;  // Set graph span from zero pixel

        // Prepare for graph
        double yCoordinate = zeroStop;
        double lastxCoordinate = xCoordinate;
        PathFigure pathFigure = new PathFigure();
        pathFigure.StartPoint = new Point(xCoordinate, zeroStop);
        PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
        yCoordinate = zeroStop;
        lastxCoordinate = xCoordinate;

        // Create path og all plot elements
        Int32 j = 0;
        for (int i = 0; i < size; i++) {

            // Get value at next position
            double value = graphData[j++];

            // Make step at current position
            yCoordinate = zeroStop - value;
            LineSegment lineSegmentStep1 = new LineSegment(new Point(lastxCoordinate, yCoordinate), false);
            pathSegmentCollection.Add(lineSegmentStep1);

            value = graphData[j++];
            yCoordinate = zeroStop - value;

            // Make step line to next position
            lastxCoordinate = lastxCoordinate + width;
            LineSegment lineSegmentStep2 = new LineSegment(new Point(lastxCoordinate, yCoordinate), true);
            pathSegmentCollection.Add(lineSegmentStep2);
        }

        // Add all segmens to path and make graph
        pathFigure.Segments = pathSegmentCollection;
        PathFigureCollection pathFigureCollection = new PathFigureCollection();
        pathFigureCollection.Add(pathFigure);
        PathGeometry pathGeometry = new PathGeometry();
        pathGeometry.Figures = pathFigureCollection;
        Path path = new Path();
        path.Stroke = graphColor;
        path.StrokeThickness = 1;
        path.Data = pathGeometry;
        canvas.Children.Add(path);
    }

    /// <summary>
    /// Draws the zero-axis in the canvas Graph
    /// </summary>
    /// <param name="canvas">The canvas for this graph - cleared before drawing, nothing is drawn if null</param>
    public static void DrawAxis(Canvas canvas) {

        if (canvas is null) { return; }
        // Removes every earlier graph and label, which is why it must come before the other draw
        // calls.
        canvas.Children.Clear();
        SolidColorBrush graphColor = Brushes.DarkGray;

        double height = canvas.ActualHeight;
        double width = canvas.ActualWidth;

        // The zero line sits at half the height, matching zeroStop in the step and trend graphs.
        double zeroStop = height / 2;     // Set point in middle
        double xCoordinate = 0;
        Line line = new Line();
        line.Stroke = graphColor;
        line.X1 = xCoordinate;
        line.X2 = width;
        line.Y1 = zeroStop;
        line.Y2 = zeroStop;
        line.StrokeThickness = 1;
        canvas.Children.Add(line);
    }

    /// <summary>
    /// Draws artifact label in the canvas Graph
    /// </summary>
    /// <param name="canvas">The canvas for this graph - nothing is drawn if null</param>
    /// <param name="labelList">List of all labels</param>
    /// <param name="x0">The position on the x-axis to start the draw (normally 0.0)</param>
    /// <param name="y0">The position on the y-axis to start the draw</param>
    /// <param name="graphColor">color of this label list</param>
    public static void DrawLabels(Canvas canvas, List<string> labelList, double x0, double y0, Brush graphColor) {
        if (canvas is null) { return; }

        double height = canvas.ActualHeight;
        double width = canvas.ActualWidth;

        Int32 size = labelList.Count;
        // Labels are spaced evenly by the canvas width divided by their count.
        double xCoordinate = width / size;

        double x = x0;
        for (int i = 0; i < size; i++) {
            string text = labelList[i];
            TextBlock txt = new TextBlock();
            txt.Text = text;
            txt.Foreground = graphColor;
            txt.Margin = new Thickness(0, 0, 0, 0);
            // Offset by 2 pixels so the text does not touch the start of its slot.
            Canvas.SetLeft(txt, x + 2);
            Canvas.SetTop(txt, y0);
            canvas.Children.Add(txt);
            x += xCoordinate;
        }
    }
}
