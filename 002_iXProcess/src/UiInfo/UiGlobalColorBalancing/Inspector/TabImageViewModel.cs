/*
 * Drives an inspector tab that shows one preview image with its histogram, X and Y intensity
 * profiles and a block of exposure and flight details, plus a set of amplified difference views.
 * Showing the tab subscribes to the inspector's selection changes and loads the current selection,
 * and hiding it unsubscribes. LoadImage is the central path: it resolves the selected id in
 * Inspector.PreviewList, keeps the image and preview for DrawHistogram, then pushes a bitmap,
 * histogram and info text to the bound view. Option properties reload through OnRefresh, which
 * does nothing while the tab is hidden, and Status is shared with the inspector itself.
 */
using System.Windows.Media.Imaging;
using Emgu.CV;
using Emgu.CV.Structure;
using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;
using DalveRix.Logging;
using System.Text;
using iXProcess.Utils;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using static iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers.PreviewHistogram;
using Image = Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte>;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector {
  class TabImageViewModel : Tab {
    /// <summary>
    /// Option menus bind to the boolean properties by name and show the same letters that
    /// OnPreviewKeyDown handles, while action menus call the private methods directly.
    /// </summary>
    public TabImageViewModel(string title, int no, InspectorViewModel inspector) : base(title, no, inspector) {
      AddOptionMenu("Show Large Image", "L", nameof(ShowLargeImage));
      AddOptionMenu("Show Clip Mask", "M", nameof(ShowClipMask));
      AddMenuSeparator();
      AddOptionMenu("Show Intensity", "I", nameof(ShowIntensity));
      AddOptionMenu("Smoothed Intensity", "O", nameof(SmoothIntensity));
      AddMenuSeparator();
      AddActionMenu("Difference 1", "", ImageDifference1);
      AddActionMenu("Difference 2", "", ImageDifference2);
      AddActionMenu("Difference 3", "", ImageDifference3);
      AddActionMenu("Difference 4", "", ImageDifference4);
      AddActionMenu("Gain Up", "+", GainUp);
      AddActionMenu("Gain Down", "-", GainDown);
    }

    #region Command and event handling

    /// <summary>
    /// Only L, M, I, O, plus and minus are marked handled; every other key is left unhandled so it
    /// keeps routing to other handlers.
    /// </summary>
    public override void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs args) {
      var shiftPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) ||
                         System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);
      var ctrlPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                        System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);
      switch (args.Key) {
        case System.Windows.Input.Key.L:
          ShowLargeImage = !ShowLargeImage;
          args.Handled = true;
          break;
        case System.Windows.Input.Key.M:
          ShowClipMask = !ShowClipMask;
          args.Handled = true;
          break;
        case System.Windows.Input.Key.I:
          ShowIntensity = !ShowIntensity;
          args.Handled = true;
          break;
        case System.Windows.Input.Key.O:
          SmoothIntensity = !SmoothIntensity;
          args.Handled = true;
          break;
        case System.Windows.Input.Key.OemPlus:
          GainUp();
          args.Handled = true;
          break;
        case System.Windows.Input.Key.OemMinus:
          GainDown();
          args.Handled = true;
          break;
      }
    }

    public override void OnRefresh() {
      if (!IsVisible) return;

      // With no selection, the first entry of PreviewList is used; on an empty list the default
      // pair has a null key, so LoadImage ends with "Unable to obtain image".
      if (string.IsNullOrEmpty(_selectedImageId)) {
        _selectedImageId = Inspector.PreviewList.ElementAtOrDefault(0).Key;
      }

      LoadImage();
    }

    protected override void OnVisible() {
      // Subscribing first and then loading at once means a hidden tab catches up with a selection
      // made while it was not listening.
      Inspector.SelectedImageChanged += OnImageChanged;
      OnImageChanged(Inspector.SelectedImageId);
    }

    protected override void OnInvisible() {
      // Once unsubscribed, a hidden tab does no image work when the selection changes.
      Inspector.SelectedImageChanged -= OnImageChanged;
    }

    protected override void OnViewAvailable(object view) {
      if (view is TabImageView imageView) {
        // LoadImage and ImageDifference both return early until this view reference is set, so the
        // first real load can happen here.
        _view = imageView;
        LoadImage();
      }
    }

    private void OnImageChanged(string imageId) {
      _selectedImageId = imageId;
      LoadImage();
    }

    public void OnSizeChanged(object sender) {
      // Only the histogram and intensity lines are redrawn; the image bitmap is not reloaded on
      // resize.
      DrawHistogram();
    }

    /// <summary>
    /// Each DifferenceN stores its number so a later GainUp or GainDown reapplies the same
    /// algorithm.
    /// </summary>
    private void ImageDifference1() {
      _algorithm = 1;
      ImageDifference(_algorithm, _gain);
    }

    private void ImageDifference2() {
      _algorithm = 2;
      ImageDifference(_algorithm, _gain);
    }

    private void ImageDifference3() {
      _algorithm = 3;
      ImageDifference(_algorithm, _gain);
    }

    private void ImageDifference4() {
      _algorithm = 4;
      ImageDifference(_algorithm, _gain);
    }

    private void GainUp() {
      _gain *= 2;
      ImageDifference(_algorithm, _gain);
    }

    private void GainDown() {
      // Gain stays a power of two and never goes below 1, for example 8, then 4, 2, 1, 1.
      if (_gain > 1)
        _gain = _gain / 2;
      ImageDifference(_algorithm, _gain);
    }

    private void ImageDifference(int algorithm, int gain = 1) {
      if (_view == null) return;
      try {
        if (string.IsNullOrEmpty(_selectedImageId)) {
          SelectedImage = null;
          Status = "Unable to obtain image";
          return;
        }
        if (Inspector.PreviewList.TryGetValue(_selectedImageId, out var preview)) {
          // The image fetched with argument 0 is the base from which the image for the chosen
          // algorithm number is subtracted.
          var originalImage = preview.GetLargeImage(false, 0);
          if (originalImage == null) {
            Status = "Unable to obtain image";
            return;
          }
          var calcdImage = preview.GetLargeImage(false, algorithm);
          if (calcdImage == null) {
            Status = "Unable to obtain image";
            return;
          }
          // Emgu byte subtraction saturates, so pixels where the second image is brighter become 0
          // instead of wrapping.
          var diffImage =    originalImage.Sub(calcdImage);

          // A gain of 1 skips the per-pixel loop, since multiplying by 1 would change nothing.
          if (gain != 1) {
            for (var x = 0; x < diffImage.Cols; x++) {
              for (var y = 0; y < diffImage.Rows; y++) {
                for (var c = 0; c < 3; c++) {
                  int val = diffImage.Data[y, x, c];
                  val *= gain;
                  // Values are clamped before the byte conversion, so 40 at gain 8 gives 320 and
                  // is stored as 255.
                  if (val > 255) val = 255;
                  diffImage.Data[y, x, c] = Convert.ToByte(val);
                }
              }
            }

          }
          SelectedImage = diffImage.ToBitmapSource();
          var avg = diffImage.GetAverage();
          var avgv = (avg.Red + avg.Green + avg.Blue) / 3;
          // The second figure divides the amplified average by the gain, so an average of 12 at
          // gain 4 also shows 3.00; clamped pixels make it lower than the true unscaled average.
          Status = $"Image Difference {algorithm} Gain={_gain} Avg={avgv:F2} ({avgv/_gain:F2})";
          Logger.LogDebug(Status);
        }

      } catch (Exception ex) {
        DalveRix.Logging.Logger.LogWarning("Unable to load image, Exception: " + ex.Message);
        Status = "Unable to load image";
      }

    }

    private void LoadImage() {
      if (_view == null) return;
      try {
        if (string.IsNullOrEmpty(_selectedImageId)) {
          SelectedImage = null;
          Status = "Unable to obtain image";
          return;
        }
        // An id that is not in PreviewList leaves the image, histogram and status as they were.
        if (Inspector.PreviewList.TryGetValue(_selectedImageId, out var preview)) {
          Image displayImage;
          if (ShowLargeImage) {
            // The large image uses algorithm number 1, matching the default of _algorithm.
            displayImage = preview.GetLargeImage(ShowClipMask, 1);
          }
          else {
            displayImage = preview.GetImage(null, ShowClipMask);
          }

          // These fields are set before the null check and are what DrawHistogram reads, so a
          // resize redraws the most recently loaded preview.
          _selectedImage = displayImage;
          _selectedPreview = preview;

          if (displayImage == null) {
            Status = "Unable to obtain image";
            return;
          }

          ImageWidth = displayImage.Cols;
          // The histogram gets a third of the image height, for example 160 for 480 rows.
          HistogramHeight = displayImage.Rows / 3;
          
          SelectedImage = displayImage.ToBitmapSource();
          DrawHistogram();
          UpdateInfo(preview);
          Logger.LogDebug($"Image Size: {displayImage.Rows}x{displayImage.Cols}");
        }

      } catch (Exception ex) {
        Logger.LogWarning("Unable to load image, Exception: " + ex.Message);
        Status = "Unable to load image";
      }
    }

    private void DrawHistogram() {
      if (_view == null) return;
      _view.Histogram.DrawHistogram(_selectedImage, true, true, true);
      // Both intensity canvases are cleared first so each redraw replaces the previous lines
      // rather than adding to them.
      _view.IntensityX.Children.Clear();
      _view.IntensityY.Children.Clear();

      if (!SmoothIntensity) {
        _view.IntensityX.DrawLine(_selectedPreview.IntensityX.ToArray(), System.Windows.Media.Brushes.Black);
        _view.IntensityY.DrawLine(_selectedPreview.IntensityY.ToArray(), System.Windows.Media.Brushes.Black);
      } else {
        // With smoothing on, both profiles go through SmoothArray with the argument 4 before
        // drawing; otherwise the raw values are drawn.
        var lineArray = _selectedPreview.IntensityX.ToArray().SmoothArray(4);
        _view.IntensityX.DrawLine(lineArray, System.Windows.Media.Brushes.Black);
        lineArray = _selectedPreview.IntensityY.ToArray().SmoothArray(4);
        _view.IntensityY.DrawLine(lineArray, System.Windows.Media.Brushes.Black);
      }
    }

    private void UpdateInfo(Preview preview) {
      var imgData = preview.ImageData;
      var info = new StringBuilder();
      var labels = new StringBuilder();

      // Each call adds one line to both builders, so the nth label stays level with the nth value
      // in the two texts.
      void Add(string label, string value) {
        labels.AppendLine(label);
        info.AppendLine(value);
      }

      var av = imgData.Aperture;
      var avText = double.IsNaN(av) ? "N/A" : $"f/{av:0.0}";

      var tv = imgData.ShutterSpeed;
      // Shutter speed is shown as a reciprocal, so 0.002 seconds becomes "1/500 s".
      var tvText = double.IsNaN(tv) ? "N/A" : $"1/{1/tv} s";

      // Only the value 1 is shown as Forward; any other value is shown as Backwards.
      var direction = preview.FlightDirection == 1 ? "Forward" : "Backwards";

      Add("Image:", imgData.NiceName ?? "");
      Add("Luminosity:", $"Avg: {preview.AverageLuminosity:F2} MidTone: {preview.MidToneLuminosity:F2}");
      Add("Exp deviation:", $"{preview.ExposureDeviation:F2}");
      Add("Gain:", $"{preview.GetGain():F2}");
      Add("No of clipped pixels:", $"{preview.ClipCount} max: {preview.ClippedMaxValue:F0}");
      Add("FlightDirection:", direction ?? "");
      Add("Exposure Parameters:", $"ISO: {imgData.ISO} Av: {avText} Tv: {tvText}");
      Add("Sun:",$"Angle: {Math.Round(imgData.SunAngleData,1)}° Azimuth: {Math.Round(imgData.SunAngleAzimuth,1)}° " );
      // The speed line appears only when a logged image exists and its ground speed is above zero;
      // knots go through metres per second to km/h, so 10 knots shows as 19.
      if (imgData.LoggedImage?.GroundSpeed is > 0 ) {
        var mps =
          StandardToUiUnitConverter.GetSpeedInMeterPerSecond(imgData.LoggedImage.GroundSpeed, SpeedUnit.Knots);
        Add("Speed:", $"{StandardToUiUnitConverter.GetSpeedInUnit(mps, SpeedUnit.KmPerHour):F0} {StandardToUiUnitConverter.GetSpeedUnitText(SpeedUnit.KmPerHour)}");
      }
      ImageInfoLabel = labels.ToString();
      ImageInfo = info.ToString();
    }

    #endregion

    #region Properties

    private TabImageView _view;
    private BitmapSource _selectedBitmapSource;

    public BitmapSource SelectedImage {
      get => _selectedBitmapSource;
      set => Set(ref _selectedBitmapSource, value);
    }

    /// <summary>
    /// Status is stored on the inspector, so any tab that writes it replaces the text shown for
    /// all.
    /// </summary>
    public string Status {
      get => Inspector.Status;
      set => Inspector.Status = value;
    }

    private string _selectedImageId;
    private Image _selectedImage;
    private Preview _selectedPreview;
    private string _imageInfo;
    private string _imageInfoLabel;

    public string ImageInfo {
      get => _imageInfo;
      set => Set(ref _imageInfo, value);
    }

    public string ImageInfoLabel {
      get => _imageInfoLabel;
      set => Set(ref _imageInfoLabel, value);
    }

    private int _imageWidth = 320;
    public int ImageWidth {
      get => _imageWidth;
      set => Set(ref _imageWidth, value);
    }

    private int _histogramHeight = 85;
    public int HistogramHeight {
      get => _histogramHeight;
      set => Set(ref _histogramHeight, value);
    }

    private bool _showHistogram = true;
    public bool ShowHistogram {
      get => _showHistogram;
      set => Set(ref _showHistogram, value);
    }

    private bool _showIntensity;
    public bool ShowIntensity {
      get => _showIntensity;
      // Unlike the other options, this setter refreshes even when the value did not change.
      set {
        Set(ref _showIntensity, value);
        OnRefresh();
      }
    }

    private bool _showClipMask;
    public bool ShowClipMask {
      get => _showClipMask;
      set {
        // Set returns true only on a real change, so assigning the same value does not reload the
        // image.
        if (Set(ref _showClipMask, value)) {
          OnRefresh();
        }
      }
    }

    private bool _showLargeImage = true;
    public bool ShowLargeImage {
      get => _showLargeImage;
      set {
        if (Set(ref _showLargeImage, value)) {
          OnRefresh();
        }
      }
    }

    private bool _smoothIntensity = true;
    public bool SmoothIntensity {
      get => _smoothIntensity;
      set {
        if (Set(ref _smoothIntensity, value)) {
          OnRefresh();
        }
      }
    }
    /// <summary>
    /// Amplification factor used by ImageDifference, starting at 1 and changed only by doubling or
    /// halving.
    /// </summary>
    private int _gain = 1;
    /// <summary>
    /// Last difference algorithm chosen, used again when the gain changes.
    /// </summary>
    private int _algorithm = 1;
    #endregion
  }
}
