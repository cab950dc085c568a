/*
 * Averages the preview images of one line, or of every line, into a grayscale image, then derives
 * per-column and per-row mean intensity profiles and an area histogram from the same previews, and
 * draws them on the view's canvases. BuildAverageImage does the heavy work and fills IntensityX,
 * IntensityY, AverageImages and _areaHistogram. Redraw only renders those stored results, so it
 * can run on resize or when an option is toggled without recomputing. _needRebuild links the two:
 * preview changes set it, and only a build that reaches its end clears it. Selecting an image in
 * the inspector rebuilds for that image's line, and Show All Images returns to every line.
 */
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;
using DalveRix.Logging;
using P1WindowsFoundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Emgu.CV;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.UiProgressBar;
using Window = P1WindowsFoundation.Window;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
  class TabAverageImageViewModel : Tab
  {
    /// <summary>
    /// Mean gray level of each column of the last averaged image, one entry per column, filled by
    /// BuildAverageImage and drawn by Redraw.
    /// </summary>
    public List<double> IntensityX { get; private set; } = new List<double>();
    /// <summary>
    /// Mean gray level of each row of the last averaged image, one entry per row.
    /// </summary>
    public List<double> IntensityY { get; private set; } = new List<double>();

    /// <summary>
    /// Line number whose previews are averaged; -1 means previews of all lines are used.
    /// </summary>
    int _selectedLineNo = -1;
    /// <summary>
    /// Stays true after a build that returns early or throws, so the next refresh tries again.
    /// </summary>
    private bool _needRebuild = true;


    TabAverageImageView _view;

    BitmapSource _averageImage;
    /// <summary>
    /// Index into Inspector.LineList, not a line number.
    /// </summary>
    int _lineIndex;

    int _imageWidth = 320;
    int _histogramHeight = 85;
    int _histogramWidth = 320;
    string _imageInfo;

    AreaHistogram _areaHistogram = new AreaHistogram();

    bool _showHistogram = true;
    bool _showIntensity = true;
    bool _showAmplifiedIntensity = true;

    public TabAverageImageViewModel(string title, int no, InspectorViewModel inspector) : base(title, no, inspector)
    {
      AddActionMenu("Show All Images", "I", ShowAllImages);
      AddOptionMenu("Show Amplified Intensity", "A", nameof(ShowAmplifiedIntensity));
    }

    public override void OnPreviewKeyDown(object sender, KeyEventArgs args)
    {
      var pressedControl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
      var pressedR = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);

      switch (args.Key)
      {
        case Key.A:
          ShowAmplifiedIntensity = !ShowAmplifiedIntensity;
          args.Handled = true;
          break;

        case Key.I:
          ShowAllImages();
          args.Handled = true;
          break;
      }
    }

    public void ShowAllImages()
    {
      // Resetting to -1 removes the line filter, so the build averages previews from every line.
      _selectedLineNo = -1;
      BuildAverageImage(_selectedLineNo);
      OnRefresh();
    }

    public override void OnImageSetChanged()
    {
      // Invalidate averages if preview list changed.
      _needRebuild = true;
      if (IsVisible)
      {
        BuildAverageImage(_selectedLineNo);
        OnRefresh();
      }
    }

    protected override void OnVisible()
    {
      // Unsubscribing first keeps a single subscription, however many times the tab is shown.
      Inspector.SelectedImageIndexChanged -= OnSelectedImageChanged;
      Inspector.SelectedImageIndexChanged += OnSelectedImageChanged;

      // Before the view exists there is nothing to draw; OnViewAvailable refreshes once it
      // arrives.
      if (_view is null)
        return;

      if (_needRebuild)
      {
        BuildAverageImage(_selectedLineNo);
        OnRefresh();
      }
    }

    private void OnSelectedImageChanged(int lineIndex, int imageIndex)
    {
      _lineIndex = lineIndex;
      // The event supplies an index into the line list, which is turned into the real line number
      // before filtering.
      _selectedLineNo = Inspector.LineList[_lineIndex];
      BuildAverageImage(_selectedLineNo);
      OnRefresh();
    }

    protected override void OnInvisible()
    {
      OnRefresh();
    }

    public override void OnRefresh()
    {
      // Called without an argument, so a pending rebuild here averages every line's previews,
      // whatever line was selected.
      if (_needRebuild)
        BuildAverageImage();

      Redraw();
    }

    protected override void OnViewAvailable(object view)
    {
      if (view is TabAverageImageView v)
      {
        _view = v;
        OnRefresh();
      }
    }

    public void OnSizeChanged(object sender)
    {
      Redraw();
    }

    private void Redraw()
    {
      // No view yet, or no build has produced profiles, so there is nothing to draw.
      if (_view is null || IntensityX.Count == 0 || IntensityY.Count == 0)
        return;

      _view.IntensityX.Children.Clear();
      var data = CanvasDrawing.SmoothArray(IntensityX.ToArray(), 4);
      var average = IntensityX.Average();
      // The amplified copy stretches each value's distance from the mean by 10, e.g. mean 100 and
      // value 103 give 130, which makes small shading slopes visible in red over the black raw
      // curve.
      var dataampl = IntensityX.ToArray();
      for (int i = 0; i < IntensityX.Count; i++)
      {
        dataampl[i] = average + (dataampl[i]- average) * 10;
      }
      CanvasDrawing.DrawLine(_view.IntensityX, data, System.Windows.Media.Brushes.Black); // IntensityX
      if (ShowAmplifiedIntensity)
      {
        data = CanvasDrawing.SmoothArray(dataampl, 4);
        CanvasDrawing.DrawLine(_view.IntensityX, data, System.Windows.Media.Brushes.Red); // IntensityX
      }
      
      _view.IntensityY.Children.Clear();
      data = CanvasDrawing.SmoothArray(IntensityY.ToArray(), 4);
      average = IntensityY.Average();
      dataampl = IntensityY.ToArray();
      for (int i = 0; i < IntensityY.Count; i++)
      {
        dataampl[i] = average + (dataampl[i] - average) * 10;
      }
      CanvasDrawing.DrawLine(_view.IntensityY, data, System.Windows.Media.Brushes.Black); // IntensityY
      if (ShowAmplifiedIntensity)
      {
        data = CanvasDrawing.SmoothArray(dataampl, 4);
        CanvasDrawing.DrawLine(_view.IntensityY, data, System.Windows.Media.Brushes.Red); // IntensityY
      }
      // The histogram is redrawn on every call from whatever _areaHistogram holds, independent of
      // the intensity toggles.
      PreviewHistogram.DrawHistogram(_view.Histogram, _areaHistogram.HistogramRed, _areaHistogram.HistogramGreen, _areaHistogram.HistogramBlue, true, true, true);
    }

    /// <summary>
    /// A negative lineNo averages all previews; otherwise only previews whose ImageData.LineNo
    /// matches. The result is the sum of all filtered float images times 1/count.
    /// </summary>
    private void BuildAverageImage(int lineNo = -1)
    {
      if (Inspector.PreviewList.Count == 0)
      {
        Status = "No images to analyze";
        return;
      }

      // The progress bar is shared with BuildAreaHistogram: both loops step it once per 10
      // previews, which is why the maximum is 2*N/10+1, e.g. 25 previews give 6 steps with 4 used.
      var busyCursor = new Window.UiBusyCursor();
      var progressBar = MultiProgressBar.Create("Inspector", false);
      IProgressBar progress = progressBar.AddJob("Calculating Average");
      try
      {
        progress?.SetMax(2 * Inspector.PreviewList.Count / 10 + 1);
        // Taken from the whole preview list, not the filtered one; it is used only to turn the
        // float average back into an image.
        var first = Inspector.PreviewList.ElementAtOrDefault(0).Value;

        Image<Bgr, float> average = null;
        Image<Bgr, float> sum;
        var count = 0;
        var filteredList = Inspector.PreviewList.Values.Where(preview => lineNo < 0 || preview.ImageData.LineNo == lineNo).ToList();
        foreach (var preview in filteredList)
        {
          var fp1 = preview.GetImageAsFloats();
          if (average is null)
            average = fp1.Clone();
          else if (average.Size == fp1.Size) 
          {
            sum = average + fp1;
            average = sum.Clone();
          }
          else
          {
            Logger.LogWarning("Images have different sizes :-(");
            // A preview of a different size is resized to the first image's size with linear
            // interpolation so the addition can go on.
            fp1 = fp1.Resize(average.Width, average.Height, Inter.Linear);
            sum = average + fp1;
            average = sum.Clone();
          }
          if (++count % 10 == 0)
            progress?.IncrementProgress();
        }

        // No preview matched the line filter, so the current results and _needRebuild are left as
        // they were.
        if (count == 0)
          return;

        // Starting from 1.0 keeps the division in floating point, e.g. 3 images give a factor of
        // about 0.333 rather than 0.
        var invcount = 1.0;
        invcount /= count;

        average = average?.Mul(invcount);


        // The average is reduced to 8-bit grayscale, so every profile below is a single-channel
        // gray level.
        var avg = first.GetImage(average, false, 255.5f)?.Convert<Gray, byte>();
        AverageImages = avg?.ToBitmapSource();
        if (avg is null)
          return;

        // The width comes from the image's row count and is never below 400.
        ImageWidth = Math.Max(avg.Rows, 400);

        ShowHistogram = true;
        ShowIntensity = true;
        HistogramWidth = Math.Max(HistogramWidth, ImageWidth);

        // Calculate intensity histograms.
        var hx = new double[avg.Cols];
        var vx = new double[avg.Cols];
        var hy = new double[avg.Rows];
        var vy = new double[avg.Rows];

        var pwidth = 1.0 / avg.Cols;
        var pheight = 1.0 / avg.Rows;
        var mh = new Mat();
        var mv = new Mat();
        // Reducing to a single row averages down each column, giving IntensityX one value per
        // column; the single-column reduce gives IntensityY one value per row.
        CvInvoke.Reduce(avg, mh, ReduceDimension.SingleRow, ReduceType.ReduceAvg);
        CvInvoke.Reduce(avg, mv, ReduceDimension.SingleCol, ReduceType.ReduceAvg);
        var resulth = mh.GetData(true);
        var resultv = mv.GetData(true);
        var average0 = avg.GetAverage();
        var intensity = average0.Intensity;
        IntensityX.Clear();
        IntensityY.Clear();
        for (int i = 0; i < resulth.Length; i++)
        {
          var val = resulth.GetValue(0, i);
          if (val != null)
          {
            hx[i] = i * pwidth;
            vx[i] = Convert.ToDouble(val) / intensity;
            IntensityX.Add(Convert.ToDouble(val));
          }
        }

        for (int i = 0; i < resultv.Length; i++)
        {
          var val = resultv.GetValue(i, 0);
          if (val != null)
          {
            hy[i] = i * pheight;
            vy[i] = Convert.ToDouble(val) / intensity;
            IntensityY.Add(Convert.ToDouble(val));
          }
        }

        // Starts a fresh AreaHistogram on every build.
        _areaHistogram = new AreaHistogram();
        // Uses the same filtered previews as the average, so the histogram and the profiles
        // describe the same images.
        BuildAreaHistogram(progress, filteredList);

        // Reached only after a complete build; early returns and exceptions leave the flag set.
        _needRebuild = false;
      }
      catch (Exception ex)
      {
        // Any failure during the build is only logged; the tab keeps its previous image and
        // profiles.
        Logger.LogWarning("Exception: " + ex.Message);
      }
      finally
      {
        // Cleanup runs in finally, so progress and busy cursor are released on success, exception
        // and the early returns inside try.
        progress?.Close();
        progressBar?.Done();
        busyCursor?.Dispose();
      }
    }

    /// <summary>
    /// Adds each preview's float image to _areaHistogram, clipped by the inspector's black and
    /// white noise thresholds, and steps the shared progress bar once per 10 previews.
    /// </summary>
    private void BuildAreaHistogram(IProgressBar progress, IEnumerable<Preview> previews)
    {
      var count = 0;
      foreach (var preview in previews)
      {
        // The thresholds are read again for every preview from the inspector's color balancing
        // events.
        var black = Inspector.ColorBalancingEventGroup.BlackPointNoiseThresholdDataEvent.Data;
        var white = Inspector.ColorBalancingEventGroup.WhitePointNoiseThresholdDataEvent.Data;
        _areaHistogram.AddToHistogram(preview.GetImageAsFloats(), black, white);
        if (++count % 10 == 0)
          progress?.IncrementProgress();
      }
    }

    public BitmapSource AverageImages
    {
      get => _averageImage;
      set => Set(ref _averageImage, value);
    }

    public string Status
    {
      // Status lives on the inspector, so a message set here, such as the empty-list notice, shows
      // up in the shared status.
      get => Inspector.Status;
      set => Inspector.Status = value;
    }

    public string ImageInfo
    {
      get => _imageInfo;
      set => Set(ref _imageInfo, value);
    }

    public int ImageWidth
    {
      get => _imageWidth;
      set => Set(ref _imageWidth, value);
    }

    public int HistogramHeight
    {
      get => _histogramHeight;
      set => Set(ref _histogramHeight, value);
    }

    public int HistogramWidth
    {
      get => _histogramWidth;
      set => Set(ref _histogramWidth, value);
    }

    public bool ShowHistogram
    {
      get => _showHistogram;
      set => Set(ref _showHistogram, value);
    }

    public bool ShowIntensity
    {
      get => _showIntensity;
      set => Set(ref _showIntensity, value);
    }

    public bool ShowAmplifiedIntensity
    {
      get => _showAmplifiedIntensity;
      set
      {
        // Toggling redraws at once from the stored profiles; no rebuild is needed.
        Set(ref _showAmplifiedIntensity, value);
        Redraw();
      }
    }
  }
}
