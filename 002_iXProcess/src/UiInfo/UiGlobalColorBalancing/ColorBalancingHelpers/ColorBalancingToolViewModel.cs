using iXProcess.Project;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers
{
	partial class ColorBalancingToolViewModel : UiWindow
	{
		public ColorBalancingToolViewModel(IPreviewKeyboardHandler keyboardHandler, ProjectManager projectManager, ImageSelection imageSelection)
			: base("ColorBalancingHelperWindow", "Color Balancing Tool", keyboardHandler)
		{
			_projectManager = projectManager;
			_imageSelection = imageSelection;

			_colorBalancingTool = new ColorBalancingTool(projectManager);
		}

		/// <summary>
		/// Sets up the actual window.
		/// </summary>
		protected override void OnViewLoaded(object view)
		{
			// The window has no minimise button; closing goes through OnClose.
			this.TitleBar = new TitleBarViewModel(this, OnClose, false) { MinimizeButtonVisibility = Visibility.Collapsed };
			this.NotifyOfPropertyChange(nameof(this.TitleBar));

			if (view is ColorBalancingToolView colorBalancingToolView)
			{
				// The canvas is only known once the view is loaded; until then the drawing methods
				// skip it.
				_histogramCanvas = colorBalancingToolView.Histogram;
			}

			base.OnViewLoaded(view);
		}

		/// <summary>
		/// Shuts down the window.
		/// </summary>
		public void OnClose()
		{
			this.TryCloseAsync();
		}

		/// <summary>
		/// Called to update the list of selected images
		/// </summary>
		public void OnUpdateImages()
		{
			var imageData = _imageSelection.GetHighlightedImages(false, false);
			_imageList = imageData;
			this.Info = $"{imageData.Count} images selected";

			// Show list
			var stringBuilder = new StringBuilder();
			foreach (var id in imageData)
			{
				stringBuilder.AppendLine($"{id.LoggedImage.PreviewPath}, {id.LoggedImage.RawFilePath}");
			}
			Message = stringBuilder.ToString();

			// A new selection makes any drawn histogram stale, so the list view is shown until
			// Start is pressed again.
			ShowHistogram = false;

			// A preview is loaded only when exactly one image is selected; with several images
			// only the list is shown.
			if (_imageList.Count == 1)
			{
				var path = _imageList[0].GetPreviewPath(false);

				if (!File.Exists(path))
				{
					Info = "File does not exist";
					return;
				}

				ShowImage(path);
			}
		}

		/// <summary>
		/// Start button. This button is used to calculate the initial area histogram.
		/// </summary>
		public void OnStart()
		{
			// Old lines are removed so a new run does not draw over the previous one.
			_histogramCanvas.Children.Clear();

			this.CalculateAreaHistogramFromPreviews();
			this.ShowHistogram = true;

			// Calculate values
			int[,] dehazeParameters = _colorBalancingTool.GetDehazeParameters(_dehazeLimitL, _dehazeLimitH, true, 0);
			// Rows 0, 1 and 2 of the parameter array are printed in order, each as its two limit
			// values.
			Info = $"R:{dehazeParameters[0, 0]},{dehazeParameters[0, 1]} R:{dehazeParameters[1, 0]},{dehazeParameters[1, 1]} R:{dehazeParameters[2, 0]},{dehazeParameters[2, 1]}";
		}

		/// <summary>
		/// Clears the histogram
		/// </summary>
		public void OnClear()
		{
			_histogramCanvas.Children.Clear();

			_colorBalancingTool.ClearPreviewHistogram();
		}

		/// <summary>
		/// Dehaze button: de-hazes the first selected image with the levels of the histogram that
		/// Start calculated.
		/// </summary>
		public void OnDehaze()
		{
			if (_imageList == null || _imageList.Count == 0)
			{
				return;
			}

			GenerateDehazePreview(_imageList[0], _colorBalancingTool.GetDehazeParameters(_dehazeLimitL, _dehazeLimitH, true, 0));
		}

		/// <summary>
		/// Called when we want to de-haze ALL images
		/// </summary>
		public void OnDehazeAll()
		{
			// First calculate area histogram - we need that for the special calculation below

			// We need to perform the following task in the UI thread
			Application.Current.Dispatcher.Invoke(new Action(this.CalculateAreaHistogramFromPreviews));

			// Calculate values
			int[,] dehazeParameters = _colorBalancingTool.GetDehazeParameters(_dehazeLimitL, _dehazeLimitH, true, 0);
			Info = $"R:{dehazeParameters[0, 0]},{dehazeParameters[0, 1]} R:{dehazeParameters[1, 0]},{dehazeParameters[1, 1]} R:{dehazeParameters[2, 0]},{dehazeParameters[2, 1]}";

			// Now we loop through all selected images
			if (_imageList == null)
			{
				return;
			}

			foreach (var imageData in _imageList)
			{
				// We need to perform the following task in the UI thread
				Application.Current.Dispatcher.Invoke(new Action(() => this.GenerateDehazePreview(imageData, dehazeParameters)));
			}
		}

		/// <summary>
		/// De-hazes the image's preview with the given per-colour limits and shows the result; an
		/// image without a preview file is skipped.
		/// </summary>
		private void GenerateDehazePreview(ImageData imageData, int[,] dehazeParameters)
		{
			var path = imageData.GetPreviewPath(false);
			if (!File.Exists(path))
			{
				Logger.LogDebug("No preview to de-haze at " + path);
				return;
			}

			using var preview = new System.Drawing.Bitmap(path);
			ShowImage(ColorBalancingTool.Dehaze(preview, dehazeParameters));
		}

		/// <summary>
		/// Use this method to calculate an area histogram. We use the previews
		/// for all images.
		/// </summary>
		public void CalculateAreaHistogramFromPreviews()
		{
			// Does nothing before OnUpdateImages has run or when no image is selected.
			if (_imageList == null)
			{
				return;
			}

			if (_imageList.Count == 0)
			{
				return;
			}

			// For all images we calculate a histogram
			foreach (var imageData in _imageList)
			{
				// Each call adds into the tool's summed preview histogram, so OnClear must reset
				// it first or totals pile up across runs; Info ends up showing only the last
				// image's result.
				Info = _colorBalancingTool.GetPreviewHistogram(imageData);
			}

			// The histograms are computed even without a canvas; only drawing is skipped, so the
			// dehaze parameters can still be derived.
			if (_histogramCanvas == null)
			{
				Logger.LogDebug("No histogram canvas");
				return;
			}

			// Get histogram
			double maxR = _colorBalancingTool.PreviewHistogramR.Max();
			double maxG = _colorBalancingTool.PreviewHistogramG.Max();
			double maxB = _colorBalancingTool.PreviewHistogramB.Max();
			// All three channels share one scale so their heights stay comparable; if every bin is
			// zero this is 0 and the divisions give NaN or infinity.
			double maxRGB = Math.Max(maxR, Math.Max(maxG, maxB));

			{
				DrawHistogramLine(_colorBalancingTool.PreviewHistogramR, Brushes.Red, maxRGB);
			}

			{
				DrawHistogramLine(_colorBalancingTool.PreviewHistogramG, Brushes.Green, maxRGB);
			}

			{
				DrawHistogramLine(_colorBalancingTool.PreviewHistogramB, Brushes.Blue, maxRGB);
			}
		}

		/// <summary>
		/// Use this method to calculate an area histogram. We use the RAW
		/// images for all images.
		/// </summary>
		public void CalculateAreaHistogram()
		{
			if (_imageList == null)
			{
				return;
			}

			if (_imageList.Count == 0)
			{
				return;
			}

			// For all images we calculate a histogram
			foreach (var imageData in _imageList)
			{
				Info = _colorBalancingTool.GetRawHistogram(imageData);
			}

			if (_histogramCanvas == null)
			{
				Logger.LogDebug("No histogram canvas");
				return;
			}

			// Get histogram
			double maxArea = _colorBalancingTool.AreaHistogram.Max();
			double maxR = _colorBalancingTool.AreaHistogramR.Max();
			double maxG = _colorBalancingTool.AreaHistogramG.Max();
			double maxB = _colorBalancingTool.AreaHistogramB.Max();
			// The grey overall histogram is included in the shared scale so no line is clipped at
			// the top.
			double maxRGB = Math.Max(maxR, Math.Max(maxG, Math.Max(maxB, maxArea)));

			DrawHistogramLine(_colorBalancingTool.AreaHistogram, Brushes.Gray, maxRGB);
			DrawHistogramLine(_colorBalancingTool.AreaHistogramR, Brushes.Red, maxRGB);
			DrawHistogramLine(_colorBalancingTool.AreaHistogramG, Brushes.Green, maxRGB);
			DrawHistogramLine(_colorBalancingTool.AreaHistogramB, Brushes.Blue, maxRGB);
		}

		/// <summary>
		/// The heading.
		/// </summary>
		public TitleBarViewModel TitleBar { get; private set; }

		/// <summary>
		/// Some info.
		/// </summary>
		public string Info
		{
			get => _info;
			set => Set(ref _info, value);
		}
		private string _info = "";

		/// <summary>
		/// Some info.
		/// </summary>
		public string Message
		{
			get => _message;
			set => Set(ref _message, value);
		}
		private string _message = "";

		/// <summary>
		/// Choose to show histogram or overlap info box.
		/// </summary>
		public bool ShowHistogram
		{
			get => _showHistogram;
			set => Set(ref _showHistogram, value);
		}

		/// <summary>
		/// The image source (for viewing).
		/// </summary>
		public System.Windows.Media.Imaging.BitmapSource ImageSource { get; set; }

		/// <summary>
		/// Image rotation. 
		/// </summary>
		public double ImageRotationAngle
		{
			get => _imageRotationAngle;
			set => Set(ref _imageRotationAngle, value);
		}

		/// <summary>
		/// De-haze limit L
		/// </summary>
		public int DehazeLimitL
		{
			get => _dehazeLimitL;
			set => Set(ref _dehazeLimitL, value);
		}
		private int _dehazeLimitL = 20;

		/// <summary>
		/// De-haze limit H
		/// </summary>
		public int DehazeLimitH
		{
			get => _dehazeLimitH;
			set => Set(ref _dehazeLimitH, value);
		}
		private int _dehazeLimitH = 20;

		private readonly ProjectManager _projectManager;
		private readonly ImageSelection _imageSelection;
		private ColorBalancingTool _colorBalancingTool;
		private bool _showHistogram = false;
		private System.Collections.Generic.List<ImageData> _imageList;
		private Canvas _histogramCanvas = null;
		private double _imageRotationAngle = 0.0;
		private BitmapImage _original = null;

		/// <summary>
		/// Displays the histogram.
		/// </summary>
		private void DrawHistogramLine(double[] histogramData, Brush color, double maxValue)
		{
			// The canvas is 256 high, so y is flipped: count 0 is drawn at the bottom edge and
			// maxValue at the top.
			double yMax = 256.0;

			double x = 0.0;
			// The first point uses bin 1, not bin 0, matching the loop that also starts at 1; bin
			// 0 is never drawn. A bin of 0 maps to y = 256 (bottom), the largest bin to y = 0
			// (top).
			double y = yMax - yMax * histogramData[1] / maxValue;
			if (y < 0)
			{
				y = 0;
			}

			PathFigure pathFigure = new PathFigure();
			pathFigure.StartPoint = new System.Windows.Point(0.0, y);

			PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
			for (int i = 1; i < histogramData.Length; i++)
			{
				double h = histogramData[i];

				x += 1.0;
				y = yMax - yMax * h / maxValue;
				if (y > yMax)
				{
					Logger.LogDebug($"y={y}");
					y = yMax;
				}
				if (y < 0)
				{
					y = 0;
				}

				if (y <= yMax)
				{
					LineSegment lineSegment = new LineSegment();
					lineSegment.Point = new System.Windows.Point(x, y);
					pathSegmentCollection.Add(lineSegment);
				}
			}

			LineSegment lineSegment1 = new LineSegment();
			// Extends the last level two pixels to the right; with 256 bins the line ends at x =
			// 257, inside the 260-wide canvas.
			lineSegment1.Point = new System.Windows.Point(x + 2, y);
			pathSegmentCollection.Add(lineSegment1);

			pathFigure.Segments = pathSegmentCollection;
			PathFigureCollection pathFigureCollection = new PathFigureCollection();
			pathFigureCollection.Add(pathFigure);
			PathGeometry pathGeometry = new PathGeometry();
			pathGeometry.Figures = pathFigureCollection;

			System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
			path.Stroke = color;
			path.StrokeThickness = 1;
			path.Data = pathGeometry;

			_histogramCanvas.Children.Add(path);
		}

		private void ShowImage(string path)
		{
			Uri source = null;

			// Load new image
			if (System.IO.File.Exists(path))
			{
				try
				{
					source = new Uri(path);
					BitmapImage bmp = new BitmapImage();
					bmp.BeginInit();
					// OnLoad reads the whole file now, so the file is not held open after loading,
					// and IgnoreImageCache makes a changed file on disk load fresh.
					bmp.CacheOption = BitmapCacheOption.OnLoad;
					bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
					bmp.UriSource = source;
					bmp.EndInit();

					// Save original if there is one
					_original = bmp;

					this.ImageSource = bmp;
					this.NotifyOfPropertyChange(nameof(ImageSource));
				}
				catch (System.Exception)
				{
					// There is something wrong with this raw file, it cannot be decoded...
					Logger.LogDebug("Unable to load image " + path);
					this.ImageSource = null;
				}
			}
		}

		private System.Drawing.Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
		{
			using (MemoryStream outStream = new MemoryStream())
			{
				BitmapEncoder enc = new BmpBitmapEncoder();
				enc.Frames.Add(BitmapFrame.Create(bitmapImage));
				enc.Save(outStream);
				// The outer Bitmap copies the image decoded from the stream, so the returned
				// bitmap does not rely on the stream disposed when the using block ends.
				System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(new System.Drawing.Bitmap(outStream));

				return bitmap;
			}
		}

		/// <summary>
		/// Convert bitmap to BitmapImage
		/// </summary>
		public static BitmapSource Bitmap2BitmapImage(System.Drawing.Bitmap bitmap)
		{
			using (MemoryStream memory = new MemoryStream())
			{
				bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
				// The stream has to be rewound after saving, otherwise BitmapImage would start
				// reading at its end.
				memory.Position = 0;
				BitmapImage bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				// OnLoad decodes before the using block disposes the stream; Freeze makes the
				// result usable from other threads.
				bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
				bitmapImage.StreamSource = memory;
				bitmapImage.EndInit();
				bitmapImage.Freeze();

				return bitmapImage;
			}
		}

		private void ShowImage(System.Drawing.Bitmap bitmap)
		{
			try
			{
				this.ImageSource = Bitmap2BitmapImage(bitmap);
				this.NotifyOfPropertyChange(nameof(ImageSource));
			}
			catch (System.Exception exception)
			{
				Logger.LogWarning("Unable to show image (bitmap): " + exception.Message);
			}
		}
	}
}
