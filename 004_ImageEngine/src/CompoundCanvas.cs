using System;
using System.Drawing;
using System.Linq;
using P1.ImageSdk;

namespace ImageEngine
{
  class CompoundCanvas
  {
    public readonly struct CanvasArea
    {
      public CanvasArea(int x, int y, int canvasWidth, int canvasHeight)
      {
        Bounds = new Rectangle(x, y, canvasWidth, canvasHeight);
      }

      public CanvasArea(int canvasWidth, int canvasHeight)
        : this(0,0, canvasWidth, canvasHeight)
      {

      }

      public int X => Bounds.X;
      public int Y => Bounds.Y;
      public int Width => Bounds.Width;
      public int Height => Bounds.Height;
      public Rectangle Bounds { get;  }

      /// <summary>
      /// Convert logical coordinates from compound canvas to concrete image area coordinate system.
      /// </summary>
      /// <param name="point">Input point in compound canvas coordinate system</param>
      /// <returns>Coordinates in logical coordinate system of image or empty point</returns>
      public Point CanvasToArea(Point point)
      {
        // Only shifts into local coordinates, with no bounds check; callers check containment.
        point.Offset(-X, -Y);
        return point;
      }

      public Rectangle CanvasToArea(Rectangle crop)
      {
        crop.Offset(-X, -Y);
        return crop;
      }
    }

    public readonly struct AreaConfiguration
    {
      public readonly Rectangle Crop;
      public readonly Size Output;

      public AreaConfiguration(Rectangle crop, Size output)
      {
        Crop = crop;
        Output = output;
      }

      public static readonly AreaConfiguration Empty 
        = new AreaConfiguration(Rectangle.Empty, Size.Empty);
    }

    private readonly CanvasArea _leftCanvasArea;
    private readonly CanvasArea _rightCanvasArea;

    public Rectangle Bounds { get; }
    public int Overlap { get; }

    public CompoundCanvas(Rectangle bounds, CanvasArea leftCanvasArea, CanvasArea rightCanvasArea)
    {
      Bounds = bounds;
      // Overlap is how far both areas together exceed the compound width, for example 11000 +
      // 11000 - 20150 = 1850.
      Overlap = leftCanvasArea.Width + rightCanvasArea.Width - Bounds.Width;

      _leftCanvasArea = leftCanvasArea;
      // The right area starts where the left one ends, minus the overlap.
      _rightCanvasArea = new CanvasArea(leftCanvasArea.Width - Overlap, 0, 
                                        rightCanvasArea.Width, rightCanvasArea.Height);
    }

    /// <summary>
    /// Translates crop and output size parameters from compound canvas coordinate system to
    /// left and right coordinate system.
    /// </summary>
    /// <param name="configuration">Input configuration in compound canvas coordinate system.</param>
    /// <returns>Crop and output area for left and right sides of a canvas and new value of overlap.</returns>
    public (AreaConfiguration left, AreaConfiguration right, int overlap) CanvasToAreas(ConvertConfig configuration)
    {
      var (outputWidth, outputHeight, _) = GetOutputParams(configuration);
      var cropRect = configuration.Crop;
      var rect = new Rectangle(cropRect.X, cropRect.Y, cropRect.Width, cropRect.Height);
      rect.Intersect(Bounds);

      // Transform left block.
      var leftBlock = _leftCanvasArea.Bounds;
      leftBlock.Intersect(rect);
      // Output width follows the share of the crop in each block; integer division rounds down, so
      // the two shares may sum to a little less than outputWidth.
      var leftOutput = new Size(leftBlock.Width * outputWidth / rect.Width, outputHeight);

      if (!leftBlock.IsEmpty) {
        leftBlock = _leftCanvasArea.CanvasToArea(leftBlock);

        // Left block covers entire region.
        if (leftBlock.Size == rect.Size) {
          // A crop inside one area alone sends everything to that side, with no overlap.
          return (new AreaConfiguration(leftBlock, leftOutput), AreaConfiguration.Empty, 0);
        }
      }

      // Transform right block.
      var rightBlock = _rightCanvasArea.Bounds;
      rightBlock.Intersect(rect);
      var rightOutput = new Size(rightBlock.Width * outputWidth / rect.Width, outputHeight);

      if (!rightBlock.IsEmpty) {
       rightBlock = _rightCanvasArea.CanvasToArea(rightBlock);

        // Right block covers entire region.
        if (rightBlock.Size == rect.Size) {
          return (AreaConfiguration.Empty, new AreaConfiguration(rightBlock, rightOutput), 0);
        }
      }

      // Both blocks cover parts of a region.
      var overlap = leftOutput.Width + rightOutput.Width - outputWidth;
      return (new AreaConfiguration(leftBlock, leftOutput), new AreaConfiguration(rightBlock, rightOutput), overlap);
    }

    /// <summary>
    /// Translate point from compound canvas to local, left or right, space.
    /// </summary>
    /// <param name="point">Point in a canvas space.</param>
    /// <returns>Tuple of points in image space or empty points if point is outside. </returns>
    public (Point left, Point right) CanvasToAreas(Point point)
    {
      // Points outside the canvas, or in no area, give two empty points.
      if (Bounds.Contains(point)) {

        if (_leftCanvasArea.Bounds.Contains(point)) {
          return (_leftCanvasArea.CanvasToArea(point), Point.Empty);
        }
        if (_rightCanvasArea.Bounds.Contains(point)) {
          return (Point.Empty, _rightCanvasArea.CanvasToArea(point));
        }
      }

      return (Point.Empty, Point.Empty);
    }

    private static (int outputWidth, int outputHeight, double scale) GetOutputParams(ConvertConfig configurator)
    {
      // Calculate dimensions of output compound image. Uniform scaling is expected.
      if (configurator.OutputScaleFactor != null && configurator.OutputScaleFactor > 0) {
        // The same factor applies to both axes, keeping the aspect ratio.
        var outputWidth = (int) (configurator.Crop.Width * configurator.OutputScaleFactor.Value);
        var outputHeight = (int) (configurator.Crop.Height * configurator.OutputScaleFactor.Value);
        return (outputWidth, outputHeight, configurator.OutputScaleFactor.Value);
      }

      if (configurator.OutputWidth.HasValue) {
        var scale = configurator.OutputWidth.Value / (double)configurator.Crop.Width;
        return (configurator.OutputWidth.Value, (int)(configurator.Crop.Height * scale), scale);
      }

      if (configurator.OutputHeight.HasValue) {
        var scale = configurator.OutputHeight.Value / (double)configurator.Crop.Height;
        return ((int)(configurator.Crop.Width * scale), configurator.OutputHeight.Value, scale);
      }

      throw new ArgumentException("Convert configuration should have one of output parameters set.", nameof(configurator));
    }

  }
}
