using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using iXProcess.Project;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.Window;
using DalveRix.Logging;
using MathNet.Numerics;
using Point = System.Windows.Point;
using iXProcess.Utils;
using Emgu.CV.Structure;
using Emgu.CV;
using P1WindowsFoundation.UiTitleBar;
using System.ComponentModel;
using Window = System.Windows.Window;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers
{
	/// <summary>
	/// Image analysis tool
	/// </summary>
	partial class ImageAnalysisWindowViewModel : UiWindow
	{
		#region Private members
		/// <summary>
		/// Project manager
		/// </summary>
		private ProjectManager _projectManager;
		/// <summary>
		/// Image selection
		/// </summary>
		private ImageSelection _imageSelection;
		/// <summary>
		/// List of images to process
		/// </summary>
		private List<ImageData> _imageList = new();
		/// <summary>
		/// Sorted list of ImageData with LineNo and NoInLine
		/// </summary>
		private Dictionary<int, Dictionary<int, ImageData>> _sortedImageList = new();
		/// <summary>
		/// List of overlaps for each images
		/// </summary>
		private Dictionary<ulong, ImageOverlapInfo> _overlapInfoList = new();
		/// <summary>
		/// Name of csv file to save to
		/// </summary>
		private string _csvFileName = "ColorBalancing.csv";
		/// <summary>
		/// Image data index
		/// </summary>
		private int _imageDataIndex;
		/// <summary>
		/// Selected image
		/// </summary>
		private int _imagesSelectedIndex;
		/// <summary>
		/// Information to show
		/// </summary>
		private string _info = "";
		/// <summary>
		/// Id of shown image
		/// </summary>
		private string _imageId = "";
		/// <summary>
		/// Actual preview source
		/// </summary>
		private string _previewSource = "?";
		/// <summary>
		/// Image (source 1) in image box
		/// </summary>
		private BitmapSource? _image1;
		/// <summary>
		/// Image (source 2) in image box
		/// </summary>
		private BitmapSource? _image2;
		/// <summary>
		/// Detailed information
		/// </summary>
		private string _detailedInfo = "";
		/// <summary>
		/// Whether to chow detailed info or not
		/// </summary>
		private bool _showDetailedInfo;
		/// <summary>
		/// Whether to chow histrogram or not
		/// </summary>
		private bool _showHistogram;
		/// <summary>
		/// Whether to chow overlap info or not
		/// </summary>
		private bool _showImageOverlapInfo;
		/// <summary>
		/// Whether to update thumbnail after color balance or not
		/// </summary>
		private bool _updateAfterAdjustment = true;
		/// <summary>
		/// Overlap tool
		/// </summary>
		private ColorBalancingTool _colorBalancingTool;
		/// <summary>
		/// Overlap info of current image
		/// </summary>
		private ImageOverlapInfo _imageOverlapInfo = new(null);
		/// <summary>
		/// Whether to show image names or not
		/// </summary>
		private bool _showImageNames = true;
		/// <summary>
		/// Current original thumbnail
		/// </summary>
		private Thumbnail? _originalThumbnail = null;
		/// <summary>
		/// Current raw left thumbnail
		/// </summary>
		private Thumbnail? _rawThumbnailLeft = null;
		/// <summary>
		/// Current raw right thumbnail
		/// </summary>
		private Thumbnail? _rawThumbnailRight = null;
		/// <summary>
		/// Thumbnail source index
		/// </summary>
		private int _thumbnailSourceIndex;
		/// <summary>
		/// Image source index
		/// </summary>
		private int _imageSourceIndex;
		/// <summary>
		/// Whether polygon is visible or not
		/// </summary>
		private bool _isPolygonVisible;
		/// <summary>
		/// Manages open and back of windows
		/// </summary>
		private readonly IWindowManager _windowManager;
		/// <summary>
		/// Luminosity map viewmodel
		/// </summary>
		private LuminosityMapViewModel _luminosityMapViewModel;
		/// <summary>
		/// Previe manager to use for showing Adjusted Preview
		/// </summary>
		private readonly PreviewsManagement.PreviewsManager _previewsManager;
		/// <summary>
		/// Whether image info on image show o not
		/// </summary>
		private bool _showImageInfo = false;
		/// <summary>
		/// Whether to draw sun line on  image or not
		/// </summary>
		private bool _drawSunAngle = false;
		/// <summary>
		/// Whether to draw intensity lines on  image or not
		/// </summary>
		private bool _drawIntensityLines = false;
		/// <summary>
		/// Whether to draw ground track on  image or not
		/// </summary>
		private bool _drawGroundTrack = false;
		/// <summary>
		/// Whether to draw forward overlap on  image or not
		/// </summary>
		private bool _drawOverlapForward = false;
		/// <summary>
		/// Whether to draw backward overlap on  image or not
		/// </summary>
		private bool _drawOverlapBackward = false;
		/// <summary>
		/// Whether to use gain slider value or not when making thumbnails
		/// </summary>
		private bool _useGainSlider = true;
		/// <summary>
		/// The gain calculated to use calculated (or not) when making thumbnails
		/// </summary>
		private bool _useCalculatedGain = true;
		/// <summary>
		/// The gain calculated from exposure with gimbals untilt to use calculated (or not) when making thumbnails
		/// </summary>
		private bool _useExposureGain;
		/// <summary>
		/// Whether to use line gain value or not when making thumbnails
		/// </summary>
		private bool _useLineGain = true;
		/// <summary>
		/// Whether to use line gain value trend or not when making thumbnails
		/// </summary>
		private bool _useLineGainTrend = true;
		/// <summary>
		/// Whether to use smoothened/tilted gain or not
		/// </summary>
		private bool _useLineGainSmoothing = true;
		/// <summary>
		/// Whether to use sidelap gain to make thumbnails
		/// </summary>
		private bool _useSidelapGain;
		/// <summary>
		/// Whether to use gradient in x direction to make thumbnails
		/// </summary>
		private bool _useGradientX = true;
		/// <summary>
		/// Whether to use gradient in y direction to make thumbnails
		/// </summary>
		private bool _useGradientY = true;
		/// <summary>
		/// Whether to use overlap difference when calculating gradient
		/// </summary>
		private bool _useOverlapDifference;
		/// <summary>
		/// Whether to use coefficients for line average from calculations or not when making thumbnails
		/// </summary>
		private bool _useLineCoefficients = true;
		/// <summary>
		/// Whether to use the mid tone average intensity in calculations
		/// </summary>
		private bool _useMidToneAverage = true;
		/// <summary>
		/// Whether to use separate lines in de-haze or the whole thumbnail
		/// </summary>
		private bool _useDeHazePerColor;
		/// <summary>
		/// Coefficients for line average front preview
		/// </summary>
		private Dictionary<Thumbnail.Source, Dictionary<int, Tuple<double, double, double>>> _lineCoefficients = new();
		/// <summary>
		/// Coefficients for front preview in X direction
		/// </summary>
		private double[] _coefficientSumX = new double[3];
		/// <summary>
		/// Coefficients for front preview in Y direction
		/// </summary>
		private double[] _coefficientSumY = new double[3];
		/// <summary>
		/// The gain we test to create new thumbnails
		/// </summary>
		private int _gain100 = 100;
		/// <summary>
		/// The gain we test to create new thumbnails
		/// </summary>
		private double _gain = 1;

		/// <summary>
		/// The coefficients to map dehaze mapping low test
		/// </summary>
		private int _dehazeLimitL = 2 * 510;
		/// <summary>
		/// The coefficients to map dehaze mapping high test
		/// </summary>
		private int _dehazeLimitH = 2 * 5010;
		/// <summary>
		/// The coefficients to map dehaze mapping balance
		/// </summary>
		private double _dehazeBalance = 0.23;


		/// <summary>
		/// Label for first accumulated + slider
		/// </summary>
		private string _sliderLabel0 = "Left:";
		/// <summary>
		/// Label for first accumulated + slider
		/// </summary>
		private string _sliderLabel1 = "Mid:";
		/// <summary>
		/// Label for first accumulated + slider
		/// </summary>
		private string _sliderLabel2 = "Right:";
		/// <summary>
		/// Slider mode for calculations
		/// </summary>
		private SliderMode _sliderMode;
		/// <summary>
		/// Current value this.LeftRight X Gradient right
		/// </summary>
		private int _sliderValue0;
		/// <summary>
		/// Current value this.LeftRight X Gradient right
		/// </summary>
		private int _sliderValue1;
		/// <summary>
		/// Current value this.LeftRight X Gradient right
		/// </summary>
		private int _sliderValue2;
		/// <summary>
		/// The offset of smoothing line
		/// </summary>
		private double _smoothOffset;
		/// <summary>
		/// The factor of smoothing. kan be negative or positive to neutralize or exagerate
		/// </summary>
		private double _smoothFactor = 1;
		/// <summary>
		/// The factor of difference
		/// </summary>
		private double _differenceGain = 1;
		/// <summary>
		/// Canvas for color balance tool
		/// </summary>
		private Canvas? _histogramCanvas = null;

		/// <summary>
		/// List of line numbers
		/// </summary>
		private List<int> _lineNoList = new List<int>();

		/// <summary>
		/// Dictionaries for exposure deviation analysis
		/// </summary>
		private Dictionary<ulong, ExposureData> _exposureDatalist = new();
		/// <summary>
		/// List of new thumbnails with changes
		/// </summary>
		private Dictionary<ulong, double> _newAverageList = new();
		/// <summary>
		/// List of sidelaps for each lines
		/// </summary>
		private List<LineOverlapInfo> _lineOverlapInfoList = new();
		/// <summary>
		/// List of overlap to check overlap with a given entities later
		/// </summary>
		private Dictionary<string, OverlapIntensity> _overlapIntensityList = new();
		/// <summary>
		/// List of sidelap info for each images in a given row, sorted by NoInLine
		/// </summary>
		private SortedDictionary<int, LineInfo> _lineInfoList = new();
		/// <summary>
		/// List of gains and relative gains for each line, key is lineNo
		/// </summary>
		private SortedDictionary<int, double> _lineGainList = new();
		/// <summary>
		/// List of first order coefficients from overlap longitudinal tilt between lines, key is LineNo
		/// </summary>
		private SortedDictionary<int, double> _lineGainP1List = new();
		/// <summary>
		/// Average intensity of each image
		/// </summary>
		private List<double> _averageIntensityList = new();

		public ImageAnalysisWindowViewModel(IWindowManager windowManager, IPreviewKeyboardHandler keyboardHandler, ProjectManager projectManager, PreviewsManagement.PreviewsManager previewsManager, ImageSelection imageSelection) :
		base("ImageAnalysis", "Image Analysis", keyboardHandler)
		{
			_projectManager = projectManager;
			_previewsManager = previewsManager;
			_imageSelection = imageSelection;
			_colorBalancingTool = new ColorBalancingTool(projectManager);

			ThumbnailSource = _thumbnailSources.Values.ToList();
			ImageSource = _imageSources.Values.ToList();
			_windowManager = windowManager;
			_luminosityMapViewModel = new LuminosityMapViewModel(keyboardHandler, this);
			_luminosityMapViewModel.SetOverlapInfoList(ref _overlapInfoList);
		}

		protected override void OnViewLoaded(object view)
		{
			TitleBar = new TitleBarViewModel(this, () => TryCloseAsync(), false, "")
			{
				MinimizeButtonVisibility = Visibility.Collapsed
			};
			NotifyOfPropertyChange(nameof(TitleBar));

			ImageAnalysisWindowView? analysisView = view as ImageAnalysisWindowView;
			if (analysisView != null)
			{
				_histogramCanvas = analysisView.Histogram;
			}

			base.OnViewLoaded(view);
		}

		/// <summary>
		/// Open window with model
		/// </summary>
		private void OpenWindowWithModel(UiWindow viewModel)
		{
			if (viewModel == null)
			{
				return;
			}

			Window window = null;
			if (!viewModel.IsActive)
			{
				_windowManager.ShowWindowAsync(viewModel);
			}
			else
			{
				window = viewModel.GetView() as Window;
				if (window != null)
				{
					window.Activate();
					if (window.WindowState == WindowState.Minimized)
					{
						window.WindowState = WindowState.Normal;
					}
				}
			}
		}

		/// <summary>
		/// Handle key press
		/// </summary>
		public override void OnPreviewKeyDown(object sender, KeyEventArgs args)
		{
			// turn off warning on reentrant sequence (Tab and Shift-Tab)  
			args.Handled = true;

			bool shiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
			bool ctrlDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

			switch (args.Key)
			{
				case Key.Space:
					if (_isPolygonVisible)
					{
						if (shiftDown)
						{
							OnShowPolygons(true);
						}
						else
						{
							OnHidePolygons();
						}
					}
					else
					{
						if (shiftDown)
						{
							OnShowPolygons(false);
						}
						else
						{
							OnShowPolygon();
						}
					}
					break;

				case Key.D:
					if (ctrlDown)
					{
						OnShowColorBalancedPreview();
					}
					else
					{
						OnShowColorBalancedDifference();
					}
					break;

				case Key.W:
					OnSmoothImageY();
					break;

				case Key.Q:
					OnSmoothImageX();
					break;

					// select slider mode
				case Key.F1:
					SetSliderMode(SliderMode.GradientX);
					break;
				case Key.F2:
					SetSliderMode(SliderMode.GradientY);
					break;
				case Key.F3:
					SetSliderMode(SliderMode.Dehaze);
					break;
				case Key.F4:
					SetSliderMode(SliderMode.Smoothing);
					break;
				case Key.F5:
					SetSliderMode(SliderMode.DifferenceGain);
					break;

				case Key.B:
					if (ctrlDown)
					{
						BendImageExtAllX();
					}
					else if (shiftDown)
					{
						BendImageExtX();
					}
					else
					{
						BendImageX();
					}
					break;

				case Key.H:
					ShowThumbnailHistogram();
					break;

				case Key.Home:
					// Shift flips the ordering to descending.
					OnOrderAllLines(!shiftDown, null);
					break;

				case Key.PageUp:
					OnOrderLine(ThumbnailOrder.Order.Front, !shiftDown);
					break;

				case Key.PageDown:
					OnOrderLine(ThumbnailOrder.Order.Back, !shiftDown);
					break;

				case Key.OemMinus:
					OnRemoveColorBalanceFlags();
					break;

				case Key.OemPlus:
					OnSetColorBalanceFlags();
					break;

				case Key.Add:
					if (ctrlDown)
					{
						OnOrderImage(ThumbnailOrder.Order.Forward);
					}
					else
					{
						OnOrderImage(ThumbnailOrder.Order.Front);
					}
					break;

				case Key.Subtract:
					// This is a non-short-circuit AND of two bools, so both modifiers must be
					// down.
					if (ctrlDown & shiftDown)
					{
						OnOrderLine(ThumbnailOrder.Order.Back, true);
					}
					else if (ctrlDown)
					{
						OnOrderImage(ThumbnailOrder.Order.Backward);
					}
					else
					{
						OnOrderImage(ThumbnailOrder.Order.Back);
					}
					break;

				case Key.Multiply:
					OnOrderImage(ThumbnailOrder.Order.Rank);
					break;

				case Key.M: // m is for mission map
					OnOpenLuminosityMapWindow();
					_luminosityMapViewModel.OnRefresh();
					break;

				case Key.R:
					OnCalculateAll();
					break;

				case Key.C:
					ShowImageOverlapInfo = !ShowImageOverlapInfo;
					break;

				case Key.L:
					ExposureBalance1();
					break;

				case Key.O:
					if (shiftDown)
					{
						OnOverlapCalcAll();
					}
					else
					{
						OnOverlapAllLinesCalc();
					}
					break;

				case Key.I:
					if (ShowDetailedInfo)
					{
						ShowDetailedInfo = false;
					}
					else
					{
						OnShowInfo();
					}
					break;

					// Display overlaps
				case Key.NumPad8:
					OnShowForwardOverlap(!ctrlDown);
					break;
				case Key.NumPad2:
					OnShowBackwardOverlap(!ctrlDown);
					break;
				case Key.NumPad4:
					OnShowLeftOverlap(!ctrlDown, 0);
					break;
				case Key.NumPad1:
					OnShowLeftOverlap(!ctrlDown, 1);
					break;
				case Key.NumPad6:
					OnShowRightOverlap(!ctrlDown, 0);
					break;
				case Key.NumPad3:
					OnShowRightOverlap(!ctrlDown, 1);
					break;

				case Key.A:
					OnNewThumbnailsBasedOnAccumulatedAdjustments();
					break;

				case Key.G:
					OnCalcGradient(0);
					break;

				case Key.S:
					if (ctrlDown)
					{
						OnCalculateFinalAdjustments();
					}
					else
					{
						OnAnalyzeSidelap();
					}
					break;

				case Key.X:
					if (shiftDown)
					{
						ClearAllUseMarks();
					}

					// Shift first clears all other gain and gradient choices, so X becomes the
					// only one used.
					UseGradientX = true;
					break;

				case Key.Y:
					if (shiftDown)
					{
						ClearAllUseMarks();
					}

					UseGradientY = true;
					break;

				case Key.T:
					if (ctrlDown)
					{
						OnNewLineThumbnails();
					}
					else if (shiftDown)
					{
						OnGenerateThumbnails(null);
					}
					else
					{
						OnNewThumbnail();
					}
					break;

				case Key.U:
					if (shiftDown)
					{
						OnRemoveThumbnails();
					}
					else
					{
						OnClearThumbnail();
					}
					break;

				case Key.Left:
					OnPrevious();
					break;

				case Key.Right:
					OnNext();
					break;

					// select which gain to use when making preview thumbnails
				case Key.D0:
					ClearAllUseMarks();
					break;
				case Key.D1:
					ClearAllUseMarks();
					UseGradientX = true;
					UseGradientY = true;
					break;
				case Key.D2:
					ClearAllUseMarks();
					UseCalculatedGain = true;
					break;
				case Key.D3:
					ClearAllUseMarks();
					UseGainSlider = true;
					break;

				default:
					args.Handled = false; // turn back on warning on reentrant sequence (Tab and Shift-Tab)   
					base.OnPreviewKeyDown(sender, args);
					break;
			}
		}

		/// <summary>
		/// Unload image
		/// </summary>
		private void UnloadImage()
		{
			Info = "No image selected";
			_originalThumbnail = null;
			_imageList = new();
			Images.Clear();
			ImageDataIndex = 0;
			OnHidePolygons();
		}

		/// <summary>
		/// Load image
		/// </summary>
		private Task LoadImage(ImageData imageData)
		{
			// The steps run one after another on a worker thread: preview, then raw, then overlap.
			// The overlap update is marshalled to the UI thread because it sets bound properties.
			return Task.Run(() =>
			{
				LoadPreviewImage(imageData).Wait();
				LoadImageFromRawFile(imageData).Wait();
				Application.Current.Dispatcher.Invoke(() =>
				{
					UpdateOverlap(imageData);
				});
			});
		}

		/// <summary>
		/// Redisplay image in case user has switch thumbnail attribute
		/// </summary>
		private void RefreshImage()
		{
			if (_imageList.Count > 0)
			{
				// LoadImage is not awaited, so DisplayImage shows whatever _originalThumbnail
				// holds at this moment. The finished load redisplays it again.
				LoadImage(_imageList[ImageDataIndex]);
				DisplayImage(_originalThumbnail!);
			}
		}

		/// <summary>
		/// Load and calculate overlap information for given thumbnail
		/// </summary>
		private ImageOverlapInfo UpdateOverlap(ImageData imageData)
		{
			ImageOverlapInfo info = GetImageOverlapInfo(imageData);
			_overlapInfoList[imageData.ImageID] = info;
			UpdateOverlapInfo();
			return info;
		}

		/// <summary>
		/// Load selected preview image
		/// </summary>
		private Task LoadPreviewImage(ImageData imageData)
		{
			Info = "Loading..";
			return Task.Run(() =>
			{
				// The thumbnail is built on a worker thread and only handed to the UI through the
				// dispatcher call below.
				_originalThumbnail = new Thumbnail(_projectManager, imageData, GetSelectedPreviewSource());

				if (_drawIntensityLines) _originalThumbnail.DrawIntensityLines();
				if (_drawSunAngle) _originalThumbnail.DrawSunLine();
				if (_drawGroundTrack) _originalThumbnail.DrawGroundTrack();
				if (_drawOverlapForward) _originalThumbnail.DrawOverlap(_originalThumbnail.ImageData.ForwardOverlap);
				if (_drawOverlapBackward) _originalThumbnail.DrawOverlap(_originalThumbnail.ImageData.BackwardOverlap);

				Application.Current.Dispatcher.Invoke(() => DisplayImage(_originalThumbnail!));
			});
		}

		/// <summary>
		/// Load IIQ raw image
		/// </summary>
		private Task LoadImageFromRawFile(ImageData imageData)
		{
			Info = "Loading from IIQ..";
			return Task.Run(() =>
			{
				// Raw thumbnails always get intensity and sun lines, whatever the draw toggles
				// say.
				_rawThumbnailLeft = new Thumbnail(_projectManager, imageData, Thumbnail.Source.SourceRawLeft);
				_rawThumbnailLeft.DrawIntensityLines();
				_rawThumbnailLeft.DrawSunLine();

				_rawThumbnailRight = new Thumbnail(_projectManager, imageData, Thumbnail.Source.SourceRawRight);
				_rawThumbnailRight.DrawIntensityLines();
				_rawThumbnailRight.DrawSunLine();

				Application.Current.Dispatcher.Invoke(() => DisplayImage(_originalThumbnail!));
			});
		}


		/// <summary>
		/// Get selected preview source
		/// </summary>
		private Thumbnail.Source GetSelectedPreviewSource()
		{
			try
			{
				return (Thumbnail.Source) _thumbnailSourceIndex;
			}
			catch (Exception e)
			{
				Logger.LogWarning("GetSelectedPreviewSource Exception: " + e.Message);
			}

			//default
			return Thumbnail.Source.SourcePreviewAuto;
		}


		/// <summary>
		/// Display image in UI
		/// </summary>
		private void DisplayImage(Thumbnail thumbnail)
		{
			ImageId = "";

			if (thumbnail == null)
			{
				Info = "No such thumbnail";
				PreviewSource = "";

				Image1 = null;
				return;
			}

			string? replaceInfo = null;

			Thumbnail infoThumbnail = thumbnail;
			switch ((Thumbnail.Source) ThumbnailSourceIndex)
			{
				case Thumbnail.Source.SourcePreviewAuto:
				case Thumbnail.Source.SourcePreview:
				case Thumbnail.Source.SourcePreviewFromIIQ:
				case Thumbnail.Source.SourcePreviewAdjusted:
				case Thumbnail.Source.SourcePreviewAdjustedTemp:
				case Thumbnail.Source.SourcePreviewThumbnailAnalyzed:
				case Thumbnail.Source.SourcePreviewColorBalanced:
					switch ((ImageSourceType) ImageSourceIndex)
					{
						case ImageSourceType.ImageSourceOriginal:
							Image1 = thumbnail.GetBitmapSource();
							Image2 = null;

							break;

						case ImageSourceType.ImageSourceBalanced:
						{
							string info = "ExpDev";
							float expDev = thumbnail.GetExposureDeviation();
							// Exposure deviation is in stops and halves or doubles the gain per
							// stop. A deviation of 1 with a slider gain of 1 gives 2^-1 = 0.5.
							double exposureGain = Math.Pow(2d, -expDev * _gain);

							// Precedence, lowest to highest: exposure deviation, then the stored
							// image gain, then any slider gain other than 1.0.
							if (thumbnail.ImageData.IsThumbnailColorbalancingSet)
							{
								info = "Img";
								exposureGain = thumbnail.ImageData.ThumbnailGain;
							}

							if (_gain != 1.0)
							{
								info = "Gain";
								exposureGain = _gain;
							}

							Image1 = thumbnail.GetBitmapSource();
							Image2 = thumbnail.GetBalancedBitmapSource(exposureGain);
							// Reports the deviation of the balanced result so the effect of the
							// chosen gain can be seen.
							float newExpDev = thumbnail.GetExposureDeviation(thumbnail.BalancedImage);

							replaceInfo = $"Balanced: Exp: {newExpDev:F2}  Gain:{exposureGain:F2} ({info})";
						}

							break;
					}

					break;

				case Thumbnail.Source.SourceRawLeft:
					// Both raw halves are shown side by side. Only the info source differs between
					// the two raw cases.
					Image1 = _rawThumbnailLeft.GetBitmapSource();
					Image2 = _rawThumbnailRight.GetBitmapSource();

					infoThumbnail = _rawThumbnailLeft;
					break;

				case Thumbnail.Source.SourceRawRight:
					Image1 = _rawThumbnailLeft.GetBitmapSource();
					Image2 = _rawThumbnailRight.GetBitmapSource();

					infoThumbnail = _rawThumbnailRight;
					break;

				default:
					Logger.LogWarning($"Unhandled thumbnail source {ThumbnailSource}");
					break;
			}

			if (Image1 == null)
			{
				Info = $"{infoThumbnail!.PreviewSource} Not available";
				return;
			}

			// The balanced view replaces the standard info line entirely.
			if (replaceInfo != null)
			{
				Info = replaceInfo;
				return;
			}

			ImageId = _originalThumbnail!.ImageData.NiceName!;
			var position = infoThumbnail.ImageData.TriggerPosition;
			double sunAngle = infoThumbnail.ImageData.SunAngleAzimuth;
			double[] coefficients = infoThumbnail.IntensityCoefficientsX;
			double thumbnailAverage = _originalThumbnail.AverageIntensity;
			double midAverage = _originalThumbnail.GetAverageOfMidTones(_originalThumbnail.OriginalImage!);
			float expDeviation = thumbnail.GetExposureDeviation();
			var img = _originalThumbnail.OriginalImage!;
			double stitchError = _originalThumbnail.GetStitchError(img);
			Info =
				$"{infoThumbnail.PreviewSource} Avg: {thumbnailAverage:F2} AvgMid= {midAverage:F2} Exp: {expDeviation} Yaw: {position?.Yaw:F2} Sun: {sunAngle:F2} Err={stitchError:F2}   p2={coefficients[2]:F5} p1={coefficients[1]:F2} p0={coefficients[0]:F2}";
		}

		/// <summary>
		/// Check wheter this images is before or after the overlaps
		/// </summary>
		private bool IsForwardUpRelatedToSensor(ImageData? imageData)
		{
			// Our images are not really sorted in the sensor fly direction
			bool isUpsideDown = false;
			ImageData? otherImage;
			if (imageData.ForwardOverlap != null)
			{
				// We check for forwards
				otherImage = imageData.ForwardOverlap.FromImageId == imageData.UniqueID ? imageData.ForwardOverlap.ToImage : imageData.ForwardOverlap.FromImage;
				if (otherImage != null)
				{
					if (otherImage!.ImageID < imageData.ImageID)
					{
						isUpsideDown = true; // not related to sensor
					}

					return !isUpsideDown;
				}
				// fall through
			}

			// We check for backwards
			if (imageData.BackwardOverlap != null)
			{
				otherImage = imageData.BackwardOverlap.FromImageId == imageData.UniqueID ? imageData.BackwardOverlap.ToImage : imageData.BackwardOverlap.FromImage;
				if (otherImage != null && otherImage?.ImageID > imageData.ImageID)
				{
					isUpsideDown = true; // not related to sensor
				}
			}

			return !isUpsideDown;
		}

		/// <summary>
		/// Save a csv file with supplied data
		/// </summary>
		public string? SaveCsvFile(string csv, string? fileName = null)
		{
			try
			{
				using (var dialog = new System.Windows.Forms.SaveFileDialog())
				{
					dialog.FileName = fileName;
					dialog.Filter = "CSV (*.csv)|*.csv|All files (*.*)|*.*";
					dialog.FilterIndex = 1;
					dialog.DefaultExt = "csv";
					dialog.CheckPathExists = true;
					dialog.CheckFileExists = false;

					// Cancelling the dialog returns null, and callers store that result.
					if (dialog.ShowFileDialog() == System.Windows.Forms.DialogResult.OK)
					{
						fileName = dialog.FileName;
					}
					else
					{
						return null;
					}
				}

				string symNoAssignedIdsString = csv;
				if (fileName == null)
				{
					return null;
				}

				try
				{
					// FileMode.Create truncates an existing file.
					var fileStream = System.IO.File.Open(fileName!, System.IO.FileMode.Create);
					fileStream.Write(Encoding.UTF8.GetBytes(symNoAssignedIdsString));
					fileStream.Close();

					return fileName;
				}
				catch (Exception e)
				{
					Logger.LogWarning("SaveCsvFile: Could not open file. " + e.Message);
				}
			}
			catch (Exception e)
			{
				Logger.LogWarning("SaveCsvFile Exception: " + e.Message);
			}


			return null;
		}

		/// <summary>
		/// Get overlap info for an image
		/// </summary>
		public ImageOverlapInfo GetImageOverlapInfo(ImageData imageData, bool useOverlap = true, bool useLeft = true, bool useRight = true)
		{
			ImageOverlapInfo info = new(imageData);
			Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());
			if (thumbnail.OriginalImage == null)
			{
				// No image means every average stays at its default and Calculate is skipped.
				return info;
			}

			// When the image runs against the sensor, forward and backward overlaps are swapped.
			// This keeps "forward" meaning the same image side for every image.
			bool isUpsideDown = !IsForwardUpRelatedToSensor(imageData);
			Overlap forwardOverlap = isUpsideDown ? thumbnail.ImageData.BackwardOverlap : thumbnail.ImageData.ForwardOverlap;
			Overlap backwardOverlap = isUpsideDown ? thumbnail.ImageData.ForwardOverlap : thumbnail.ImageData.BackwardOverlap;
			Sidelap rightSidelap = thumbnail.ImageData.RightSidelap;
			Sidelap leftSidelap = thumbnail.ImageData.LeftSidelap;
			info.IsForwardUpRelatedToSensor = !isUpsideDown;

			double average;
			double averageMid;
			// Calls run from Parallel.ForEach in BuildImageOverlapInfoList, and these two average
			// calls are serialised on this instance.
			lock (this)
			{
				average = thumbnail.GetAverageImage(thumbnail.OriginalImage!);
				averageMid = thumbnail.GetAverageOfMidTones(thumbnail.OriginalImage!);
			}

			// Each stored value is either the plain average or the mid-tone average, picked by
			// _useMidToneAverage, so all fields of one info use the same measure.
			info.Average = _useMidToneAverage ? averageMid : average;
			ImageData? otherImage;
			if (useOverlap)
			{
				// ThisX values measure this image inside the overlap, and OtherX values measure
				// the neighbour over the same area.
				thumbnail.GetOverlapImage(forwardOverlap, out average, out averageMid, out otherImage);
				info.ThisForwardAverage = _useMidToneAverage ? averageMid : average;
				info.ForwardImage = otherImage;
				thumbnail.GetOverlapImage(backwardOverlap, out average, out averageMid, out otherImage);
				info.ThisBackwardAverage = _useMidToneAverage ? averageMid : average;
				info.BackwardImage = otherImage;

				thumbnail.GetOverlapOfOtherImage(forwardOverlap, out average, out averageMid, out otherImage);
				info.OtherForwardAverage = _useMidToneAverage ? averageMid : average;
				thumbnail.GetOverlapOfOtherImage(backwardOverlap, out average, out averageMid, out otherImage);
				info.OtherBackwardAverage = _useMidToneAverage ? averageMid : average;
			}

			if (leftSidelap != null && useLeft)
			{
				// Only the first two overlaps of a sidelap are used; any further ones are ignored.
				if (leftSidelap.Overlaps.Count > 0)
				{
					Overlap? leftOverlap = leftSidelap.Overlaps[0];
					thumbnail.GetOverlapImage(leftOverlap, out average, out averageMid, out otherImage);
					info.ThisLeft0Average = _useMidToneAverage ? averageMid : average;
					info.Left0Image = otherImage;
					thumbnail.GetOverlapOfOtherImage(leftOverlap, out average, out averageMid, out otherImage);
					info.OtherLeft0Average = _useMidToneAverage ? averageMid : average;
				}

				if (leftSidelap.Overlaps.Count > 1)
				{
					Overlap? leftOverlap = leftSidelap.Overlaps[1];
					thumbnail.GetOverlapImage(leftOverlap, out average, out averageMid, out otherImage);
					info.ThisLeft1Average = _useMidToneAverage ? averageMid : average;
					info.Left1Image = otherImage;
					thumbnail.GetOverlapOfOtherImage(leftOverlap, out average, out averageMid, out otherImage);
					info.OtherLeft1Average = _useMidToneAverage ? averageMid : average;
				}
			}

			if (rightSidelap != null && useRight)
			{
				if (rightSidelap.Overlaps.Count > 0)
				{
					Overlap? rightOverlap = rightSidelap.Overlaps[0];
					thumbnail.GetOverlapImage(rightOverlap, out average, out averageMid, out otherImage);
					info.ThisRight0Average = _useMidToneAverage ? averageMid : average;
					info.Right0Image = otherImage;
					thumbnail.GetOverlapOfOtherImage(rightOverlap, out average, out averageMid, out otherImage);
					info.OtherRight0Average = _useMidToneAverage ? averageMid : average;
				}

				if (rightSidelap.Overlaps.Count > 1)
				{
					Overlap? rightOverlap = rightSidelap.Overlaps[1];
					thumbnail.GetOverlapImage(rightOverlap, out average, out averageMid, out otherImage);
					info.ThisRight1Average = _useMidToneAverage ? averageMid : average;
					info.Right1Image = otherImage;
					thumbnail.GetOverlapOfOtherImage(rightOverlap, out average, out averageMid, out otherImage);
					info.OtherRight1Average = _useMidToneAverage ? averageMid : average;
				}
			}

			// Calculate runs after every field is filled, so its results cover only the overlaps
			// gathered above.
			info.Calculate();
			return info;
		}

		/// <summary>
		/// Load and calculate overlap info for all images and wait for it
		/// </summary>
		private Task LoadAndCalculate()
		{
			return Task.Run(() =>
			{
				OnLoadImages();
				// Overlap info must exist before sidelap analysis, which builds line info from
				// _overlapInfoList.
				BuildImageOverlapInfoList().Wait();
				OnAnalyzeSidelap();
			});
		}

		/// <summary>
		/// UI Update Intil after heavy work
		/// </summary>
		private void UpdateUI(string info = "Done")
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				// Assumes an image is loaded; _originalThumbnail is dereferenced without a check.
				_originalThumbnail.Reload();
				UpdateOverlap(_originalThumbnail.ImageData);
				DisplayImage(_originalThumbnail!);
				Info = info;
			});
		}

		/// <summary>
		/// Close this
		/// </summary>
		public void OnClose()
		{
			TryCloseAsync();
		}

		/// <summary>
		/// Read selected images
		/// </summary>
		public void OnLoadImages()
		{
			// Sort key is LineNo * 10000 + NoInLine, so line 3, image 12 gives 30012. Lines stay
			// grouped only while NoInLine stays below 10000.
			_imageList = _imageSelection.GetHighlightedImages().OrderBy(i => i.LineNo * 10000 + i.NoInLine).ToList();
			Info = $"{_imageList.Count} images selected";
			if (_imageList.Count > 0)
			{
				ImageDataIndex = 0;
				LoadImage(_imageList[ImageDataIndex]);
				_lineNoList.Clear();
				Images.Clear();
				_sortedImageList.Clear();
				OnClearAdjustmentsLists();


				foreach (var imageData in _imageList)
				{
					Images.Add(new ImageInfo(imageData));
					if (!_lineNoList.Contains(imageData.LineNo))
					{
						_lineNoList.Add(imageData.LineNo);
					}

					int lineNo = imageData.LineNo;
					int noInLine = imageData.NoInLine;

					if (!_sortedImageList.ContainsKey(lineNo))
					{
						_sortedImageList.Add(lineNo, new Dictionary<int, ImageData>());
					}

					Dictionary<int, ImageData>? line = _sortedImageList[lineNo];
					// When two images share a line and position, the first one seen is kept and
					// the later one is only logged.
					if (line.ContainsKey(noInLine))
					{
						Logger.LogWarning("Duplicate image found (" + imageData.NiceName + ") - we ignore second image");
					}
					else
					{
						line.Add(noInLine, imageData);
					}
				}

				// Later per-line loops walk this list in ascending line order and rely on that
				// order.
				_lineNoList.Sort();
			}
			else
			{
				UnloadImage();
			}
		}

		public List<ImageData> GetSelectedImages()
		{
			return _imageSelection.GetHighlightedImages().OrderBy(i => i.LineNo * 10000 + i.NoInLine).ToList();
		}

		/// <summary>
		/// Previous image
		/// </summary>
		public void OnPrevious()
		{
			// The guard keeps the index inside the list, so navigation stops at both ends.
			if (_imageDataIndex > 0)
			{
				ImageDataIndex--;
				LoadImage(_imageList[_imageDataIndex]);
			}
		}

		/// <summary>
		/// Next image
		/// </summary>
		public void OnNext()
		{
			if (_imageDataIndex < _imageList.Count - 1)
			{
				ImageDataIndex++;
				LoadImage(_imageList[_imageDataIndex]);
			}
		}

		/// <summary>
		/// Calculate all overlaps
		/// </summary>
		public Task OnCalculateAll()
		{
			return Task.Run(() =>
			{
				BuildImageOverlapInfoList().Wait();
				OnAnalyzeSidelap();
				UpdateUI("Done");
			});
		}

		/// <summary>
		/// Calculate all overlaps
		/// </summary>
		public Task OnCalcGradient(int lineNo = 0)
		{
			// The trend line is drawn on the current thumbnail, so one must be loaded even when
			// all images are analysed.
			if (_originalThumbnail == null)
			{
				Info = "No original thumbnail";
				return Task.FromResult(false);
			}

			Info = "Calculating..";
			return Task.Run(() =>
			{
				List<Tuple<double, double, double>>? intensityCoefficientsListX = new();
				List<Tuple<double, double, double>>? intensityCoefficientsListY = new();
				List<double>? averageListX = new();
				List<double>? averageListY = new();
				double[] totalX = new double[3];
				double[] totalY = new double[3];

				int i = 0;
				var imageList = _imageList;
				// Line 0 means all images. Any other value restricts the average to that line.
				if (lineNo != 0)
				{
					imageList = _imageList.Where(g => g.LineNo == lineNo).ToList();
				}

				foreach (var imageData in imageList)
				{
					Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());
					thumbnail.DrawIntensityLines();

					var x = thumbnail.IntensityCoefficientsX;
					intensityCoefficientsListX.Add(new Tuple<double, double, double>(x[0], x[1], x[2]));
					totalX[0] += x[0];
					totalX[1] += x[1];
					totalX[2] += x[2];

					averageListX.Add(thumbnail.AverageIntensity);

					var y = thumbnail.IntensityCoefficientsY;
					intensityCoefficientsListY.Add(new Tuple<double, double, double>(y[0], y[1], y[2]));
					totalY[0] += y[0];
					totalY[1] += y[1];
					totalY[2] += y[2];

					averageListY.Add(thumbnail.AverageIntensity);

					Application.Current.Dispatcher.Invoke(() => { Info = $"{++i}/{imageList.Count} X: P2={x[2]:F5} P1={x[1]:F2} P0={x[0]:F2} Y: P2={y[2]:F5} P1={y[1]:F2} P0={y[0]:F2}"; });
				}

				// These are mean coefficients over the images. An empty list gives 0/0 = NaN.
				_coefficientSumX[0] = totalX[0] / imageList.Count;
				_coefficientSumX[1] = totalX[1] / imageList.Count;
				_coefficientSumX[2] = totalX[2] / imageList.Count;
				_coefficientSumY[0] = totalY[0] / imageList.Count;
				_coefficientSumY[1] = totalY[1] / imageList.Count;
				_coefficientSumY[2] = totalY[2] / imageList.Count;

				Application.Current.Dispatcher.Invoke(() =>
				{
					_originalThumbnail.DrawTrendLineX(_coefficientSumX);
					_originalThumbnail.DrawTrendLineY(_coefficientSumY);
					DisplayImage(_originalThumbnail!);
					// Only the X list is kept; the Y averages are the same thumbnail averages.
					_averageIntensityList = averageListX;

					Info =
						$"Average: X: P2={_coefficientSumX[2]:F7} P1={_coefficientSumX[1]:F4} P0={_coefficientSumX[0]:F4} Y: P2={_coefficientSumY[2]:F7} P1={_coefficientSumY[1]:F4} P0={_coefficientSumY[0]:F4}";

					// The offset term is dropped after drawing, so generated thumbnails get only
					// slope and curvature and keep their brightness level.
					_coefficientSumX[0] = 0;
					_coefficientSumY[0] = 0;
				});
			});
		}

		/// <summary>
		/// Create selected thumbnail based on calculations
		/// </summary>
		public Task OnGenerateThumbnails(List<ImageData>? list = null)
		{
			Info = "Thumbnails..";
			if (list == null)
			{
				list = _imageList;
			}

			return Task.Run(() =>
			{
				int i = 0;
				Parallel.ForEach(list, imageData =>
				{
					i++;
					double[] coefficientsOfTrendLine = new double[3];
					bool flightDirection = false; // Needed to change coefficient direction from flight direction 
					Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());

					// create new thumbnail based on mixed gain and x and y trend lines
					double gain = 1;
					if (UseGainSlider)
					{
						gain = _gain;
					}

					if (_useCalculatedGain)
					{
						gain *= thumbnail.ImageData.ThumbnailGain;
					}

					if (_useLineGain)
					{
						if (_lineGainList.ContainsKey(imageData.LineNo))
						{
							gain *= _lineGainList[imageData.LineNo];

							if (_lineGainP1List.ContainsKey(imageData.LineNo))
							{
								// also adjust X coefficients for each image, so we can smoothen
								if (thumbnail.OriginalImage != null)
								{
									// We have two gradients above each other, It may not be aligned completely. This should fix it
									double gainP1 = _lineGainP1List[imageData.LineNo];

									// With the slider away from 1 by more than 0.01, it scales the
									// tilt by (gain - 1) × 4. Slider 1.25 leaves the tilt as is,
									// and 1.5 doubles it.
									if (Math.Abs(_gain - 1.0d) > 0.01)
									{
										gainP1 *= (_gain - 1) * 4;
									}

									// The line runs from -gainP1/2 at column 0 to +gainP1/2 at the
									// right edge, crossing zero at the centre. With gainP1 = 0.4
									// and 400 columns, it goes from -0.2 to +0.2.
									coefficientsOfTrendLine[0] = -gainP1 / 2; // adding optimum middle se we are less resistant to defects
									coefficientsOfTrendLine[1] = gainP1 / thumbnail.OriginalImage!.Cols;
									coefficientsOfTrendLine[2] = 0;
									// When a line tilt exists it replaces the X gradient, even if
									// UseGradientX is off.
									flightDirection = true;
								}
							}
						}
					}

					if (_useExposureGain)
					{
						if (_exposureDatalist.ContainsKey(imageData.ImageID))
						{
							gain *= _exposureDatalist[imageData.ImageID].Gain;
						}
					}

					if (_useSidelapGain)
					{
						int lineNo = imageData.LineNo;
						if (_lineInfoList.ContainsKey(lineNo))
						{
							// The sidelap gain divides rather than multiplies, undoing the
							// previous image's gain in the line.
							gain /= _lineInfoList[lineNo].GetPreviousImageGain(imageData.NoInLine);
						}
					}

					ThumbnailAdjustments adjustment;
					if (flightDirection)
					{
						// The arrays are copied so later edits to the shared coefficient fields do
						// not change a stored adjustment.
						adjustment = new ThumbnailAdjustments(thumbnail.ImageData.ImageID, gain, coefficientsOfTrendLine.ToArray(), _useGradientY ? _coefficientSumY.ToArray() : null);
					}
					else
					{
						adjustment = new ThumbnailAdjustments(thumbnail.ImageData.ImageID, gain, _useGradientX ? _coefficientSumX.ToArray() : null, _useGradientY ? _coefficientSumY.ToArray() : null);
					}

					thumbnail.GetBalancedImage(adjustment);

					// save new thumbnail with balanced values
					thumbnail.GenerateNewThumbnail(thumbnail.BalancedImage);

					Application.Current.Dispatcher.Invoke(() => Info = $"{i}/{_imageList.Count} Gain: {gain:F2}");
				});
			});
		}

		/// <summary>
		/// Create all selected thumbnail based on calculated average and
		/// </summary>
		public void OnRemoveThumbnails()
		{
			Info = "Thumbnails clear...";
			string previewSetId = Thumbnail.PreviewSetId;
			_previewsManager.RemoveSet(previewSetId);
		}

		/// <summary>
		/// Normalize thumbnail back to normal
		/// </summary>
		public void OnNormalizeThumbnail()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			var imageData = _originalThumbnail.ImageData;
			var thumbnail = _originalThumbnail;
			double accumulatedGain = 1;
			double exposureDeviation = thumbnail.GetExposureDeviation();
			int i = 0;
			// Each pass applies half the remaining deviation, 2^(-dev/2), then re-measures from
			// the regenerated thumbnail. It stops once |dev| ≤ 0.1. A deviation of 1 gives a step
			// gain of about 0.707.
			while (Math.Abs(exposureDeviation) > 0.1)
			{
				i++;
				// adjust to new value mid tone = 128
				double gain = Math.Pow(2, -exposureDeviation / 2);

				var adjustment = new ThumbnailAdjustments(thumbnail.ImageData.ImageID, gain);

				thumbnail.GetBalancedImage(adjustment);
				thumbnail.GenerateNewThumbnail(thumbnail.BalancedImage!);
				// Reloading from the analysed source makes the next measurement read the newly
				// written thumbnail.
				thumbnail.LoadThumbnail(Thumbnail.Source.SourcePreviewThumbnailAnalyzed);
				exposureDeviation = thumbnail.GetExposureDeviation();
				accumulatedGain *= gain;
				Logger.LogDebug($"{i} Ev={exposureDeviation:F2} Gain={gain:F3} Total Gain={accumulatedGain:F3}");
			}

			UpdateOverlap(imageData);
			DisplayImage(_originalThumbnail!);
			Info = $"Gain: {accumulatedGain:F2}";
		}

		/// <summary>
		/// Generate CSV file from calculations
		/// </summary>
		public void OnGenerateCSV()
		{
			StringBuilder csv = new();

			csv.AppendLine($"\"Image\";\"Line\";\"No\";\"Gain\";\"AvgThumbnail\";\"AvgIIQ\";");
			foreach (var imageData in _imageList)
			{
				Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());
				Thumbnail thumbnailPreview = new(_projectManager, imageData, Thumbnail.Source.SourcePreviewColorBalanced);

				// Averages of zero or below are written as empty cells.
				string avgThumbnail = thumbnail.AverageIntensity > 0 ? thumbnail.AverageIntensity.ToString("F2") : "";
				string avgThumbnailPreview = thumbnailPreview.AverageIntensity > 0 ? thumbnailPreview.AverageIntensity.ToString("F2") : "";

				csv.AppendLine(
					$"\"{imageData.NiceName}\";{imageData.LineNo};{imageData.NoInLine};{imageData.ThumbnailAdjustments.Gain:F2};{avgThumbnail};{avgThumbnailPreview};");
			}

			// Every '.' in the text becomes ',', image names included, to give decimal commas. The
			// ';' separator keeps those commas from splitting fields.
			csv.Replace('.', ',');

			// The stored name becomes null after a cancelled dialog, so the next save opens
			// without a default name.
			_csvFileName = SaveCsvFile(csv.ToString(), _csvFileName);
		}


		/// <summary>
		/// Test to do many adjustments on workprint and check results
		/// </summary>
		public void OnTest()
		{
			if (_imageList.Count == 0 || _originalThumbnail == null)
			{
				return;
			}

			// first load original thumbnail
			ImageData? imageData = _originalThumbnail.ImageData;
			// Starts from the auto preview and applies each listed adjustment in turn. Each step
			// reloads the colour-balanced result as input for the next.
			Thumbnail thumbnail = new Thumbnail(_projectManager, imageData, Thumbnail.Source.SourcePreviewAuto);

			// then apply 
			foreach (ThumbnailAdjustments? thumbadj in imageData.ThumbnailAdjustmentsList)
			{
				var balancedImg = thumbnail.GetBalancedImage(thumbadj, false);
				thumbnail.GenerateNewThumbnail(balancedImg!);
				// then load it 
				thumbnail = new Thumbnail(_projectManager, imageData, Thumbnail.Source.SourcePreviewColorBalanced);
			}

			var lastBalancedOriginal = thumbnail.OriginalImage!;
			Image1 = lastBalancedOriginal.ToBitmapSource();

			Thumbnail original = new(_projectManager, imageData, Thumbnail.Source.SourcePreviewAuto);

			var lastAdjustment = imageData.ThumbnailAdjustments;
			if (lastAdjustment != null)
			{
				var matBalanced = original.GetBalancedImage(lastAdjustment, false);
				// The difference is scaled by _differenceGain, which the DifferenceGain slider
				// sets to at least 1.
				var img3 = (matBalanced!.Sub(lastBalancedOriginal)).Mul(_differenceGain);
				Image2 = img3.ToBitmapSource();
				Info = $"{thumbnail.GetAverageImage(lastBalancedOriginal):F2} {original.GetAverageImage(matBalanced):F2} ";
			}
		}

		/// <summary>
		/// Imshow balanced preview
		/// </summary>
		public void OnShowColorBalancedPreview()
		{
			if (_imageList.Count == 0 || _originalThumbnail == null)
			{
				return;
			}

			var imageData = _originalThumbnail.ImageData;
			var colorBalanced = new Thumbnail(_projectManager, imageData, Thumbnail.Source.SourcePreviewColorBalanced);

			Image2 = colorBalanced.GetBitmapSource();
			if (Image2 != null)
			{
				Info = "Color balanced image shown";
			}
			else
			{
				Info = "Could not find color balanced image";
			}
		}

		/// <summary>
		/// Imshow difference between original and color balanced thumbnail
		/// </summary>
		public void OnShowColorBalancedDifference()
		{
			if (_imageList.Count == 0 || _originalThumbnail == null)
			{
				return;
			}

			var imageData = _originalThumbnail.ImageData;
			Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());

			var originalImage = thumbnail.OriginalImage!;

			Image1 = originalImage.ToBitmapSource();

			Thumbnail colorBalanced = new(_projectManager, imageData, Thumbnail.Source.SourcePreviewColorBalanced);

			var colorBalancedImage = colorBalanced.OriginalImage!;

			string trace = "";
			// Nearest-neighbour resize keeps pixel values unmixed, so the difference stays per
			// pixel.
			if (originalImage.Cols != colorBalancedImage.Cols || originalImage.Rows != colorBalancedImage.Rows)
			{
				// The color balanced image is out of sync. Now we resize color balanced image
				colorBalancedImage = colorBalancedImage.Resize(originalImage.Cols, originalImage.Rows, Emgu.CV.CvEnum.Inter.Nearest);
				trace = "scaled";
			}

			if (originalImage.Cols == colorBalancedImage.Cols && originalImage.Rows == colorBalancedImage.Rows)
			{
				Image<Bgr, byte>? diffImage;
				// Byte subtraction cannot go below zero, so the brighter image is taken minus the
				// darker one to keep the visible difference.
				if (colorBalanced.AverageIntensity > thumbnail.AverageIntensity)
				{
					diffImage = colorBalancedImage.Sub(originalImage).Mul(_differenceGain);
				}
				else
				{
					diffImage = originalImage.Sub(colorBalancedImage).Mul(_differenceGain);
				}

				Image2 = diffImage.ToBitmapSource();
			}
			else
			{
				trace = "different sizes";
			}

			Info = $"Diff: Original:{thumbnail.GetAverageImage(originalImage):F2} New: {colorBalanced.GetAverageImage(colorBalancedImage):F2} {trace}";
		}

		/// <summary>
		/// Open luminosity map window
		/// </summary>
		public void OnOpenLuminosityMapWindow()
		{
			OpenWindowWithModel(_luminosityMapViewModel);
		}

		/// <summary>
		/// Show image adjustments
		/// </summary>
		public void OnShowAdjustments()
		{
			StringBuilder info = new StringBuilder();
			foreach (var imageData in _imageList)
			{
				int i = 0;
				foreach (var thumAdj in imageData.ThumbnailAdjustmentsList)
				{
					i++;
					info.Append($"{imageData.NiceName} {i}: Gain={thumAdj.Gain:F2}");

					if (thumAdj.HasCoefficientsX)
					{
						info.Append($" X={thumAdj.CoefficientsX![0]:F4} {thumAdj.CoefficientsX[1]:F4} {thumAdj.CoefficientsX[2]:F4}");
					}

					if (thumAdj.HasCoefficientsY)
					{
						info.Append($" Y={thumAdj.CoefficientsY![0]:F4} {thumAdj.CoefficientsY[1]:F4} {thumAdj.CoefficientsY[2]:F4}");
					}

					if (thumAdj.HasLevels)
					{
						var levels = thumAdj.Levels!;
						info.Append($" B.R={levels[0, 0] * 255:F0}");
						info.Append($" B.G={levels[0, 1] * 255:F0}");
						info.Append($" B.B={levels[0, 2] * 255:F0}");

						info.Append($" M.R={levels[1, 0] * 255:F0}");
						info.Append($" M.G={levels[1, 1] * 255:F0}");
						info.Append($" M.B={levels[1, 2] * 255:F0}");

						info.Append($" W.R={levels[2, 0] * 255:F0}");
						info.Append($" W.G={levels[2, 1] * 255:F0}");
						info.Append($" W.B={levels[2, 2] * 255:F0}");
					}

					info.AppendLine();
				}

				var ta = imageData.ThumbnailAdjustments;
				if (ta != null)
				{
					info.Append($"{imageData.NiceName} A: Gain={ta.Gain:F2}");

					if (ta.HasCoefficientsX)
					{
						info.Append($" X={ta.CoefficientsX![0]:F4} {ta.CoefficientsX[1]:F4} {ta.CoefficientsX[2]:F4}");
					}

					if (ta.HasCoefficientsY)
					{
						info.Append($" Y={ta.CoefficientsY![0]:F4} {ta.CoefficientsY[1]:F4} {ta.CoefficientsY[2]:F4}");
					}

					if (ta.HasLevels)
					{
						var levels = ta.Levels!;
						info.Append($" B.R={levels[0, 0] * 255:F0}");
						info.Append($" B.G={levels[0, 1] * 255:F0}");
						info.Append($" B.B={levels[0, 2] * 255:F0}");

						info.Append($" M.R={levels[1, 0] * 255:F0}");
						info.Append($" M.G={levels[1, 1] * 255:F0}");
						info.Append($" M.B={levels[1, 2] * 255:F0}");

						info.Append($" W.R={levels[2, 0] * 255:F0}");
						info.Append($" W.G={levels[2, 1] * 255:F0}");
						info.Append($" W.B={levels[2, 2] * 255:F0}");
					}

					info.AppendLine();
				}
			}

			DetailedInfo = info.ToString();
			ShowDetailedInfo = true;
		}

		/// <summary>
		/// Clear all image adjustments
		/// </summary>
		public void OnClearAllAdjustments()
		{
			foreach (var imageData in _imageList)
			{
				imageData.ThumbnailAdjustments = null;
			}

			Info = "Thumbnail adjustments cleared for all images";
		}

		/// <summary>
		/// Clear all image adjustments in thumbnail adjustments list
		/// </summary>
		public void OnClearAdjustmentsLists()
		{
			foreach (var imageData in _imageList)
			{
				imageData.ThumbnailAdjustmentsList.Clear();
			}

			Info = "Thumbnail adjustments lists cleared for all images";
		}

		/// <summary>
		/// Calculate final adjustments to image, by combining all adjustments in list
		/// </summary>
		public void OnCalculateFinalAdjustments()
		{
			// The column and row counts of the current thumbnail define the sampling grid for
			// every image.
			if (_originalThumbnail?.OriginalImage == null)
			{
				Info = "There is no original thumbnail!!";
				return;
			}

			int cols = _originalThumbnail.OriginalImage!.Cols;
			int rows = _originalThumbnail.OriginalImage!.Rows;
			Parallel.ForEach(_imageList, imageData =>
			{
				List<ThumbnailAdjustments>? thumbnailAdjustmentsList = imageData.ThumbnailAdjustmentsList;
				if (thumbnailAdjustmentsList.Count > 0)
				{
					double accGain = 1;
					// Each X polynomial is evaluated at every column and summed, and the sum is
					// then refitted as one quadratic. This combines several gradients into one.
					double[] accCoefficientsX = new double[cols];
					double[] accCoefficientsY = new double[rows];
					double[] xValues = new double[cols];
					double[] yValues = new double[rows];
					float[,]? accLevels = null;

					int numberOfInvolvedX = 0;
					int numberOfInvolvedY = 0;
					double[] coefficientsX = null;
					double[] coefficientsY = null;
					foreach (ThumbnailAdjustments? adjustment in thumbnailAdjustmentsList)
					{
						// Gains multiply: 1.1 then 0.9 gives 0.99.
						accGain *= adjustment.Gain;
						if (adjustment.HasCoefficientsX)
						{
							numberOfInvolvedX++;
							coefficientsX = adjustment.CoefficientsX;

							for (int i = 0; i < cols; i++)
							{
								accCoefficientsX[i] += adjustment.CoefficientsX![0] + adjustment.CoefficientsX[1] * i + adjustment.CoefficientsX[2] * Math.Pow(i, 2);
								xValues[i] = i;
							}
						}

						if (adjustment.HasCoefficientsY)
						{
							numberOfInvolvedY++;
							coefficientsY = adjustment.CoefficientsY;

							for (int i = 0; i < rows; i++)
							{
								accCoefficientsY[i] += adjustment.CoefficientsY![0] + adjustment.CoefficientsY[1] * i + adjustment.CoefficientsY[2] * Math.Pow(i, 2);
								yValues[i] = i;
							}
						}

						if (adjustment.HasLevels)
						{
							// Only the last adjustment with levels counts; earlier levels are
							// replaced, not combined.
							accLevels = adjustment.Levels;
						}
					}

					double[] trendCoefficientsX;
					// With fewer than two X gradients the last set is used as is, or null when
					// none had X coefficients.
					if (numberOfInvolvedX < 2)
					{
						trendCoefficientsX = coefficientsX!;
					}
					else
					{
						trendCoefficientsX = Fit.Polynomial(xValues, accCoefficientsX, 2, MathNet.Numerics.LinearRegression.DirectRegressionMethod.NormalEquations);
					}

					double[] trendCoefficientsY;
					if (numberOfInvolvedY < 2)
					{
						trendCoefficientsY = coefficientsY!;
					}
					else
					{
						trendCoefficientsY = Fit.Polynomial(yValues, accCoefficientsY, 2, MathNet.Numerics.LinearRegression.DirectRegressionMethod.NormalEquations);
					}

					imageData.ThumbnailAdjustments = new ThumbnailAdjustments(imageData.ImageID, accGain, trendCoefficientsX, trendCoefficientsY, accLevels);
				}
			});

			Info = "Stored All adjustments accumulated";
		}


		/// <summary>
		/// Modify gain due to some changes
		/// </summary>
		public void OnModifyFinalAdjustmentGain()
		{
			foreach (ImageData? imageData in _imageList)
			{
				double accGain = imageData.ThumbnailAdjustments.Gain;
				// Fixed quadratic remap of the final gain. A gain of 1.0 becomes 1.0353 and 0.8
				// becomes 0.9489.
				double newGain = accGain * accGain * (-0.2884) + accGain * (0.9511) + (0.3726);
				imageData.ThumbnailAdjustments.Gain = newGain;
			}

			Info = "Gain adjusted";
		}

		/// <summary>
		/// Update overlap info
		/// </summary>
		public void UpdateOverlapInfo()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			if (!_overlapInfoList.ContainsKey(_originalThumbnail.ImageData.ImageID))
			{
				return;
			}

			var info = _overlapInfoList[_originalThumbnail.ImageData.ImageID];

			this.ImageOverlapInfo = info;
		}

		/// <summary>
		/// smooth out sidelap intensity of image by applying different color balance to left and right part of image
		/// </summary>
		public void OnSmoothImageX()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			// get original data
			var imageData = _originalThumbnail.ImageData;
			Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());
			var sidelapInfo = GetImageOverlapInfo(imageData);

			// create new thumbnail based on left and rigth gradient difference and replace original thumbnail
			double gain = 1;
			double left, mid, right;
			CalculateGradientToAlignSidelaps(sidelapInfo, out left, out mid, out right);

			// get coefficients
			var coefficients = CalculateCoefficients(left, mid, right);

			var adjustment = new ThumbnailAdjustments(imageData.ImageID, gain, coefficients);

			thumbnail.GetBalancedImage(adjustment);

			// save new thumbnail with balanced values
			thumbnail.GenerateNewThumbnail(thumbnail.BalancedImage!);
			thumbnail.LoadThumbnail(Thumbnail.Source.SourcePreviewThumbnailAnalyzed);
			UpdateOverlap(imageData);
			DisplayImage(_originalThumbnail!);
			Info = $"Gain: {gain:F2}";
		}

		/// <summary>
		/// smooth out overlap intensity of image by applying different color balance to above and beyond part of image
		/// </summary>
		public void OnSmoothImageY()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			// get original data
			var imageData = _originalThumbnail.ImageData;
			Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());
			var sidelapInfo = GetImageOverlapInfo(imageData);

			// create new thumbnail based on top and bottom gradient difference and replace original thumbnail
			double gain = 1;
			double top, mid, bottom;
			CalculateGradientToAlignOverlaps(sidelapInfo, out top, out mid, out bottom);

			// get coefficients
			var coefficients = CalculateCoefficientsY(top, mid, bottom);

			var adjustment = new ThumbnailAdjustments(imageData.ImageID, gain, null, coefficients);

			thumbnail.GetBalancedImage(adjustment);

			// save new thumbnail with balanced values
			thumbnail.GenerateNewThumbnail(thumbnail.BalancedImage!);
			thumbnail.LoadThumbnail(Thumbnail.Source.SourcePreviewThumbnailAnalyzed);
			UpdateOverlap(imageData);
			DisplayImage(_originalThumbnail!);
			Info = $"Gain: {gain:F2}";
		}

		/// <summary>
		/// Calculate image gain based on line coefficient
		/// </summary>
		public void OnAdjustGainBasedOnLineCoefficients()
		{
			if (!_lineCoefficients.ContainsKey(Thumbnail.Source.SourcePreview)
				|| !_lineCoefficients.ContainsKey(Thumbnail.Source.SourcePreviewThumbnailAnalyzed)
			   )
			{
				Info = "There is no line coefficients";
				return;
			}

			var previewToCalculate = _lineCoefficients[Thumbnail.Source.SourcePreviewThumbnailAnalyzed];
			int lineNo = 0;
			int x = 0;
			Tuple<double, double, double> tuple = new Tuple<double, double, double>(0, 0, 0);

			foreach (var imageData in _imageList)
			{
				if (imageData.LineNo != lineNo)
				{
					// new Line
					lineNo = imageData.LineNo;
					// The tuple table must hold every LineNo in the list; the indexer throws for a
					// missing line.
					tuple = previewToCalculate[lineNo];
					x = 0;
				}

				imageData.ThumbnailLineCorrectionGain = 1 - tuple.Item1 * x - tuple.Item2 * x * x;
				x++;
			}
		}

		/// <summary>
		/// Analyze all images and calculate overlap differences
		/// </summary>
		public Task BuildImageOverlapInfoList()
		{
			// Results are gathered in a concurrent dictionary during the parallel pass. They are
			// copied into _overlapInfoList on the UI thread, which binds to it.
			var overlapInfoList = new ConcurrentDictionary<ulong, ImageOverlapInfo>();

			return Task.Run(() =>
			{
				ScopedActivity activity = new ScopedActivity("Analyzing overlaps...");

				// The shared list is cleared before the parallel pass. Lookups during the pass see
				// an empty or partly filled list.
				_overlapInfoList.Clear();
				Parallel.ForEach(_imageList, imageData =>
				{
					ImageOverlapInfo imageOverlapInfo = GetImageOverlapInfo(imageData);
					if (!overlapInfoList.TryAdd(imageData.ImageID, imageOverlapInfo))
					{
						Logger.LogDebug("Ups");
					}

					int i = overlapInfoList.Count;
					// Progress is only posted every tenth result to limit dispatcher calls.
					if (i % 10 == 0)
					{
						Application.Current?.Dispatcher?.Invoke(() => Info = $"{i}/{_imageList.Count}");
					}
				});

				Application.Current.Dispatcher.Invoke(() =>
				{
					foreach (var overlapInfo in overlapInfoList)
					{
						if (!_overlapInfoList.ContainsKey(overlapInfo.Key))
						{
							_overlapInfoList.Add(overlapInfo.Key, overlapInfo.Value);
						}

						// After the copy both sides hold the same entry. The check only logs when
						// a value differs by more than 0.001.
						if (Math.Abs(overlapInfo.Value.ThisForwardAverage - _overlapInfoList[overlapInfo.Key].ThisForwardAverage) > 0.001)
						{
							Logger.LogDebug($"We have a problem: {overlapInfo.Value.ImageData.NiceName}: {overlapInfo.Value.ThisForwardAverage} {_overlapInfoList[overlapInfo.Key].ThisForwardAverage}");
						}
					}

					Info = $"Calculated {_overlapInfoList.Count} overlaps";
				});

				activity.Dispose();
			});
		}


		/// <summary>
		/// Calculate gains 
		/// </summary>
		private void CalculateOverlapGains(int lineNo, bool reverse)
		{
			LineOverlapInfo? lineInfo = _lineOverlapInfoList.Find(l => l.LineNo == lineNo);
			if (lineInfo == null)
			{
				return;
			}

			Dictionary<int, double> gainList = new();
			Dictionary<int, double> gainListWithOverlap = new();
			Dictionary<int, double> originalGainList = new();

			bool first = lineInfo.IsForwardNext;

			// Reverse walks the line from the highest NoInLine down, so the chain of gains starts
			// at the other end.
			var lineOverlapInfoList = reverse
									  ? _overlapInfoList.Values.Where(p => p.ImageData.LineNo == lineNo).OrderByDescending(p => p.ImageData.NoInLine).ToList()
									  : _overlapInfoList.Values.Where(p => p.ImageData.LineNo == lineNo).OrderBy(p => p.ImageData.NoInLine).ToList();

			double accGain = 1.0;
			foreach (ImageOverlapInfo overlapInfo in lineOverlapInfoList)
			{
				ImageData imageData = overlapInfo.ImageData;
				ImageInfo? img = Images.FirstOrDefault(i => i.ImageData.ImageID == imageData.ImageID);
				if (img == null)
				{
					Logger.LogWarning("No imageInfo for " + imageData.NiceName);
					img = new ImageInfo(imageData);
					Images.Add(img);
				}

				double newGain = 1.0;
				double valueRef = 1;
				double value = 1;

				// for all others use next/prev as reference
				bool fwdBwd = reverse ? !first : first;
				if (fwdBwd && overlapInfo.BackwardImage != null)
				{
					if (overlapInfo.OtherBackwardAverage != 0 && overlapInfo.ThisBackwardAverage != 0)
					{
						value = overlapInfo.OtherBackwardAverage;
						valueRef = overlapInfo.ThisBackwardAverage;
					}
				}
				else if (!fwdBwd && overlapInfo.ForwardImage != null)
				{
					if (overlapInfo.OtherForwardAverage != 0 && overlapInfo.ThisForwardAverage != 0)
					{
						value = overlapInfo.OtherForwardAverage;
						valueRef = overlapInfo.ThisForwardAverage;
					}
				}

				// The gain is neighbour over this image within the shared overlap, and it
				// accumulates along the line. 110/100 gives 1.1, and a next step of 0.95 gives
				// 1.045. A missing or zero average leaves value/ref at 1/1, so the chain continues
				// unchanged.
				newGain = value / valueRef;
				accGain *= newGain;
				double newAverage = overlapInfo.Average * accGain;

				img.OverlapInfo = $"Avg={overlapInfo.Average:F2} Gain={accGain:F4} ({value:F2}/{valueRef:F2}={newGain:F4}) New average={newAverage:F2}";
				img.SidelapInfo = $"New average={newAverage:F2}";

				// When two images share a position, the later one overwrites the entries.
				if (gainList.ContainsKey(imageData.NoInLine))
				{
					Logger.LogWarning($"Duplicate image a position L{imageData.LineNo}.{imageData.NoInLine}");
					gainList[imageData.NoInLine] = accGain;
					gainListWithOverlap[imageData.NoInLine] = newAverage;
					originalGainList[imageData.NoInLine] = overlapInfo.Average;
				}
				else
				{
					gainList.Add(imageData.NoInLine, accGain);
					gainListWithOverlap.Add(imageData.NoInLine, newAverage);
					originalGainList.Add(imageData.NoInLine, overlapInfo.Average);
				}

				imageData.ThumbnailGain = accGain;
				imageData.IsThumbnailColorbalancingSet = true;
			}

			// make some sanity check on images
			int count = gainList.Count;
			double[] xValues = new double[count];
			double[] yValues = new double[count];
			double[] yValuesOriginal = new double[count];

			int index = 0;

			foreach (var v in gainListWithOverlap.Values)
			{
				xValues[index] = index;
				yValues[index] = v;
				index++;
			}

			index = 0;

			foreach (var v in originalGainList.Values)
			{
				yValuesOriginal[index] = v;
				index++;
			}

			// A straight-line trend needs at least two images in the line.
			if (xValues.Length > 1)
			{
				// we can compare number of images between lines
				double[] coefficients = Fit.Polynomial(xValues, yValues, 1, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
				double[] coefficientsOriginal = Fit.Polynomial(xValues, yValuesOriginal, 1, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);

				// Now compare all images in line to trend 
				index = 0;
				// Index counts images in _imageList order for this line, which is sorted by
				// NoInLine.
				foreach (ImageData imageData in _imageList.Where(l => l.LineNo == lineNo))
				{
					ImageInfo? img = Images.FirstOrDefault(i => i.ImageData.ImageID == imageData.ImageID);
					if (img == null)
					{
						Logger.LogWarning("No imageInfo for " + imageData.NiceName);
						img = new ImageInfo(imageData);
						Images.Add(img);
					}

					int i = imageData.NoInLine;

					double trendValue = coefficients[0] + coefficients[1] * index;
					double trendValueOriginal = coefficientsOriginal[0] + coefficientsOriginal[1] * index;
					// The fixed gain pulls the new trend back to the original one. An original
					// trend of 100 against a new trend of 110 gives about 0.909.
					double fixedGain = trendValueOriginal / trendValue;

					double newAverage = gainListWithOverlap[i] * trendValueOriginal / trendValue;
					img.SidelapInfo =
						$"Trend{index}: {trendValueOriginal:F2}->{trendValue:F2} fixedGain={fixedGain:F2} FixedAvg={newAverage:F2}";

					index++;
					if (UseLineGainTrend)
					{
						// Multiplies the gain already stored by the chain above instead of
						// replacing it.
						imageData.ThumbnailGain *= fixedGain;
						imageData.IsThumbnailColorbalancingSet = true;
					}
				}
			}
			else
			{
				Logger.LogDebug("Not enough images in line to make a trend");
			}
		}

		/// <summary>
		/// Crate new thumbnail based on current calculations
		/// </summary>
		public void OnOverlapAllLinesCalc()
		{
			OverlapAllLinesCalc();
		}


		/// <summary>
		/// Crate new thumbnail based on current calculations
		/// </summary>
		public Task OverlapAllLinesCalc(bool reverse = false)
		{
			if (_originalThumbnail == null)
			{
				return Task.FromResult(false);
			}

			ShowImageInfo = true;
			return Task.Run(() =>
			{
				foreach (int lineNo in _lineNoList)
				{
					CalculateOverlapGains(lineNo, reverse);
					Application.Current.Dispatcher.Invoke(() => Info = $"Done");
				}
			});
		}

		/// <summary>
		/// Crate new thumbnail based on current calculations
		/// </summary>
		public void OnNewLineThumbnails()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			int lineNo = _originalThumbnail.ImageData.LineNo;
			List<ImageData>? list = _imageList.Where(i => i.LineNo == lineNo).ToList();
			OnGenerateThumbnails(list);
		}

		/// <summary>
		/// Crate new thumbnail based on current calculations
		/// </summary>
		public Task OnOverlapCalcAll()
		{
			if (_imageList.Count == 0 || _originalThumbnail == null)
			{
				return Task.FromResult(false);
			}

			Info = "Overlaps...";
			Images.Clear();
			ShowImageInfo = true;

			return Task.Run(() =>
			{
				_overlapIntensityList.Clear();

				// The chain starts from the slider gain and resets to it at each break in
				// sequence.
				double accGain = _gain;
				ImageInfo? lastValues = null;
				foreach (ImageData imageData in _imageList)
				{
					// get sorted list of line and noInLine
					Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());
					ImageInfo? imageInfo;
					if (thumbnail.OriginalImage == null)
					{
						imageInfo = new ImageInfo(imageData)
						{
							IPrev = 0,
							INext = 0,
							Gain = accGain,
							OverlapInfo = $"***{imageData.LineNo}-{imageData.NoInLine} Failed***"
						};
					}
					else
					{
						double average = thumbnail.GetAverageImage(thumbnail.OriginalImage);
						double i1, i2;
						bool valuesAreReversed = false;
						ImageData? otherImage;
						double averageMid;
						thumbnail.GetOverlapImage(thumbnail.ImageData.ForwardOverlap, out i1, out averageMid, out otherImage);
						thumbnail.GetOverlapImage(thumbnail.ImageData.BackwardOverlap, out i2, out averageMid, out otherImage);

						string overlapInfo =
							$"OverLap: {imageData.ForwardOverlap != null},{imageData.BackwardOverlap != null}";

						//1 check whether images a above each other
						if (imageData.ForwardOverlap != null)
						{
							ImageData? foundImage;
							if (imageData.ForwardOverlap.ToImageId == imageData.UniqueID)
							{
								foundImage = imageData.ForwardOverlap.FromImage;
							}
							else
							{
								foundImage = imageData.ForwardOverlap.ToImage;
							}

							if (foundImage != null)
							{
								// A forward neighbour with a higher NoInLine means this image's
								// overlaps point the other way, so the two averages are swapped
								// below.
								if (foundImage.NoInLine > imageData.NoInLine)
								{
									Logger.LogDebug(
										"This image: " + (imageData?.NiceName) +
										" Forward image is " + (foundImage?.NiceName));
									valuesAreReversed = true;
								}
								else
								{
									Logger.LogDebug(
										"This image: " +  (imageData?.NiceName) +
										" Backward image is " + (foundImage?.NiceName));
								}
							}
							else
							{
								Logger.LogDebug("Why do we not have another image??");
							}
						}
						else if (imageData.BackwardOverlap != null)
						{
							ImageData? foundImage;
							if (imageData.BackwardOverlap.ToImageId == imageData.UniqueID)
							{
								foundImage = imageData.BackwardOverlap.FromImage;
							}
							else
							{
								foundImage = imageData.BackwardOverlap.ToImage;
							}

							if (foundImage != null)
							{
								if (foundImage.NoInLine < imageData.NoInLine)
								{
									Logger.LogDebug(
										"This image: " + imageData.NiceName +
										" Backwards image is " + (foundImage?.NiceName));
									valuesAreReversed = true;
								}
								else
								{
									Logger.LogDebug(
										"This image: " + imageData.NiceName +
										" Forward image is " + (foundImage?.NiceName));
								}
							}
							else
							{
								Logger.LogDebug("Why do we not have another image??");
							}
						}

						// 2. images not ordered in sequence NoInLine
						double previous = 1;
						double next = 1;
						if (lastValues != null)
						{
							// Gain only chains across consecutive images of the same line. A gap
							// or a new line restarts at the slider gain.
							if (lastValues.ImageData.LineNo == imageData.LineNo && lastValues.ImageData.NoInLine + 1 == imageData.NoInLine)
							{
								previous = valuesAreReversed ? i2 : i1;
								if (lastValues.INext != 0 && previous != 0)
								{
									next = lastValues.INext;
									// The ratio is the previous image's overlap over this one's.
									// 120/100 raises the gain by 1.2.
									accGain *= next / previous;
								}
							}
							else
							{
								accGain = _gain;
							}
						}

						imageInfo = new ImageInfo(imageData)
						{
							IPrev = valuesAreReversed ? i2 : i1,
							INext = valuesAreReversed ? i1 : i2,
							AverageIntensity = average,
							Gain = accGain,
							OriginalAverage = imageData.ThumbnailAverageIntensity,
							OverlapInfo = $"Avg={average:F2} ({imageData.ThumbnailAverageIntensity:F2}) Gain={accGain:F4} Overlap: {next:F4}/{previous:F4}"
						};
						imageData.ThumbnailGain = accGain;
						imageData.ThumbnailAverageIntensity = average;
						imageData.IsThumbnailColorbalancingSet = true;

						lastValues = imageInfo;

						Application.Current.Dispatcher.Invoke(() =>
						{
							Info = $"{imageData.NiceName}";
						});
					}

					Application.Current.Dispatcher.Invoke(() => Images.Add(imageInfo));
				}

				// Make trend lines
				List<double> yValues = new List<double>();
				List<double> xValues = new List<double>();
				int lineNo = 0;
				int x = 0;
				Dictionary<int, Tuple<double, double>> lineCoefficients = new Dictionary<int, Tuple<double, double>>();

				void StoreLineCoefficients()
				{
					double[] coefficients = Fit.Polynomial(xValues.ToArray(), yValues.ToArray(), 1, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
					if (lineCoefficients.ContainsKey(lineNo))
					{
						lineCoefficients[lineNo] = new Tuple<double, double>(coefficients[0], coefficients[1]);
					}
					else
					{
						lineCoefficients.Add(lineNo, new Tuple<double, double>(coefficients[0], coefficients[1]));
					}

					Logger.LogDebug($"Line[{lineNo}]: p0={coefficients[0]:F4} p1={coefficients[1]:F4} ");
				}

				// Assumes Images is grouped by line in list order. Coefficients for a line are
				// stored when the next line starts, and the last line is stored after the loop.
				foreach (ImageInfo i in Images)
				{
					if (i.ImageData.LineNo != lineNo)
					{
						if (lineNo != 0)
						{
							StoreLineCoefficients();
						}
						lineNo = i.ImageData.LineNo;
						x = 0;
						xValues.Clear();
						yValues.Clear();
					}

					xValues.Add(x++);
					yValues.Add(i.Gain);
				}

				StoreLineCoefficients();

				// Correct gains
				if (UseLineGainTrend)
				{
					lineNo = 0;
					foreach (ImageInfo i in Images)
					{
						if (i.ImageData.LineNo != lineNo)
						{
							lineNo = i.ImageData.LineNo;
							x = 0;
						}

						double oldGain = i.Gain;
						// The correction is additive: the line's fitted gain at this position is
						// subtracted from 1 and added on. A trend value of 1.05 lowers the gain by
						// 0.05.
						i.Gain += 1 - (lineCoefficients[lineNo].Item1 + x * lineCoefficients[lineNo].Item2);
						i.ImageData.ThumbnailGain = i.Gain;
						i.OverlapInfo = $"Avg={i.AverageIntensity:F2} ({i.ImageData.ThumbnailAverageIntensity:F2}) Gain={i.Gain:F4} ({oldGain:F4})  {lineCoefficients[lineNo].Item1:F4}+{lineCoefficients[lineNo].Item2:F4}x{x} " +
							$"  Overlap: {i.IPrev:F2}, {i.INext:F2}";
						x++;
					}
				}

				Application.Current.Dispatcher.Invoke(() => Info = "Done");
			});
		}

		/// <summary>
		/// Analyze overlap differences in selected preview
		/// </summary>
		public void OnOverlapAnalysis()
		{
			int lineNo = 0;
			List<double> xValues = new List<double>();
			List<double> yValues = new List<double>();
			StringBuilder info = new StringBuilder(_detailedInfo);
			info.AppendLine($"{GetSelectedPreviewSource()}:");

			Dictionary<int, Tuple<double, double, double>> line;
			if (_lineCoefficients.ContainsKey(GetSelectedPreviewSource()))
			{
				line = _lineCoefficients[GetSelectedPreviewSource()];
			}
			else
			{
				line = new Dictionary<int, Tuple<double, double, double>>();
				_lineCoefficients.Add(GetSelectedPreviewSource(), line);
			}

			foreach (ImageInfo i in Images)
			{
				if (i.ImageData.LineNo != lineNo)
				{
					if (lineNo != 0)
					{
						double[] coefficients =
							Fit.Polynomial(xValues.ToArray(), yValues.ToArray(), 2,
								MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);

						info.AppendLine($"  Line {lineNo}, p0={coefficients[0]:F2} p1={coefficients[1]:F2} p2={coefficients[2]:F2}");

						if (line.ContainsKey(lineNo))
						{
							line[lineNo] = new Tuple<double, double, double>(coefficients[0], coefficients[1],
								coefficients[2]);
						}
						else
						{
							line.Add(lineNo, new Tuple<double, double, double>(coefficients[0], coefficients[1],
								coefficients[2]));
						}
					}

					lineNo = i.ImageData.LineNo;
					xValues.Clear();
					yValues.Clear();
				}

				// x is the image's position within its line, starting at 0.
				xValues.Add(yValues.Count);
				if (UseOverlapDifference)
				{
					// In difference mode the fit is on the change against the stored original
					// average, not on the level itself.
					yValues.Add(i.AverageIntensity - i.OriginalAverage);
				}
				else
				{
					yValues.Add(i.AverageIntensity);
				}
			}

			{
				double[] coefficients = Fit.Polynomial(xValues.ToArray(), yValues.ToArray(), 2,
					MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
				info.AppendLine($"  Line {lineNo}, p0={coefficients[0]:F2} p1={coefficients[1]:F2} p2={coefficients[2]:F2}");

				if (line.ContainsKey(lineNo))
				{
					line[lineNo] = new Tuple<double, double, double>(coefficients[0],
						coefficients[1], coefficients[2]);
				}
				else
				{
					line.Add(lineNo, new Tuple<double, double, double>(coefficients[0],
						coefficients[1], coefficients[2]));
				}
			}

			DetailedInfo = info.ToString();
			ShowDetailedInfo = true;
		}

		/// <summary>
		/// Get Raw image gain for all images
		/// </summary>
		public void OnGetRawGainAll()
		{
			// Zip pairs by position and assumes Images is in the same order as _imageList.
			foreach (var rec in _imageList.Zip(Images))
			{
				var imageData = rec.First;
				var img = rec.Second;

				var convertConfig = imageData.GetConvertConfig();
				img.RawGain = convertConfig.Gain;
			}

		}

		/// <summary>
		/// Clear detailed info text
		/// </summary>
		public void OnClearDetailedInfo()
		{
			DetailedInfo = "";
		}

		/// <summary>
		/// Show info with calculations
		/// </summary>
		public void OnShowInfo()
		{
			if (_originalThumbnail == null)
			{
				Info = "No image";
				return;
			}

			var imageData = _originalThumbnail.ImageData;
			Info = $"{imageData.NiceName} Source: {_originalThumbnail.PreviewSource} Gain:{imageData.ThumbnailGain} Exp:{imageData.ThumbnailExposureDeviation} Avg: {imageData.ThumbnailAverageIntensity} ";

			StringBuilder? info = new StringBuilder();
			info.AppendLine($"{imageData.NiceName}");
			info.AppendLine($"Source: {_originalThumbnail.PreviewSource}");
			Thumbnail.Source key = Thumbnail.Source.SourcePreview;
			info.AppendLine($"{_thumbnailSources[key]}: {_originalThumbnail!.GetPreviewPath(key)}");
			key = Thumbnail.Source.SourcePreviewAdjusted;
			info.AppendLine($"{_thumbnailSources[key]}: {_originalThumbnail!.GetPreviewPath(key)}");
			key = Thumbnail.Source.SourcePreviewAdjustedTemp;
			info.AppendLine($"{_thumbnailSources[key]}: {_originalThumbnail!.GetPreviewPath(key)}");
			key = Thumbnail.Source.SourcePreviewThumbnailAnalyzed;
			info.AppendLine($"{_thumbnailSources[key]}: {_originalThumbnail!.GetPreviewPath(key)}");
			key = Thumbnail.Source.SourcePreviewColorBalanced;
			info.AppendLine($"{_thumbnailSources[key]}: {_originalThumbnail!.GetPreviewPath(key)}");
			info.AppendLine($"Gain: {imageData.ThumbnailGain}");

			DetailedInfo = info.ToString();
			ShowDetailedInfo = true;
		}

		public void OnShowLineCoefficients()
		{
			StringBuilder? info = new StringBuilder();
			foreach (var kv in _lineCoefficients)
			{
				info.AppendLine($"{kv.Key}:");
				foreach (var v in kv.Value)
				{
					info.AppendLine($"  Line {v.Key}: {v.Value.Item1:F3}, {v.Value.Item2:F3}, {v.Value.Item3:F3}");
				}
			}

			DetailedInfo = info.ToString();
			ShowDetailedInfo = true;
		}

		/// <summary>
		/// Show overlap images for this image
		/// </summary>
		public void OnShowForwardOverlap(bool showThis = true)
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			// The overlap is picked with the same sensor orientation rule as the overlap analysis,
			// so "forward" here matches the calculations.
			Overlap? overlap = IsForwardUpRelatedToSensor(_originalThumbnail.ImageData) ? _originalThumbnail.ImageData.ForwardOverlap : _originalThumbnail.ImageData.BackwardOverlap;

			if (showThis)
			{
				var overlapImage = _originalThumbnail.GetOverlapImage(overlap, out double average, out double averageMid, out ImageData? otherImage);
				Image2 = overlapImage?.ToBitmapSource();
				Info = $"{_originalThumbnail.ImageData.NiceName}->{otherImage?.NiceName}: Forward overlap (this) average={average:F2} AvgMid={averageMid:F2}";
			}
			else
			{
				var overlapImage = _originalThumbnail.GetOverlapOfOtherImage(overlap, out double average, out double averageMid, out ImageData? otherImage);
				Image2 = overlapImage?.ToBitmapSource();
				Info = $"{_originalThumbnail.ImageData.NiceName}->{otherImage?.NiceName}: Forward overlap (other) average={average:F2} AvgMid={averageMid:F2}";
			}
		}

		/// <summary>
		/// Show overlap images for this image
		/// </summary>
		public void OnShowBackwardOverlap(bool showThis = true)
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			Overlap? overlap = IsForwardUpRelatedToSensor(_originalThumbnail.ImageData) ? _originalThumbnail.ImageData.BackwardOverlap : _originalThumbnail.ImageData.ForwardOverlap;

			if (showThis)
			{
				var overlapImage = _originalThumbnail.GetOverlapImage(overlap, out double average, out double averageMid, out ImageData? otherImage);
				Image2 = overlapImage?.ToBitmapSource();
				Info = $"{_originalThumbnail.ImageData.NiceName}->{otherImage?.NiceName}: Backward overlap (this) average={average:F2} AvgMid={averageMid:F2}";
			}
			else
			{
				var overlapImage = _originalThumbnail.GetOverlapOfOtherImage(overlap, out double average, out double averageMid, out ImageData? otherImage);
				Image2 = overlapImage?.ToBitmapSource();
				Info = $"{_originalThumbnail.ImageData.NiceName}->{otherImage?.NiceName}: Backward overlap (other) average={average:F2} AvgMid={averageMid:F2}";
			}
		}


		/// <summary>
		/// Show overlap images for this image
		/// </summary>
		public void OnShowLeftOverlap(bool showThis = true, int no = 0)
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			var leftSidelap = _originalThumbnail.ImageData.LeftSidelap;
			if (leftSidelap == null)
			{
				return;
			}

			if (leftSidelap.Overlaps.Count == 0)
			{
				return;
			}

			// An index beyond the available sidelaps clears the second image instead of showing a
			// stale one.
			if (no < leftSidelap.Overlaps.Count)
			{
				if (showThis)
				{
					var overlapImage = _originalThumbnail.GetOverlapImage(leftSidelap.Overlaps[no], out double thisAverage, out double AverageMid, out ImageData? otherImage);
					Image2 = overlapImage?.ToBitmapSource();
					Info = $"{_originalThumbnail.ImageData.NiceName}->{otherImage.NiceName}: Left overlap (this) average={thisAverage:F2}  AvgMid={AverageMid:F2} Sidelaps: {leftSidelap.Overlaps.Count}";
				}
				else
				{
					var overlapImage = _originalThumbnail.GetOverlapOfOtherImage(leftSidelap.Overlaps[no], out double thisAverage, out double AverageMid, out ImageData? otherImage);
					// The neighbour's sidelap is rotated 180° so it lines up visually with this
					// image's side.
					overlapImage = overlapImage?.Rotate(180.0, new Bgr(System.Drawing.Color.Black));
					Image2 = overlapImage?.ToBitmapSource();
					Info = $"{_originalThumbnail.ImageData.NiceName}->{otherImage.NiceName}: Left overlap (other) average={thisAverage:F2}  AvgMid={AverageMid:F2} Sidelaps: {leftSidelap.Overlaps.Count}";
				}
			}
			else
			{
				Image2 = null;
			}
		}


		/// <summary>
		/// Show overlap images for this image
		/// </summary>
		public void OnShowRightOverlap(bool showThis = true, int no = 0)
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			var rightSidelap = _originalThumbnail.ImageData.RightSidelap;
			if (rightSidelap == null)
			{
				return;
			}

			if (rightSidelap.Overlaps.Count == 0)
			{
				return;
			}

			if (no < rightSidelap.Overlaps.Count)
			{
				if (showThis)
				{
					var overlapImage = _originalThumbnail.GetOverlapImage(rightSidelap.Overlaps[no], out double thisAverage, out double AverageMid, out ImageData? otherImage);
					Image2 = overlapImage?.ToBitmapSource();
					Info = $"{_originalThumbnail.ImageData.NiceName}->{otherImage.NiceName}:  Right overlap (this) average={thisAverage:F2} AvgMid={AverageMid:F2} Sidelaps: {rightSidelap.Overlaps.Count}";
				}
				else
				{
					var overlapImage = _originalThumbnail.GetOverlapOfOtherImage(rightSidelap.Overlaps[no], out double thisAverage, out double AverageMid, out ImageData? otherImage);
					overlapImage = overlapImage?.Rotate(180.0, new Bgr(System.Drawing.Color.Black));
					Image2 = overlapImage?.ToBitmapSource();
					Info = $"{_originalThumbnail.ImageData.NiceName}->{otherImage.NiceName}: Right overlap (other) average={thisAverage:F2} AvgMid={AverageMid:F2} Sidelaps: {rightSidelap.Overlaps.Count}";
				}
			}
			else
			{
				Image2 = null;
			}
		}

		/// <summary>
		/// Generate new thumbnail based on current image
		/// </summary>
		public void OnNewBalancedThumbnail()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			if (_originalThumbnail.BalancedImage == null)
			{
				return;
			}

			_originalThumbnail.GenerateNewThumbnail(_originalThumbnail.BalancedImage);
		}

		/// <summary>
		/// Generate new thumbnail based on current calculations
		/// </summary>
		public void OnNewThumbnail()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			var imageData = _originalThumbnail.ImageData;
			Thumbnail thumbnail = _originalThumbnail;

			// create new thumbnail based on average and x and y trend lines
			double gain = 1;
			if (UseGainSlider)
			{
				gain = _gain;
			}

			if (_useCalculatedGain)
			{
				gain *= thumbnail.ImageData.ThumbnailGain;
			}

			if (_useExposureGain)
			{
				if (_exposureDatalist.ContainsKey(imageData.ImageID))
				{
					gain *= _exposureDatalist[imageData.ImageID].Gain;
				}
			}

			if (_useLineGain)
			{
				if (_lineGainList.ContainsKey(imageData.LineNo))
				{
					gain *= _lineGainList[imageData.LineNo];
				}
			}
			else
			{
				if (_useSidelapGain)
				{
					int lineNo = imageData.LineNo;
					if (_lineInfoList.ContainsKey(lineNo))
					{
						gain /= _lineInfoList[lineNo].GetPreviousImageGain(imageData.NoInLine);
					}
				}
			}

			var adjustment = new ThumbnailAdjustments(thumbnail.ImageData.ImageID, gain, _useGradientX ? _coefficientSumX.ToArray() : null, _useGradientY ? _coefficientSumY.ToArray() : null);

			thumbnail.GetBalancedImage(adjustment);

			// save new thumbnail with balanced values
			thumbnail.GenerateNewThumbnail(thumbnail.BalancedImage!);

			// When updating is off, the new file is written but the view keeps the old data.
			if (_updateAfterAdjustment)
			{
				thumbnail.Reload();
				UpdateOverlap(imageData);

				DisplayImage(_originalThumbnail!);
			}

			Info = $"Gain: {gain:F2}";
		}

		/// <summary>
		/// Analyze histogram for dehazing
		/// </summary>
		public void OnDeHazeThumbnail()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			// we must have done area analysis before
			if (!_colorBalancingTool.HasPreviewHistogram)
			{
				Info = "No area histogram";
				return;
			}

			var imageData = _originalThumbnail.ImageData;
			Thumbnail thumbnail = _originalThumbnail;
			// The parameters come from the area histogram, so they reflect every image added since
			// it was last cleared.
			int[,] parameters = _colorBalancingTool.GetDehazeParameters(_dehazeLimitL, _dehazeLimitH, _useDeHazePerColor, _dehazeBalance);

			thumbnail.GetBalancedDeHazed(parameters);

			// save new thumbnail with balanced values
			thumbnail.GenerateNewThumbnail(thumbnail.BalancedImage!);

			if (_updateAfterAdjustment)
			{
				thumbnail.Reload();
				UpdateOverlap(imageData);

				DisplayImage(_originalThumbnail!);
			}

			Info = "De Hazed";
		}

		/// <summary>
		/// Dehaze all images
		/// </summary>
		public void OnDeHazeAll()
		{
			OnDeHazeThumbnails();
		}

		/// <summary>
		/// Dehaze all images
		/// </summary>
		public Task OnDeHazeThumbnails(List<ImageData>? list = null)
		{
			if (!_colorBalancingTool.HasPreviewHistogram)
			{
				Info = "No area histogram";
				return Task.FromResult(false);
			}


			if (list == null)
			{
				list = _imageList;
			}

			return Task.Run(() =>
							{
								ScopedActivity activity = new ScopedActivity("DeHazing");
								int i = 0;

								// Parameters are computed once and shared by all images, so the
								// whole list is dehazed the same way.
								int[,] parameters = _colorBalancingTool.GetDehazeParameters(_dehazeLimitL, _dehazeLimitH, _useDeHazePerColor, _dehazeBalance);
								Parallel.ForEach(list, imageData =>
								{
									i++;
									Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());

									thumbnail.GetBalancedDeHazed(parameters);
									thumbnail.GenerateNewThumbnail(thumbnail.BalancedImage!);
									Application.Current.Dispatcher.Invoke(() => Info = $"Dehazing {i}/{_imageList.Count}");
								});
								UpdateUI("DeHaze completed");

								activity.Dispose();
							});
		}


		/// <summary>
		/// Dehaze current images
		/// </summary>
		public void OnDeHazeThumbnailIndividual()
		{
			// Dehaze current
			List<ImageData> list = new();
			list.Add(_originalThumbnail.ImageData);

			// clear histogram
			OnClearHistogram();

			Task.Run(() =>
					 {
						 ScopedActivity activity = new ScopedActivity("Dehaze Thumbnail");

						 // The histogram is built only from this list, after clearing it above, so
						 // dehazing is tuned to just these images.
						 CalculateAreaHistogramFromPreviews(list).Wait();
						 OnDeHazeThumbnails(list).Wait();
						 OnCalculateAll().Wait();

						 UpdateUI(Info + " Done");
						 activity.Dispose();
					 });
		}

		public void OnDeHazeLine()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			// Dehaze the complete line
			int lineNo = _originalThumbnail.ImageData.LineNo;
			List<ImageData> list = _imageList.Where(i => i.LineNo == lineNo).ToList();

			// clear histogram
			OnClearHistogram();

			Task.Run(() =>
					 {
						 ScopedActivity activity = new ScopedActivity("Dehaze Thumbnail");

						 CalculateAreaHistogramFromPreviews(list).Wait();
						 OnDeHazeThumbnails(list).Wait();
						 OnCalculateAll().Wait();

						 UpdateUI(Info + " Done");
						 activity.Dispose();
					 });
		}

		public void OnDeHazeAllLines()
		{
			// Dehaze all lines
			if (_originalThumbnail == null)
			{
				return;
			}

			Task.Run(() =>
					 {
						 ScopedActivity activity = new ScopedActivity("Dehaze Thumbnail lines");
						 // The histogram is not cleared between lines, so later lines include
						 // counts from earlier ones.
						 foreach (int lineNo in _lineNoList)
						 {
							 List<ImageData>? list = _imageList.Where(i => i.LineNo == lineNo).ToList();
							 CalculateAreaHistogramFromPreviews(list).Wait();
							 OnDeHazeThumbnails(list).Wait();
						 }

						 OnCalculateAll().Wait();

						 UpdateUI(Info + " Done");
						 activity.Dispose();
					 });
		}

		/// <summary>
		/// Remove thumbnail
		/// </summary>
		public void OnClearThumbnail()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			_originalThumbnail.RemoveThumbnail();
			UpdateOverlap(_originalThumbnail.ImageData);

			DisplayImage(_originalThumbnail!);
		}

		/// <summary>
		/// Mark with flag to signal color balanced image don't exist for thumbnail selected for color balance
		/// </summary>
		public Task OnSelectAndRemoveColorBalanceFlags()
		{
			return Task.Run(() =>
			{
				int i = 0;
				List<ImageData> imageList = _imageSelection.GetHighlightedImages();
				foreach (ImageData imageData in imageList)
				{
					i++;
					imageData.RefreshThumbnail();

					// update ui and release UI thread for a while
					if (i % 100 == 0)
					{
						Application.Current.Dispatcher.Invoke(() => Info = $"{i}/{imageList.Count}");
					}
				}

				Application.Current.Dispatcher.Invoke(() => Info = "Done");
			});
		}


		/// <summary>
		/// Show color balanced previews
		/// </summary>
		public async Task OnShowColorBalancedPreviews()
		{
			await Task.Run(() =>
						   {
							   _previewsManager.SetPreviewSet(_projectManager.PreviewAnalysisPreviewSetId);
						   });
		}

		/// <summary>
		/// Show original previews
		/// </summary>
		public async Task OnShowOriginalPreviews(List<ImageData> images)
		{
			await Task.Run(() =>
						   {
							   _previewsManager.ShowOriginalPreviews(images);
						   });
		}

		/// <summary>
		/// Apply gain to original image and display it
		/// </summary>
		public void OnGainOriginal()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			double gain = 1;
			if (UseGainSlider)
			{
				gain = _gain;
			}

			if (_useCalculatedGain)
			{
				gain *= _originalThumbnail.ImageData.ThumbnailGain;
			}

			if (_useExposureGain)
			{
				if (_exposureDatalist.ContainsKey(_originalThumbnail.ImageData.ImageID))
				{
					gain *= _exposureDatalist[_originalThumbnail.ImageData.ImageID].Gain;
				}
			}

			_originalThumbnail.GainOriginal(gain);
			double average = _originalThumbnail.GetAverageImage(_originalThumbnail.OriginalImage!);
			Image1 = _originalThumbnail.GetBitmapSource();
			Info = $"Original: Average={average} Gain={gain}";
		}

		/// <summary>
		/// Order this image order
		/// </summary>
		public void OnOrderImage(ThumbnailOrder.Order order)
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			ThumbnailOrder.OnOrderImage(new List<ImageData> {_originalThumbnail.ImageData}, order);
		}

		/// <summary>
		/// Order all thumbnails to same line
		/// </summary>
		public void OnOrderAllLines(bool ascending = true, List<ImageData>? imageList = null)
		{
			if (imageList == null)
			{
				imageList = _imageList;
			}

			ThumbnailOrder.OnOrderAllLines(imageList, ascending);
		}

		/// <summary>
		/// Order all thumbnails of line to same line
		/// </summary>
		public void OnOrderLine(ThumbnailOrder.Order order, bool ascending = true)
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			int lineNo = _originalThumbnail.ImageData.LineNo;

			ThumbnailOrder.OnOrderLine(_imageList, lineNo, order, ascending);
		}

		/// <summary>
		/// Show polygons for this image
		/// </summary>
		public void OnShowPolygons(bool bringToFront = true)
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			// Create list
			List<string> imageList = new();

			foreach (var imageData in _originalThumbnail.GetLeftImages())
			{
				imageList.Add(imageData.UniqueID);
			}

			foreach (var imageData in _originalThumbnail.GetRightImages())
			{
				imageList.Add(imageData.UniqueID);
			}

			ImageData? forwardImageData = _originalThumbnail.GetForwardImage();
			if (forwardImageData != null)
			{
				imageList.Add(forwardImageData.UniqueID);
			}

			var backWardImageData = _originalThumbnail.GetBackwardImage();
			if (backWardImageData != null)
			{
				imageList.Add(backWardImageData.UniqueID);
			}

			imageList.Add(_originalThumbnail.ImageData.UniqueID);
			OnShowImagePolygonsOnMap?.Invoke(imageList);

			if (bringToFront)
			{
				ThumbnailOrder.OnBringLineTo(imageList, ThumbnailOrder.Order.Front);
			}

			_isPolygonVisible = true;
		}

		/// <summary>
		/// Show polygon for this image only
		/// </summary>
		public void OnShowPolygon()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			// Create list
			List<string> imageList = new();
			imageList.Add(_originalThumbnail.ImageData.UniqueID);
			OnShowImagePolygonsOnMap?.Invoke(imageList);

			_isPolygonVisible = true;
		}

		/// <summary>
		/// Hide polygons by empty list
		/// </summary>
		public void OnHidePolygons()
		{
			OnShowImagePolygonsOnMap?.Invoke(null);
			_isPolygonVisible = false;
		}

		/// <summary>
		/// Analyze a line and get average intensity values for all overlaps 
		/// </summary>
		public string AnalyzeLine(int lineNo, out ImageOverlapInfo averageInfo)
		{
			averageInfo = new ImageOverlapInfo(null);

			int count = 0;
			foreach (var pair in _overlapInfoList.Where((p) => p.Value.ImageData.LineNo == lineNo))
			{
				count++;
				var info = pair.Value;
				averageInfo.ThisForwardAverage += info.ThisForwardAverage;
				averageInfo.ThisBackwardAverage += info.ThisBackwardAverage;
				averageInfo.Average += info.Average;
			}

			averageInfo.ThisForwardAverage /= count;
			averageInfo.ThisBackwardAverage /= count;
			averageInfo.Average /= count;

			return $"Line {lineNo} Avg={averageInfo.Average:F2} Fwd={averageInfo.ThisForwardAverage:F2} ({averageInfo.ThisForwardAverage / averageInfo.Average:F2}) Back={averageInfo.ThisBackwardAverage:F2} ({averageInfo.ThisBackwardAverage / averageInfo.Average:F2})";
		}

		/// <summary>
		/// Analyze polygon overlaps
		/// </summary>
		public void OnAnalyze()
		{
			if (_originalThumbnail == null)
			{
				return;
			}


			StringBuilder info = new StringBuilder();
			List<ImageOverlapInfo> lineOverlaps = new List<ImageOverlapInfo>();

			foreach (var lineNo in _lineNoList)
			{
				info.AppendLine(AnalyzeLine(lineNo, out ImageOverlapInfo lineOverlap));
				lineOverlaps.Add(lineOverlap);
			}

			var totalOverlap = new ImageOverlapInfo(null);
			foreach (var lineOverlap in lineOverlaps)
			{
				totalOverlap.ThisForwardAverage += lineOverlap.ThisForwardAverage;
				totalOverlap.ThisBackwardAverage += lineOverlap.ThisBackwardAverage;
				totalOverlap.Average += lineOverlap.Average;
			}

			totalOverlap.ThisForwardAverage /= lineOverlaps.Count;
			totalOverlap.ThisBackwardAverage /= lineOverlaps.Count;
			totalOverlap.Average /= lineOverlaps.Count;
			info.AppendLine($"Average: Avg={totalOverlap.Average:F2} Fwd={totalOverlap.ThisForwardAverage:F2} ({totalOverlap.ThisForwardAverage / totalOverlap.Average:F4}) Back={totalOverlap.ThisBackwardAverage:F2} ({totalOverlap.ThisBackwardAverage / totalOverlap.Average:F4})");

			// Create trend line
			List<double> yValues = new List<double>();
			List<double> xValues = new List<double>();

			// A quadratic through three points fits exactly: forward overlap at row 0, average at
			// mid height, backward at the last row.
			xValues.Add(0);
			xValues.Add(_originalThumbnail.OriginalImage!.Rows / 2.0);
			xValues.Add(_originalThumbnail.OriginalImage!.Rows);
			yValues.Add(totalOverlap.ThisForwardAverage);
			yValues.Add(totalOverlap.Average);
			yValues.Add(totalOverlap.ThisBackwardAverage);

			double[] coefficients = Fit.Polynomial(xValues.ToArray(), yValues.ToArray(), 2,
				MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
			info.AppendLine("------------------------------------------------------");
			info.AppendLine($"p0={coefficients[0]:F2} p1={coefficients[1]:F2} p2={coefficients[2]:F2}");
			// The full fit, offset included, replaces the Y coefficients used for thumbnails.
			_coefficientSumY[0] = coefficients[0];
			_coefficientSumY[1] = coefficients[1];
			_coefficientSumY[2] = coefficients[2];
			_originalThumbnail.DrawTrendLineY(_coefficientSumY);
			DisplayImage(_originalThumbnail);

			DetailedInfo = info.ToString();
			ShowDetailedInfo = true;
		}

		/// <summary>
		/// Analyze exposure from exif: ISO, Aperture, Shutter
		/// </summary>
		public Task OnExposureValueAnalysis()
		{
			ShowImageInfo = true;
			return Task.Run(() =>
			{
				StringBuilder info = new StringBuilder();
				_exposureDatalist.Clear();

				List<int>? isoList = new List<int>();
				List<double>? shutterSpeedList = new List<double>();
				List<double>? apertureList = new List<double>();
				List<float>? expDevList = new List<float>();

				int i = 0;

				// Read IIQ values on all images in a row, so we get an approx value of ISO,Av,Tv
				foreach (var pair in _imageList.Zip(Images))
				{
					var imageData = pair.Item1;
					var img = pair.Item2;
					i++;
					Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());
					int iso = imageData.ISO;
					double shutterSpeed = imageData.ShutterSpeed;
					double aperture = imageData.Aperture;

					var ev = thumbnail.GetExposureDeviation();

					isoList.Add(imageData.ISO);
					shutterSpeedList.Add(shutterSpeed);
					apertureList.Add(aperture);
					expDevList.Add(ev);

					_exposureDatalist.Add(imageData.ImageID, new ExposureData(iso, aperture, shutterSpeed, ev));
					img.OverlapInfo = $"Iso={iso} Av={aperture:F1} Tv={shutterSpeed:F4} Ev={ev:F2}";
					Application.Current.Dispatcher.Invoke(() => Info = $"{i}/{_imageList.Count} Exp. values...");
				}

				// Min and Max throw on an empty list, so images must be loaded.
				info.AppendLine($"ISO is in range {isoList.Min()}-{isoList.Max()}");
				foreach (var iso in isoList.Distinct().OrderBy(v => v))
				{
					var count = isoList.Count(v => v == iso);
					info.AppendLine($"  ISO={iso} ({count})");
				}

				foreach (var shutterSpeed in shutterSpeedList.Distinct().OrderBy(v => v))
				{
					var count = shutterSpeedList.Count(v => Math.Abs(v - shutterSpeed) < 0.0001);
					info.AppendLine($"  Shutter={shutterSpeed:F4} ({count})");
				}

				foreach (var aperture in apertureList.Distinct().OrderBy(v => v))
				{
					var count = apertureList.Count(v => Math.Abs(v - aperture) < 0.001);
					info.AppendLine($"  Aperture={aperture:F1} ({count})");
				}


				double isoMin = isoList.Min();
				double apertureMin = apertureList.Min();
				double shutterSpeedMax = shutterSpeedList.Max();

				var avgGainList = new List<double>();

				i = 0;
				foreach (ImageInfo imageInfo in Images)
				{
					var exposure = _exposureDatalist[imageInfo.ImageData.ImageID];
					// Each ratio is taken against the brightest setting: lowest ISO, longest
					// shutter and smallest aperture number. The aperture ratio is linear, not
					// squared.
					double expoRatio = isoMin / exposure.Iso;
					double expoRatio2 = shutterSpeedMax / exposure.Tv;
					double expoRatio3 = exposure.Av / apertureMin;

					double expRatio = expoRatio * expoRatio2 * expoRatio3;
					// The ratio is turned into stops and then halved before going back to a
					// factor. An ISO of 200 against a minimum of 100 gives ratio 0.5, which is -1
					// EV, and a gain of 2^-0.5 ≈ 0.707.
					double eV = Math.Log2(expRatio); // convert back to EV
					// sqrt becouse we use 1/2 Ev
					expRatio = Math.Pow(2, eV / 2.0);
					avgGainList.Add(expRatio);
					_exposureDatalist[imageInfo.ImageData.ImageID].Gain = expRatio;
					Application.Current.Dispatcher.Invoke(() => Info = $"{++i}/{_imageList.Count} Exp. values...");
				}

				double expDev = expDevList.Average();
				double avgGainClean = avgGainList.Average();
				double desiredExpDev = expDev / 2;

				// All gains are rescaled so their mean equals 2^(-meanDeviation/2), half the
				// average exposure deviation.
				double newGainFactor = Math.Pow(2, -desiredExpDev) / avgGainClean;
				foreach (var exposure in _exposureDatalist.Values)
				{
					exposure.Gain *= newGainFactor;
				}

				// Show fit
				foreach (ImageInfo imageInfo in Images)
				{
					var ex = _exposureDatalist[imageInfo.ImageData.ImageID];
					// The inverse of the half-stop mapping: 2 × log2(gain) turns gain back into
					// stops added to the measured deviation.
					double calculatedEv = ex.Ev + Math.Log2(ex.Gain) * 2;
					imageInfo.SidelapInfo = $"Ev: Iso={ex.Iso:F2} Av={ex.Av:F2} Tv={ex.Tv:F2} Gain={ex.Gain:F2} (Ev={calculatedEv:F2})";
					Application.Current.Dispatcher.Invoke(() => Info = $"{++i}/{_imageList.Count} Exp. values...");
				}


				// Try to fit
				// by sun angle
				double[] sunAngle = new double[_imageList.Count];
				double[] calcEv = new double[_imageList.Count];
				i = 0;
				// The same event order fills both arrays, so index i pairs each sun angle with its
				// own EV.
				foreach (var imageData in _imageList.OrderBy(img => img.LoggedImage.EventId))
				{
					var exposure = _exposureDatalist[imageData.ImageID];
					double calculatedEv = exposure.Ev + Math.Log2(exposure.Gain) * 2;
					sunAngle[i] = imageData.SunAngleData;
					calcEv[i] = calculatedEv;
					i++;
				}

				double[] coefficients = Fit.Polynomial(sunAngle, calcEv, 2, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
				info.AppendLine($"----------------------");
				info.AppendLine($"Sun Angle equation:");
				info.Append($"{coefficients[0]:F4} + {coefficients[1]:F4} x A + {coefficients[2]:F4} x A*A");
				info.AppendLine($"----------------------");

				// Apply correction
				foreach (var imageData in _imageList.OrderBy(img => img.LoggedImage.EventId))
				{
					var exposure = _exposureDatalist[imageData.ImageID];
					double calculatedEv = exposure.Ev + Math.Log2(exposure.Gain) * 2;
					double fitValue = coefficients[0] + coefficients[1] * imageData.SunAngleData + coefficients[2] * (imageData.SunAngleData * imageData.SunAngleData);

					// The fitted EV for the sun angle is removed at half strength, matching the
					// half-stop convention above.
					newGainFactor = Math.Pow(2, -fitValue / 2);
					exposure.Gain *= newGainFactor;

					info.AppendLine($"{imageData.NiceName} T={imageData.LoggedImage.Time.ShortDateAndTime()} Sun={imageData.SunAngleData:F2} Ev={exposure.Ev:F2} ExpEv={calculatedEv:F2} CalcEv={fitValue:F2} GainCorrection={newGainFactor:F2}");
				}

				Application.Current.Dispatcher.Invoke(() =>
				{
					DetailedInfo = info.ToString();
					ShowDetailedInfo = true;

					Info = "Done";
				});
			});
		}

		/// <summary>
		/// Analyze exposure deviance
		/// </summary>
		public void OnExposureDeviationAnalysis()
		{
			StringBuilder detailedInfo = new StringBuilder();
			List<float> array = new List<float>();
			foreach (var imageData in _imageList)
			{
				Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());
				array.Add(thumbnail.GetExposureDeviation());
				detailedInfo.AppendLine($"{imageData.NiceName} ExpDev={thumbnail.GetExposureDeviation():F2}");
			}

			DetailedInfo = detailedInfo.ToString();
			ShowDetailedInfo = true;
		}

		/// <summary>
		/// Analyze images on sidelaps in a mission
		/// </summary>
		public void OnAnalyzeSidelap()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			if (_originalThumbnail.OriginalImage == null)
			{
				Logger.LogWarning("OriginalImage is null, how can this happen?");
				return;
			}

			_lineOverlapInfoList.Clear();
			_lineGainList.Clear();
			_lineGainP1List.Clear();
			StringBuilder info = new StringBuilder();

			// First calculate overlaps for each line
			foreach (var lineNo in _lineNoList)
			{
				LineOverlapInfo lineOverlapInfo = new LineOverlapInfo(lineNo, _overlapInfoList);
				// Built in _lineNoList order, so _lineOverlapInfoList[index] below belongs to the
				// same line.
				_lineOverlapInfoList.Add(lineOverlapInfo);
				info.AppendLine(lineOverlapInfo.Info);
			}

			// Now we have all the overlaps we need.
			// When we have overlaps, we have left and right sidelaps
			// We now calculate a relative gain so average of next right sidelap average = previous left sidelap average

			info.AppendLine("");
			double gain = 1;
			double previousGain = 1;
			double relativeGain = 1;
			_lineGainList.Clear();
			LineOverlapInfo? previousOverlap = null;
			List<double> indexList = new List<double>();
			List<double> originalAverageList = new List<double>();
			List<double> newAverageList = new List<double>();
			List<double> relativeGainList = new List<double>();
			StringBuilder lineInfo = new StringBuilder();
			int index = 0;

			// Calculate average intensities for each line
			foreach (var lineNo in _lineNoList)
			{
				LineOverlapInfo lineOverlap = _lineOverlapInfoList[index];

				double originalAverage = lineOverlap.GetAverage(LineOverlapInfo.OverlapDirection.This);
				double newAverage = originalAverage;

				if (previousOverlap != null)
				{
					double previousLineAverage = previousOverlap.GetAverage(previousOverlap.NextSidelapDirection);
					double lineAverage = lineOverlap.GetAverage(lineOverlap.PreviousSidelapDirection);
					double previousLineAverageAdjusted = previousLineAverage * previousGain;

					// Each line is scaled so the side it shares with the previous line matches
					// that line's already adjusted side. A previous side of 100 at gain 1.2
					// against this side of 100 gives 1.2.
					relativeGain = previousLineAverageAdjusted / lineAverage;
					gain = relativeGain;
					newAverage = originalAverage * gain;

					string previousSide = previousOverlap.IsRightNext ? "R: " : "L: ";
					string thisSide = lineOverlap.IsRightNext ? "L: " : "R: ";
					lineInfo.AppendLine($"  {thisSide} {previousLineAverage:F2} -> {previousLineAverageAdjusted:F2}");
					lineInfo.AppendLine($"  {previousSide} {lineAverage:F2} -> {lineAverage * gain:F2}");
					lineInfo.AppendLine($"Line {lineNo} Avg={originalAverage:F2} -> {newAverage:F2}");
					info.AppendLine($"Line={lineNo} Gain={gain:F4} RelativeGain={relativeGain:F4} Avg: {originalAverage:F2}->{newAverage:F2}");
				}
				else
				{
					lineInfo.AppendLine($"Line {lineNo} Avg={originalAverage:F2}");
				}

				// The first line keeps gain 1 and sets the reference for the rest.
				relativeGainList.Add(relativeGain);
				_lineGainList.Add(lineNo, gain);
				previousOverlap = lineOverlap;
				previousGain = gain;
				indexList.Add(index);
				originalAverageList.Add(originalAverage);
				newAverageList.Add(newAverage);
				index++;
			}

			info.AppendLine("");
			info.AppendLine(lineInfo.ToString());
			info.AppendLine("");

			if (indexList.Count > 1)
			{
				// Try to smoothen gain over line: First order:
				double[] oldTrend = Fit.Polynomial(indexList.ToArray(), originalAverageList.ToArray(), 1, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
				double[] newTrend = Fit.Polynomial(indexList.ToArray(), newAverageList.ToArray(), 1, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
				double[] relativeGainTrend = Fit.Polynomial(indexList.ToArray(), relativeGainList.ToArray(), 1, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
				info.AppendLine("");
				info.AppendLine($"Line Old Trend: {oldTrend[0]:F2} {oldTrend[1]:F2}");
				info.AppendLine($"Line New Trend: {newTrend[0]:F2} {newTrend[1]:F2}");
				info.AppendLine($"Rel. gain Trend: {relativeGainTrend[0]:F2} {relativeGainTrend[1]:F2}");
				info.AppendLine("");

				index = 0;
				foreach (var lineNo in _lineNoList)
				{
					// Turn trend line to smooth out color balance over all images in line
					double originalAverage = originalAverageList[index];
					// The slope is how far the adjusted trend across lines differs from the
					// original trend.
					double slope = oldTrend[1] - newTrend[1];
					if (_useLineGainSmoothing)
					{
						slope *= 2.65;
						LineOverlapInfo lineOverlap = _lineOverlapInfoList[index];
						double factor = 2.25;
						// The tilt sign follows which side the next line lies on, so the
						// correction leans toward the correct neighbour.
						_lineGainP1List.Add(lineNo, lineOverlap.IsRightNext ? -slope * factor : slope * factor);
					}

					// Example: slope 2, index 3, average 100 gives (6 + 100) / 100 = 1.06.
					double trendGain = (slope * index + originalAverage) / originalAverage;
					_lineGainList[lineNo] = _lineGainList[lineNo] * trendGain;
					info.AppendLine($"Line={lineNo} Gain={_lineGainList[lineNo]:F4}");
					index++;
				}


				// Show coefficients for each overlap, so we can get an Y direction gradient trend:
				info.AppendLine("------------------------------------------------------");
				info.AppendLine("Forward/backward trend line");
				info.AppendLine("------------------------------------------------------");
				var coefficientsList = new Dictionary<int, List<double>>() {{0, new List<double>()}, {1, new List<double>()}, {2, new List<double>()}};
				foreach (LineOverlapInfo lineOverlapInfo in _lineOverlapInfoList)
				{
					var coefficients = lineOverlapInfo.AnalyzeGradientY(_originalThumbnail.OriginalImage.Rows);
					info.AppendLine($"Line {lineOverlapInfo.LineNo}: p0={coefficients[0]:F4} p1={coefficients[1]:F4} p2={coefficients[2]:F4}");
					coefficientsList[0].Add(coefficients[0]);
					coefficientsList[1].Add(coefficients[1]);
					coefficientsList[2].Add(coefficients[2]);
				}

				double p0all = coefficientsList[0].Average();
				double p1all = coefficientsList[1].Average();
				double p2all = coefficientsList[2].Average();
				info.AppendLine("------------------------------------------------------");
				info.AppendLine($"Total: p0={p0all:F4} p1={p1all:F4} p2={p2all:F4}");

				// The Y offset is dropped so only the gradient shape is applied.
				_coefficientSumY[0] = 0;
				_coefficientSumY[1] = p1all;
				_coefficientSumY[2] = p2all;

				// Show coefficients for each overlap, so we can get an X direction gradient trend:
				info.AppendLine("------------------------------------------------------");
				info.AppendLine("Sideward trend line");
				info.AppendLine("------------------------------------------------------");
				coefficientsList = new Dictionary<int, List<double>>() {{0, new List<double>()}, {1, new List<double>()}, {2, new List<double>()}};
				foreach (LineOverlapInfo lineOverlapInfo in _lineOverlapInfoList)
				{
					var coefficients = lineOverlapInfo.AnalyzeGradientX(_originalThumbnail.OriginalImage.Cols);
					info.AppendLine($"Line {lineOverlapInfo.LineNo}: p0={coefficients[0]:F4} p1={coefficients[1]:F4} p2={coefficients[2]:F4}");
					coefficientsList[0].Add(coefficients[0]);
					coefficientsList[1].Add(coefficients[1]);
					coefficientsList[2].Add(coefficients[2]);
				}

				p0all = coefficientsList[0].Average();
				p1all = coefficientsList[1].Average();
				p2all = coefficientsList[2].Average();
				info.AppendLine("------------------------------------------------------");
				info.AppendLine($"Total: p0={p0all:F4} p1={p1all:F4} p2={p2all:F4}");

				_coefficientSumX[0] = p0all;
				_coefficientSumX[1] = p1all;
				_coefficientSumX[2] = p2all;
			}

			// The X offset is zeroed whether or not the fits ran, so generated thumbnails never
			// shift brightness through p0.
			_coefficientSumX[0] = 0;
			DetailedInfo = info.ToString();
			ShowDetailedInfo = true;
		}

		/// <summary>
		/// get gradient y from this image overlap average
		/// </summary>
		public void OnGetGradientYFromOverlap()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			int lineNo = _originalThumbnail.ImageData.LineNo;
			GetGradientYFromOverlapLine(lineNo);
		}

		/// <summary>
		/// Analyze and get gradient y from overlap average for all images in a line
		/// </summary>
		private void GetGradientYFromOverlapLine(int lineNo)
		{
			var lineInfo = _lineOverlapInfoList.Find(o => o.LineNo == lineNo);

			if (lineInfo == null)
			{
				Info = $"Could not find info for line {lineNo}";
				return;
			}

			// The gradient is fitted over the current thumbnail's height, so one must be loaded.
			var coefficients = lineInfo.AnalyzeGradientY(_originalThumbnail.OriginalImage.Rows);

			_coefficientSumY[0] = 0; // ignore offset
			_coefficientSumY[1] = coefficients[1];
			_coefficientSumY[2] = coefficients[2];
			Info = $"GradientY: p0={coefficients[0]:F4} p1={coefficients[1]:F4} p2={coefficients[2]:F4}";
		}


		/// <summary>
		/// get gradient x from this image overlap average
		/// </summary>
		public void OnGetGradientXFromOverlap()
		{
			if (_originalThumbnail == null)
			{
				return;
			}

			int lineNo = _originalThumbnail.ImageData.LineNo;
			GetGradientXFromOverlapLine(lineNo);
		}

		/// <summary>
		/// Analyze and get gradient x from overlap for all image in a line
		/// </summary>
		private void GetGradientXFromOverlapLine(int lineNo)
		{
			var lineInfo = _lineOverlapInfoList.Find(o => o.LineNo == lineNo);

			if (lineInfo == null)
			{
				Info = $"Could not find info for line {lineNo}";
				return;
			}

			var coefficients = lineInfo.AnalyzeGradientX(_originalThumbnail.OriginalImage.Cols);

			_coefficientSumX[0] = 0; // ignore offset
			_coefficientSumX[1] = coefficients[1];
			_coefficientSumX[2] = coefficients[2];
			Info = $"GradientX: p0={coefficients[0]:F4} p1={coefficients[1]:F4} p2={coefficients[2]:F4}";
		}

		/// <summary>
		/// Set a gradient in x direction from the gain value
		/// </summary>
		public void OnFakeGradientX()
		{
			// A gain of 150 gives p1 = 0.02. A gain of 50 gives -0.02 with p0 = cols × 0.02 (8 for
			// 400 columns), so the line ends at 0 on the right edge instead of going negative.
			double p1 = (_gain100 - 100) / 2500.0;
			_coefficientSumX[0] = p1 < 0 ? (-(_originalThumbnail.OriginalImage.Cols * p1)) : 0;
			_coefficientSumX[1] = p1;
			_coefficientSumX[2] = 0;
			Info = $"GradientX: p0={_coefficientSumX[0]:F4} p1={_coefficientSumX[1]:F4} p2={_coefficientSumX[2]:F4}";
		}

		/// <summary>
		/// Reset gain
		/// </summary>
		public void ResetGain()
		{
			Gain = 100;
		}

		/// <summary>
		/// Handle slider value and set value + label
		/// </summary>
		public void SliderReset0()
		{
			SliderValue0 = 0;
		}

		/// <summary>
		/// Handle slider value and set value + label
		/// </summary>
		public void SliderReset1()
		{
			SliderValue1 = 0;
		}

		/// <summary>
		/// Handle slider value and set value + label
		/// </summary>
		public void SliderReset2()
		{
			SliderValue2 = 0;
		}

		/// <summary>
		/// Used to display test value under thumb
		/// </summary>
		public void LiveSlider(int value)
		{
			double p1 = value / 1000.0;
			// The offset centres the line, so it is zero at mid width and changes only the tilt.
			_coefficientSumX[0] = -(_originalThumbnail.OriginalImage.Cols * p1) / 2;
			_coefficientSumX[1] = p1;
			_coefficientSumX[2] = 0;
			_originalThumbnail.Reload();
			_originalThumbnail.DrawTrendLineX(_coefficientSumX);
			DisplayImage(_originalThumbnail);
			Info = $"GradientX: p0={_coefficientSumX[0]:F4} p1={_coefficientSumX[1]:F4} p2={_coefficientSumX[2]:F4}";

			ClearAllUseMarks();
			UseGradientX = true;
		}


		/// <summary>
		/// Set what the sliders work on
		/// </summary>
		private void SetSliderMode(SliderMode sliderMode)
		{
			_sliderMode = sliderMode;

			switch (sliderMode)
			{
				case SliderMode.GradientX:
					SliderLabel0 = "Left";
					SliderLabel1 = "Mid";
					SliderLabel2 = "Right";
					SliderValue0 = 0;
					SliderValue1 = 0;
					SliderValue2 = 0;
					break;
				case SliderMode.GradientY:
					SliderLabel0 = "Top";
					SliderLabel1 = "Mid";
					SliderLabel2 = "Bottom";
					SliderValue0 = 0;
					SliderValue1 = 0;
					SliderValue2 = 0;
					break;


				case SliderMode.Dehaze:
					SliderLabel0 = "LowLimit";
					SliderLabel1 = "";
					SliderLabel2 = "HighLimit";
					// The slider holds the square root, and LiveSlider squares it back. 1020
					// becomes 32, then 1024, so the round trip is not exact.
					SliderValue0 = Convert.ToInt32(Math.Sqrt(_dehazeLimitL));
					SliderValue1 = 0;
					SliderValue2 = Convert.ToInt32(Math.Sqrt(_dehazeLimitH));

					break;

				case SliderMode.Smoothing:
					SliderLabel0 = "Factor";
					SliderLabel1 = "Offset";
					SliderLabel2 = "";
					// Sliders are integers and these values are stored ×10, so 1.0 shows as 10.
					SliderValue0 = Convert.ToInt32(_smoothFactor * 10);
					SliderValue1 = Convert.ToInt32(_smoothOffset * 10);
					SliderValue2 = 0;
					break;

				case SliderMode.DifferenceGain:
					SliderLabel0 = "Diff Factor";
					SliderLabel1 = "";
					SliderLabel2 = "";
					SliderValue0 = Convert.ToInt32(_differenceGain);
					SliderValue1 = 0;
					SliderValue2 = 0;
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Used to display test value under thumb
		/// </summary>
		public void LiveSlider()
		{
			double div;
			double left, mid, right;
			double top, bottom;
			switch (_sliderMode)
			{
				case SliderMode.GradientX:
					div = 10;
					left = _sliderValue0 / div;
					mid = _sliderValue1 / div;
					right = _sliderValue2 / div;

					LiveSliderX(left, mid, right);
					break;

				case SliderMode.GradientY:
					div = 10;
					top = _sliderValue0 / div;
					mid = _sliderValue1 / div;
					bottom = _sliderValue2 / div;

					LiveSliderY(top, mid, bottom);
					break;

				case SliderMode.Dehaze:
					// Negative slider values square to positive, so Max only guards against a zero
					// or negative result.
					_dehazeLimitL = Math.Max(0, Convert.ToInt32(Math.Pow(_sliderValue0, 2)));
					_dehazeLimitH = Math.Max(0, Convert.ToInt32(Math.Pow(_sliderValue2, 2)));
					Info = $"L={_dehazeLimitL} H={_dehazeLimitH}";
					break;

				case SliderMode.Smoothing:
					_smoothFactor = _sliderValue0 / 10.0;
					_smoothOffset = _sliderValue1 / 10.0;
					Info = $"SmoothFactor={_smoothFactor:F2} SmoothOffset={_smoothOffset:F2}";
					break;

				case SliderMode.DifferenceGain:
					// Stays at 1 or more, so the difference image is never scaled down.
					_differenceGain = Math.Max(1, _sliderValue0);
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// calculate coefficients from top, left and right values in x direction
		/// </summary>
		private double[] CalculateCoefficients(double left, double mid, double right)
		{
			double[] coefficients = new double[3];
			int cols = _originalThumbnail.OriginalImage.Cols;
			var xValues = new List<double>();
			var yValues = new List<double>();
			var histogram = new List<double>();

			xValues.Add(0);
			xValues.Add((double) cols / 2);
			xValues.Add(cols);

			// Values are negated so the fitted curve counteracts the measured offsets. Three
			// points give an exact quadratic.
			yValues.Add(-left);
			yValues.Add(-mid);
			yValues.Add(-right);
			return Fit.Polynomial(xValues.ToArray(), yValues.ToArray(), 2, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
		}

		/// <summary>
		/// calculate coefficients from top, mid and bottom values in y direction
		/// </summary>
		private double[] CalculateCoefficientsY(double top, double mid, double bottom)
		{
			int rows = _originalThumbnail.OriginalImage.Rows;
			double[] xValues = { 0, (double) rows / 2, rows };
			double[] yValues = { -top, -mid, -bottom };
			return Fit.Polynomial(xValues, yValues, 2, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
		}

		/// <summary>
		/// Used to display test value under thumb in x direction
		/// </summary>
		public void LiveSliderX(double left, double mid, double right)
		{
			double[] coefficientsOfTrendLine = CalculateCoefficients(left, mid, right);
			int cols = _originalThumbnail.OriginalImage.Cols;
			double l = coefficientsOfTrendLine[0];
			double m = coefficientsOfTrendLine[0] + coefficientsOfTrendLine[1] * (cols / 2.0) + coefficientsOfTrendLine[2] * Math.Pow(cols / 2, 2);
			double r = coefficientsOfTrendLine[0] + coefficientsOfTrendLine[1] * (cols) + coefficientsOfTrendLine[2] * Math.Pow(cols, 2);


			// calculate a new 2st order alignment
			var xValues = new List<double>();
			var yValues = new List<double>();

			xValues.Add(0);
			xValues.Add(cols / 2.0);
			xValues.Add(cols);

			// The real coefficients are stored before the display copy below is changed.
			_coefficientSumX[0] = coefficientsOfTrendLine[0];
			_coefficientSumX[1] = coefficientsOfTrendLine[1];
			_coefficientSumX[2] = coefficientsOfTrendLine[2];

			// only modify slider coefficients
			yValues.Add(left);
			yValues.Add(mid);
			yValues.Add(right);
			var histogram = Fit.Polynomial(xValues.ToArray(), yValues.ToArray(), 2, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
			// Only the drawn copy is lifted by 30; the stored coefficients are unchanged.
			histogram[0] += 30;
			_originalThumbnail.Reload();
			_originalThumbnail.DrawTrendLineX(histogram.ToArray());
			DisplayImage(_originalThumbnail);

			ClearAllUseMarks();
			// Live X editing leaves X as the only active adjustment.
			UseGradientX = true;
			Info = $"p0={coefficientsOfTrendLine[0]:F2} p1={coefficientsOfTrendLine[1]:F2} p2={coefficientsOfTrendLine[2]:F2} " +
				$" L={l:F2} M={m:F2} R={r:F2}";
		}

		/// <summary>
		/// Used to display test value under thumb in y direction
		/// </summary>
		public void LiveSliderY(double top, double mid, double bottom)
		{
			double[] coefficientsOfTrendLine = CalculateCoefficientsY(top, mid, bottom);
			int rows = _originalThumbnail.OriginalImage.Rows;
			double l = coefficientsOfTrendLine[0];
			double m = coefficientsOfTrendLine[0] + coefficientsOfTrendLine[1] * (rows / 2.0) + coefficientsOfTrendLine[2] * Math.Pow(rows / 2, 2);
			double r = coefficientsOfTrendLine[0] + coefficientsOfTrendLine[1] * (rows) + coefficientsOfTrendLine[2] * Math.Pow(rows, 2);


			// calculate a new 2nd order alignment
			var xValues = new List<double>();
			var yValues = new List<double>();

			xValues.Add(0);
			xValues.Add(rows / 2.0);
			xValues.Add(rows);

			_coefficientSumY[0] = coefficientsOfTrendLine[0];
			_coefficientSumY[1] = coefficientsOfTrendLine[1];
			_coefficientSumY[2] = coefficientsOfTrendLine[2];

			// only modify slider coefficients
			yValues.Add(top);
			yValues.Add(mid);
			yValues.Add(bottom);
			var histogram = Fit.Polynomial(xValues.ToArray(), yValues.ToArray(), 2, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
			histogram[0] += 30;
			_originalThumbnail.Reload();
			_originalThumbnail.DrawTrendLineY(histogram.ToArray());
			DisplayImage(_originalThumbnail);

			ClearAllUseMarks();
			UseGradientY = true;
			Info = $"p0={coefficientsOfTrendLine[0]:F2} p1={coefficientsOfTrendLine[1]:F2} p2={coefficientsOfTrendLine[2]:F2} " +
				$" L={l:F2} M={m:F2} R={r:F2}";
		}

		/// <summary>
		/// Bend image half way each side
		/// </summary>
		public void BendImageX()
		{
			ImageOverlapInfo overlapInfo = _imageOverlapInfo;
			double left = 0;
			double mid = 0;
			double right = 0;

			int count = 0;
			if (overlapInfo.ThisLeft0Average != 0)
			{
				left = overlapInfo.Average - overlapInfo.ThisLeft0Average;
				count++;
			}

			if (overlapInfo.ThisLeft1Average != 0)
			{
				left += overlapInfo.Average - overlapInfo.ThisLeft1Average;
				// The two values are averaged only when both exist. A lone second overlap is used
				// as is.
				if (count == 1)
				{
					left /= 2;
				}
			}

			count = 0;
			if (overlapInfo.ThisRight0Average != 0)
			{
				right = overlapInfo.Average - overlapInfo.ThisRight0Average;
				count++;
			}

			if (overlapInfo.ThisRight1Average != 0)
			{
				right += overlapInfo.Average - overlapInfo.ThisRight1Average;
				if (count == 1)
				{
					right /= 2;
				}
			}

			// Values are scaled ×10 before going to the X preview.
			LiveSliderX(-left * 10, -mid * 10, -right * 10);
		}

		/// <summary>
		/// Bend image to neutalize sidelaps
		/// </summary>
		public void BendImageExtX()
		{
			ImageOverlapInfo overlapInfo = _imageOverlapInfo;

			CalculateGradientToAlignSidelaps(overlapInfo, out var left, out var mid, out var right);

			LiveSliderX(left, mid, right);
		}


		/// <summary>
		/// Bend image to neutalize sidelaps for all images
		/// </summary>
		public Task BendImageExtAllX()
		{
			return Task.Run(() =>
			{
				ScopedActivity activity = new ScopedActivity("Smoothing thumbnails");
				double left, mid, right;
				List<ImageData> list = _imageList;
				int i = 0;
				foreach (var imageData in list)
				{
					i++;
					// Images without earlier overlap info are skipped.
					if (_overlapInfoList.ContainsKey(imageData.ImageID))
					{
						// get original data
						var imageInfo = UpdateOverlap(imageData);
						Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());

						// create new thumbnail based on left and rigth gradient difference and replace original thumbnail
						double gain = 1;
						CalculateGradientToAlignSidelaps(imageInfo, out left, out mid, out right);

						// get coefficients
						var coefficients = CalculateCoefficients(left, mid, right);

						var adjustment = new ThumbnailAdjustments(thumbnail.ImageData.ImageID, gain, coefficients);

						thumbnail.GetBalancedImage(adjustment);

						// save new thumbnail with balanced values
						thumbnail.GenerateNewThumbnail(thumbnail.BalancedImage!);

						Application.Current.Dispatcher.Invoke(() =>
						{
							Info = $"{i}/{_imageList.Count} L={left:F2} M={mid:F2} R={right:F2}";
						});
					}
				}

				// Overlaps are rebuilt after all thumbnails change, so the analysis reflects the
				// new files.
				BuildImageOverlapInfoList().Wait();
				OnAnalyzeSidelap();
				UpdateUI("Smoothing done");
				activity.Dispose();
			});
		}


		/// <summary>
		/// Clear histogram
		/// </summary>
		public void OnClearHistogram()
		{
			_histogramCanvas?.Children.Clear();
			_colorBalancingTool.ClearPreviewHistogram();
		}

		/// <summary>
		/// Calculate color balancing histogram based on  differences 
		/// </summary>
		public void OnCalculateMapHistogram()
		{
			OnClearHistogram();
			CalculateAreaHistogramFromPreviews();
		}

		/// <summary>
		/// Calculate histogram
		/// </summary>
		private Task CalculateAreaHistogramFromPreviews(List<ImageData>? list = null)
		{
			if (list == null)
			{
				list = _imageList;
			}

			if (list == null)
			{
				return Task.FromResult(false);
			}

			if (list.Count == 0)
			{
				return Task.FromResult(false);
			}

			return Task.Run(() =>
			{
				int i = 0;
				foreach (var imageData in list)
				{
					i++;
					Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());

					// Each image adds to one shared histogram, which must be cleared first for a
					// fresh result.
					_colorBalancingTool.SetPreviewHistogram(thumbnail.OriginalImage!);

					if ((i % 10) == 0)
					{
						Application.Current.Dispatcher.Invoke(() =>
						{
							Info = $"{i}/{list.Count}";
						});
					}
				}

				Application.Current.Dispatcher.Invoke(() =>
				{
					// Draw histogram
					double maxR = _colorBalancingTool.PreviewHistogramR.Max();
					double maxG = _colorBalancingTool.PreviewHistogramG.Max();
					double maxB = _colorBalancingTool.PreviewHistogramB.Max();
					double maxAll = Math.Max(maxR, Math.Max(maxG, maxB));

					DrawHistogramLine(_colorBalancingTool.PreviewHistogramR, Brushes.Red, maxAll);
					DrawHistogramLine(_colorBalancingTool.PreviewHistogramG, Brushes.Green, maxAll);
					DrawHistogramLine(_colorBalancingTool.PreviewHistogramB, Brushes.Blue, maxAll);

					ShowHistogram = true;
				});


				var dehaze = _colorBalancingTool.GetDehazeParameters(_dehazeLimitL, _dehazeLimitH, _useDeHazePerColor, _dehazeBalance);
				string info = $"R:{dehaze[0, 0]},{dehaze[0, 1]} R:{dehaze[1, 0]},{dehaze[1, 1]} R:{dehaze[2, 0]},{dehaze[2, 1]}";
				UpdateUI(info);
			});
		}

		public void ShowThumbnailHistogram()
		{
			OnClearHistogram();
			if (_originalThumbnail.GenerateHistogram())
			{
				double maxR = _originalThumbnail.HistogramR.Max();
				double maxG = _originalThumbnail.HistogramG.Max();
				double maxB = _originalThumbnail.HistogramB.Max();
				double maxAll = Math.Max(maxR, Math.Max(maxG, maxB));
				DrawHistogramLine(_originalThumbnail.HistogramR, Brushes.Red, maxAll);
				DrawHistogramLine(_originalThumbnail.HistogramG, Brushes.Green, maxAll);
				DrawHistogramLine(_originalThumbnail.HistogramB, Brushes.Blue, maxAll);
				ShowHistogram = true;
			}
		}

		/// <summary>
		/// Draw histogram line, data normalized to height=256
		/// </summary>
		private void DrawHistogramLine(double[] histogramData, Brush color, double maxValue)
		{
			// draw histogram line
			double canvasHeight = 256;
			double xValue = 0;
			// The curve starts from bin 1, so bin 0 is never drawn. Heights scale so the maximum
			// reaches the top of a 256-pixel canvas, with y measured down from the top.
			double y = (canvasHeight - ((canvasHeight * histogramData[1]) / maxValue / 1));
			if (y < 0)
				y = 0;
			PathFigure pathFigure = new PathFigure();
			pathFigure.StartPoint = new Point(0, y);
			PathSegmentCollection segments = new PathSegmentCollection();
			for (int i = 1; i < histogramData.Length; i++)
			{
				double value = histogramData[i];
				xValue++;
				y = (canvasHeight - ((canvasHeight * value) / maxValue / 1));
				if (y > canvasHeight)
				{
					Logger.LogDebug($"y={y}");
					y = canvasHeight;
				}

				if (y < 0)
					y = 0;
				if (y <= canvasHeight)
				{
					LineSegment lineSegment = new LineSegment();
					lineSegment.Point = new Point(xValue, y);
					segments.Add(lineSegment);
				}
			}

			LineSegment lineSegment2 = new LineSegment();
			// A short extra segment continues the last level 2 pixels to the right.
			lineSegment2.Point = new Point(xValue + 2, y);
			segments.Add(lineSegment2);
			pathFigure.Segments = segments;
			PathFigureCollection pathFigureCollection = new PathFigureCollection();
			pathFigureCollection.Add(pathFigure);
			PathGeometry pathGeometry = new PathGeometry();
			pathGeometry.Figures = pathFigureCollection;
			System.Windows.Shapes.Path path2 = new System.Windows.Shapes.Path();
			path2.Stroke = color;
			path2.StrokeThickness = 1;
			path2.Data = pathGeometry;
			if (_histogramCanvas is not null)
			{
				_histogramCanvas.Children.Add(path2);
			}
			else
			{
				Logger.LogDebug("No histogram canvas");
			}
		}

		/// <summary>
		/// Calculate gradient values to align sidelaps
		/// </summary>
		private void CalculateGradientToAlignSidelaps(ImageOverlapInfo overlapInfo, out double left, out double mid, out double right)
		{
			left = 0;
			mid = 0;
			right = 0;

			int count = 0;
			if (overlapInfo.ThisLeft0Average != 0 && overlapInfo.OtherLeft0Average != 0)
			{
				left = overlapInfo.OtherLeft0Average - overlapInfo.ThisLeft0Average;
				count++;
			}

			if (overlapInfo.ThisLeft1Average != 0 && overlapInfo.OtherLeft1Average != 0)
			{
				left += (overlapInfo.OtherLeft1Average - overlapInfo.ThisLeft1Average);
				if (count == 1)
				{
					left /= 2;
				}
			}

			count = 0;
			if (overlapInfo.ThisRight0Average != 0 && overlapInfo.OtherRight0Average != 0)
			{
				right = overlapInfo.OtherRight0Average - overlapInfo.ThisRight0Average;
				count++;
			}

			if (overlapInfo.ThisRight1Average != 0 && overlapInfo.OtherRight1Average != 0)
			{
				right += (overlapInfo.OtherRight1Average - overlapInfo.ThisRight1Average);
				if (count == 1)
				{
					right /= 2;
				}
			}

			// Try to smoothen: make a slent on numbers and avaluate smoothAvr
			double smoothFactor = _smoothFactor;
			// The offset pushes each value away from zero. Zero counts as negative and becomes
			// -offset.
			left = left + (left > 0 ? _smoothOffset : -_smoothOffset);
			right = right + (right > 0 ? _smoothOffset : -_smoothOffset);
			left *= smoothFactor;
			right *= smoothFactor;
			// The middle is the mean of both sides, so the curve only bows when the sides differ.
			mid = (left + right) / 2;
		}

		/// <summary>
		/// Calculate gradient values to align overlaps
		/// </summary>
		private void CalculateGradientToAlignOverlaps(ImageOverlapInfo overlapInfo, out double top, out double mid, out double bottom)
		{
			top = 0;
			mid = 0;
			bottom = 0;

			int count = 0;
			if (overlapInfo.ThisForwardAverage != 0 && overlapInfo.OtherForwardAverage != 0)
			{
				top = overlapInfo.OtherForwardAverage - overlapInfo.ThisForwardAverage;
				count++;
			}

			count = 0;
			if (overlapInfo.ThisBackwardAverage != 0 && overlapInfo.OtherBackwardAverage != 0)
			{
				bottom = overlapInfo.OtherBackwardAverage - overlapInfo.ThisBackwardAverage;
				count++;
			}

			// Try to smoothen: make a slent on numbers and avaluate smoothAvr
			double smoothFactor = _smoothFactor;
			// The offset is applied the same way as for sidelaps; a zero difference becomes
			// -offset.
			top = top + (top > 0 ? _smoothOffset : -_smoothOffset);
			bottom = bottom + (bottom > 0 ? _smoothOffset : -_smoothOffset);
			top *= smoothFactor;
			bottom *= smoothFactor;
			mid = (top + bottom) / 2;
		}

		public void OnNewThumbnailsBasedOnAccumulatedAdjustments()
		{
			Task.Run
			(() =>
			 {
				 List<ImageData> list = _imageList;
				 int i = 0;
				 Parallel.ForEach(list, (imageData) =>
								   {
									   i++;
									   var adjustment = imageData.ThumbnailAdjustments;
									   if (adjustment == null)
									   {
										   Logger.LogDebug($"Image {imageData.NiceName} has no adjustments");
									   }
									   else
									   {
										   // The per-step list is cleared because the accumulated
										   // adjustment now holds its effect.
										   imageData.ThumbnailAdjustmentsList.Clear();

										   Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());
										   thumbnail.GetBalancedImage(adjustment);

										   // save new thumbnail with balanced values
										   thumbnail.GenerateNewThumbnail(thumbnail.BalancedImage!);
									   }

									   Application.Current.Dispatcher.Invoke(() =>
																	 {
																		 Info = $"{i}/{_imageList.Count}";
																	 });
								   });

				 BuildImageOverlapInfoList().Wait();
				 OnAnalyzeSidelap();

				 UpdateUI("New thumbnails done");
			 });
		}


		/// <summary>
		/// Reset balance
		/// </summary>
		public Task ExposureBalanceReset(Thumbnail.Source source = Thumbnail.Source.SourcePreviewAuto)
		{
			return Task.Run(() =>
							{
								// Setting the field directly avoids the setter, which reloads the
								// current image. Only the change notification is raised.
								_thumbnailSourceIndex = (int) source;
								NotifyOfPropertyChange(nameof(ThumbnailSourceIndex));
								OverlapAllLinesCalc().Wait();
								BuildImageOverlapInfoList().Wait();
								OnAnalyzeSidelap();
								Application.Current.Dispatcher.Invoke(() =>
																	  {
																		  DisplayImage(_originalThumbnail!);
																	  });
							});
		}

		/// <summary>
		/// Balance exposure for an entire day
		/// </summary>
		public Task ExposureBalance1()
		{
			return Task.Run(() =>
							{
								ScopedActivity activity = new ScopedActivity("ExposureBalance1");

								// first order
								LoadAndCalculate().Wait();
								OnOrderAllLines();

								ClearAllUseMarks();
								// This load runs on a worker thread and is not awaited before the
								// dispatcher refresh that follows.
								LoadImage(_imageList[ImageDataIndex]);
								Application.Current.Dispatcher.Invoke(() =>
																	  {
																		  _originalThumbnail.Reload();
																		  UpdateOverlap(_originalThumbnail.ImageData);
																		  DisplayImage(_originalThumbnail!);
																	  });
								BuildImageOverlapInfoList().Wait();
								OnAnalyzeSidelap();
								activity.Dispose();
							});
		}

		/// <summary>
		/// Balance exposure for an entire day, new thumbs
		/// </summary>
		public Task ExposureBalance2()
		{
			return Task.Run(() =>
							{
								ScopedActivity activity = new ScopedActivity("ExposureBalance2");
								// re-calculate overlaps for preview thumbnails
								BuildImageOverlapInfoList().Wait();
								OnAnalyzeSidelap();
								OnOrderAllLines();

								ClearAllUseMarks();
								UseGradientX = true;
								UseGradientY = true;

								OnCalcGradient().Wait();
								OnGenerateThumbnails().Wait();

								// Now test new thumbnails
								_thumbnailSourceIndex = 5;
								NotifyOfPropertyChange(nameof(ThumbnailSourceIndex));
								OverlapAllLinesCalc().Wait(); // Soft color difference = We want an equal intensity in an image row
								BuildImageOverlapInfoList().Wait();
								OnAnalyzeSidelap();
								ClearAllUseMarks();

								Application.Current.Dispatcher.Invoke(() =>
																	  {
																		  _originalThumbnail.Reload();
																		  UpdateOverlap(_originalThumbnail.ImageData);
																		  DisplayImage(_originalThumbnail!);
																	  });
								activity.Dispose();
							});
		}

		/// <summary>
		/// Balance exposure for an entire day, new thumbs
		/// </summary>
		public Task ExposureBalance3()
		{
			return Task.Run(() =>
							{
								ScopedActivity activity = new ScopedActivity("ExposureBalance3");
								// re-calculate overlaps for preview thumbnails
								BuildImageOverlapInfoList().Wait();
								OnAnalyzeSidelap();

								ClearAllUseMarks();
								UseGradientX = true;
								UseGradientY = true;

								foreach (int lineNo in _lineNoList)
								{
									OnCalcGradient(lineNo).Wait();
									List<ImageData> list = _imageList.Where(i => i.LineNo == lineNo).ToList();
									OnGenerateThumbnails(list).Wait();
								}

								// We now have smoothened the thumbnails a little bit, there is still a gradient in top to bottom
								// but lets redisplay the overlaps now

								// Now test new thumbnails
								_thumbnailSourceIndex = 5;
								NotifyOfPropertyChange(nameof(ThumbnailSourceIndex));
								OverlapAllLinesCalc().Wait(); // Soft color difference = We want an equal intensity in an image row
								BuildImageOverlapInfoList().Wait();
								OnAnalyzeSidelap();

								Application.Current.Dispatcher.Invoke(() =>
																	  {
																		  DisplayImage(_originalThumbnail!);
																	  });
								activity.Dispose();
							});
		}

		/// <summary>
		/// Balance exposure for an entire day, new thumbs
		/// </summary>
		public Task ExposureBalance4()
		{
			return Task.Run(() =>
							{
								ScopedActivity activity = new ScopedActivity("ExposureBalance4");
								// re-calculate overlaps for preview thumbnails
								BuildImageOverlapInfoList().Wait();
								OnAnalyzeSidelap();
								OverlapAllLinesCalc().Wait(); // Soft color difference = We want an equal intensity in an image row

								ClearAllUseMarks();

								UseLineGain = true;
								OnGenerateThumbnails().Wait();

								// We now have smoothened the thumbnails a little bit, there is still a gradient in top to bottom
								// but lets redisplay the overlaps now

								// Now test new thumbnails
								OverlapAllLinesCalc().Wait(); // Soft color difference = We want an equal intensity in an image row
								BuildImageOverlapInfoList().Wait();
								OnAnalyzeSidelap();

								Application.Current.Dispatcher.Invoke(() =>
																	  {
																		  DisplayImage(_originalThumbnail!);
																	  });
								activity.Dispose();
							});
		}

		/// <summary>
		/// Balance exposure for an entire day, new thumbs
		/// </summary>
		public Task ExposureBalance5()
		{
			Application.Current.Dispatcher.Invoke(() =>
												  {
													  ClearAllUseMarks();
													  UseGradientX = true;
												  });
			return Task.Run(() =>
							{
								ScopedActivity activity = new ScopedActivity("ExposureBalance5");
								// Try to balance images inside on a line
								for (int i = 1; i < _lineNoList.Count - 1; i++)
								{
									var lineNo = _lineNoList[i];
									GetGradientXFromOverlapLine(lineNo);
									List<ImageData> list = _imageList.Where(i => i.LineNo == lineNo).ToList();
									OnGenerateThumbnails(list).Wait();
									OverlapAllLinesCalc().Wait();
									BuildImageOverlapInfoList().Wait();
									OnAnalyzeSidelap();
									Application.Current.Dispatcher.Invoke(() =>
																		  {
																			  DisplayImage(_originalThumbnail!);
																		  });
								}

								activity.Dispose();
							});
		}

		/// <summary>
		/// Balance exposure for an entire day, new thumbs
		/// </summary>
		public Task ExposureBalance6()
		{
			Application.Current.Dispatcher.Invoke(() =>
												  {
													  ClearAllUseMarks();
													  UseCalculatedGain = true; // Else even out overlaps
												  });
			return Task.Run(() =>
							{
								ScopedActivity activity = new ScopedActivity("ExposureBalance6");
								// Recomputes the calculated gain before it is used, because
								// UseCalculatedGain is now the only active source.
								OverlapAllLinesCalc().Wait(); // At least preview thumbnails may have lost their calculated gain
								OnGenerateThumbnails().Wait();
								OverlapAllLinesCalc().Wait(); // Soft color difference = We want an equal intensity in an image row
								BuildImageOverlapInfoList().Wait();
								OnAnalyzeSidelap();
								UpdateUI("Overlaps done");
								activity.Dispose();
							});
		}

		/// <summary>
		/// Balance exposure for an entire day, new thumbs
		/// </summary>
		public Task ExposureBalance7()
		{
			return BendImageExtAllX();
		}

		/// <summary>
		/// Balance exposure for an entire day, new thumbs
		/// </summary>
		public Task ExposureBalance8()
		{
			return Task.Run(() =>
							{
								ScopedActivity activity = new ScopedActivity("ExposureBalance8");
								// re-calculate overlaps for preview thumbnails
								BuildImageOverlapInfoList().Wait();
								OnAnalyzeSidelap();

								ClearAllUseMarks();
								UseGradientX = true;

								foreach (int lineNo in _lineNoList)
								{
									OnCalcGradient(lineNo).Wait();
									List<ImageData> list = _imageList.Where(i => i.LineNo == lineNo).ToList();
									OnGenerateThumbnails(list).Wait();
								}

								// We now have smoothened the thumbnails a little bit, there is still a gradient in top to bottom
								// but lets redisplay the overlaps now

								// Now test new thumbnails
								_thumbnailSourceIndex = 5;
								NotifyOfPropertyChange(nameof(ThumbnailSourceIndex));
								OverlapAllLinesCalc().Wait(); // Soft color difference = We want an equal intensity in an image row
								BuildImageOverlapInfoList().Wait();
								OnAnalyzeSidelap();

								Application.Current.Dispatcher.Invoke(() =>
																	  {
																		  DisplayImage(_originalThumbnail!);
																	  });
								activity.Dispose();
							});
		}

		/// <summary>
		/// Balance exposure for an entire day, new thumbs
		/// </summary>
		public Task ExposureBalance9()
		{
			return Task.Run(() =>
							{
								ScopedActivity activity = new ScopedActivity("ExposureBalance9");

								ClearAllUseMarks();

								// Set gradient method
								UseGradientY = true;
								foreach (int lineNo in _lineNoList)
								{
									OnCalcGradient(lineNo).Wait();
									List<ImageData> list = _imageList.Where(i => i.LineNo == lineNo).ToList();
									OnGenerateThumbnails(list).Wait();
								}

								// Now test new thumbnails
								_thumbnailSourceIndex = 5;
								NotifyOfPropertyChange(nameof(ThumbnailSourceIndex));
								OverlapAllLinesCalc().Wait(); // Soft color difference = We want an equal intensity in an image row
								BuildImageOverlapInfoList().Wait();
								OnAnalyzeSidelap();

								Application.Current.Dispatcher.Invoke(() =>
																	  {
																		  DisplayImage(_originalThumbnail!);
																	  });
								activity.Dispose();
							});
		}

		/// <summary>
		/// Balance exposure for an entire day, new thumbs
		/// </summary>
		public Task ExposureBalance10()
		{
			return Task.Run(() =>
							{
								ScopedActivity activity = new ScopedActivity("ExposureBalance10");

								ClearAllUseMarks();

								// Set gradient method
								UseGradientX = true;
								double gain = 1;
								double div = 10;
								double left = _sliderValue0 / div;
								double mid = _sliderValue1 / div;
								double right = _sliderValue2 / div;

								// assign trend lines from sliders for forward overlaps
								double[] coefficientsOfTrendLine = CalculateCoefficients(left, mid, right);
								foreach (var overlapInfo in _lineOverlapInfoList.Where(o => o.IsForwardNext))
								{
									int lineNo = overlapInfo.LineNo;
									Parallel.ForEach(_imageList.Where(i => i.LineNo == lineNo).ToList(), (imageData) =>
																								{
																									Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());
																									var adjustment = new ThumbnailAdjustments(thumbnail.ImageData.ImageID, gain, coefficientsOfTrendLine);
																									thumbnail.GetBalancedImage(adjustment);
																									thumbnail.GenerateNewThumbnail(thumbnail.BalancedImage!);
																								});
								}

								// assign mirrored trend lines for not forward overlaps
								coefficientsOfTrendLine = CalculateCoefficients(right, mid, left);
								foreach (var overlapInfo in _lineOverlapInfoList.Where(o => !o.IsForwardNext))
								{
									int lineNo = overlapInfo.LineNo;
									Parallel.ForEach(_imageList.Where(i => i.LineNo == lineNo).ToList(), (imageData) =>
																								{
																									Thumbnail thumbnail = new(_projectManager, imageData, GetSelectedPreviewSource());
																									var adjustment = new ThumbnailAdjustments(thumbnail.ImageData.ImageID, gain, coefficientsOfTrendLine);
																									thumbnail.GetBalancedImage(adjustment);
																									thumbnail.GenerateNewThumbnail(thumbnail.BalancedImage!);
																								});
								}

								OverlapAllLinesCalc().Wait(); // Soft color difference = We want an equal intensity in an image row
								BuildImageOverlapInfoList().Wait();
								OnAnalyzeSidelap();

								Application.Current.Dispatcher.Invoke(() =>
																	  {
																		  DisplayImage(_originalThumbnail!);
																		  Info = Info + $" Done";
																	  });
								activity.Dispose();
							});
		}

		/// <summary>
		/// Balance exposure for an entire day, new thumbs
		/// </summary>
		public Task ExposureBalance11()
		{
			Application.Current.Dispatcher.Invoke(() =>
												  {
													  // Clear histogram
													  OnClearHistogram();
												  });

			// Try dehazing all images
			return Task.Run(() =>
							{
								ScopedActivity activity = new ScopedActivity("ExposureBalance11");
								CalculateAreaHistogramFromPreviews(null).Wait();

								OnDeHazeThumbnails().Wait();

								// Now test new thumbnails
								_thumbnailSourceIndex = 5;
								NotifyOfPropertyChange(nameof(ThumbnailSourceIndex));
								OnCalculateAll().Wait();

								UpdateUI(Info + " Done");
								activity.Dispose();
							});
		}

		/// <summary>
		/// Balance exposure for an entire day, new thumbs
		/// </summary>
		public Task ExposureBalance12()
		{
			Application.Current.Dispatcher.Invoke(() =>
												  {
													  ClearAllUseMarks();
													  UseExposureGain = true;
												  });

			return Task.Run(() =>
							{
								ScopedActivity activity = new ScopedActivity("ExposureBalance12");
								// Calculate exposure gains to adjust exposure level and neutalize gimbal tilt 
								OnExposureValueAnalysis().Wait();

								// Now create new thumbnails
								OnGenerateThumbnails().Wait();

								// Now test new thumbnails
								_thumbnailSourceIndex = 5;
								NotifyOfPropertyChange(nameof(ThumbnailSourceIndex));
								OnCalculateAll().Wait();

								UpdateUI(Info + " Done");
								activity.Dispose();
							});
		}

		/// <summary>
		/// Clear theuse gains info
		/// </summary>
		private void ClearAllUseMarks()
		{
			UseGradientX = false;
			UseGradientY = false;
			UseCalculatedGain = false;
			UseGainSlider = false;
			UseExposureGain = false;
			UseLineGain = false;
			UseSidelapGain = false;
		}
		#endregion

		public event Action<List<string>> OnShowImagePolygonsOnMap;

		#region Bindable Properties
		/// <summary>
		/// Gets the title bar model.
		/// </summary>
		/// <value>The title bar model.</value>
		public TitleBarViewModel TitleBar { get; private set; }

		/// <summary>
		/// Gets or sets the info.
		/// </summary>
		/// <value>The targets.</value>
		public string Info
		{
			get { return _info; }
			set
			{
				Set(ref _info, value);
			}
		}

		/// <summary>
		/// Gets or sets the info.
		/// </summary>
		/// <value>The targets.</value>
		public string ImageId
		{
			get
			{
				return _imageId;
			}
			set
			{
				Set(ref _imageId, value);
			}
		}

		/// <summary>
		/// Gets or sets the info.
		/// </summary>
		/// <value>The targets.</value>
		public string PreviewSource
		{
			get { return _previewSource; }
			set
			{
				Set(ref _previewSource, value);
			}
		}

		/// <summary>
		/// Gets or sets the Source 1 image.
		/// </summary>
		/// <value>The targets.</value>
		public BitmapSource? Image1
		{
			get { return _image1; }
			set
			{
				Set(ref _image1, value);
				NotifyOfPropertyChange(()=>ShowImage1);
			}
		}

		/// <summary>
		/// Gets or sets the Source 2 image.
		/// </summary>
		/// <value>The targets.</value>
		public BitmapSource? Image2
		{
			get { return _image2; }
			set
			{
				Set(ref _image2, value);
				NotifyOfPropertyChange(()=>ShowImage2);
			}
		}

		/// <summary>
		/// Gets or sets the Source convert result.
		/// </summary>
		/// <value>The targets.</value>
		public bool ShowImage1
		{
			get
			{
				return Image1 != null;
			}
		}

		/// <summary>
		/// Gets or sets the Source convert result.
		/// </summary>
		/// <value>The targets.</value>
		public bool ShowImage2
		{
			get
			{
				return Image2 != null;
			}
		}

		/// <summary>
		/// Gets or sets whether previous button is visible.
		/// </summary>
		/// <value>The targets.</value>
		public bool ShowPrevious
		{
			get
			{
				return (_imageDataIndex > 0 && _imageList.Count > 0);
			}
		}

		/// <summary>
		/// Gets or sets whether previous button is visible.
		/// </summary>
		/// <value>The targets.</value>
		public bool ShowNext
		{
			get
			{
				return (_imageDataIndex < (_imageList.Count - 1) && _imageList.Count > 0);
			}
		}

		/// <summary>
		/// Gets or sets image data index.
		/// </summary>
		/// <value>The targets.</value>
		int ImageDataIndex
		{
			get
			{
				return _imageDataIndex;
			}
			set
			{
				_imageDataIndex = value;
				NotifyOfPropertyChange(() => ShowPrevious);
				NotifyOfPropertyChange(() => ShowNext);
				// Keeps the list selection in step with the index. It stops when the selection
				// already matches, because setting ImagesSelectedIndex loads the image again.
				for (int index = 0; index < Images.Count; index++)
				{
					if (_imageList[value].UniqueID == Images[index].ImageData.UniqueID)
					{
						if (index == _imagesSelectedIndex)
						{
							break;
						}

						ImagesSelectedIndex = index;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Return title of image source
		/// </summary>
		public List<string> ThumbnailSource
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the thumbnail source.
		/// </summary>
		/// <value>The targets.</value>
		public int ThumbnailSourceIndex
		{
			get
			{
				return _thumbnailSourceIndex;
			}
			set
			{
				Set(ref _thumbnailSourceIndex, value);
				// Changing the source reloads the current image from it. This needs a non-empty
				// image list.
				LoadImage(_imageList[ImageDataIndex]);
				DisplayImage(_originalThumbnail!);
			}
		}

		/// <summary>
		/// Return title of image source
		/// </summary>
		public List<string> ImageSource
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the Image source.
		/// </summary>
		/// <value>The targets.</value>
		public int ImageSourceIndex
		{
			get
			{
				return _imageSourceIndex;
			}
			set
			{
				Set(ref _imageSourceIndex, value);
				UpdateOverlap(_originalThumbnail.ImageData);
				DisplayImage(_originalThumbnail!);
			}
		}

		/// <summary>
		/// Gets or sets Gain 100 for test.
		/// </summary>
		/// <value>The targets.</value>
		public int Gain
		{
			get
			{
				return _gain100;
			}
			set
			{
				_gain100 = value;
				// Gain is held in percent: 125 gives 1.25.
				_gain = value / 100.0;
				NotifyOfPropertyChange(() => Gain);
			}

		}

		public int SliderValue0
		{
			get { return _sliderValue0; }
			set
			{
				Set(ref _sliderValue0, value);
				LiveSlider();
			}
		}

		public string SliderLabel0
		{
			get { return _sliderLabel0; }
			set
			{
				Set(ref _sliderLabel0, value);
			}
		}

		public int SliderValue1
		{
			get { return _sliderValue1; }
			set
			{
				Set(ref _sliderValue1, value);
				LiveSlider();
			}
		}

		public string SliderLabel1
		{
			get { return _sliderLabel1; }
			set
			{
				Set(ref _sliderLabel1, value);
			}
		}

		public int SliderValue2
		{
			get { return _sliderValue2; }
			set
			{
				Set(ref _sliderValue2, value);
				LiveSlider();
			}
		}

		public string SliderLabel2
		{
			get { return _sliderLabel2; }
			set
			{
				Set(ref _sliderLabel2, value);
			}
		}

		/// <summary>
		/// Gets or sets show Image Info property
		/// </summary>
		/// <value>The targets.</value>
		public bool ShowImageInfo
		{
			get
			{
				return _showImageInfo;
			}
			set
			{
				Set(ref _showImageInfo, value);
			}
		}

		/// <summary>
		/// Gets or sets DrawIntensityLines property
		/// </summary>
		/// <value>The targets.</value>
		public bool DrawIntensityLines
		{
			get
			{
				return _drawIntensityLines;
			}
			set
			{
				Set(ref _drawIntensityLines, value);
				RefreshImage();
			}
		}

		/// <summary>
		/// Gets or sets DrawSunAngle property
		/// </summary>
		/// <value>The targets.</value>
		public bool DrawSunAngle
		{
			get
			{
				return _drawSunAngle;
			}
			set
			{
				Set(ref _drawSunAngle, value);
				RefreshImage();
			}
		}

		/// <summary>
		/// Gets or sets DrawGroundTrack property
		/// </summary>
		/// <value>The targets.</value>
		public bool DrawGroundTrack
		{
			get
			{
				return _drawGroundTrack;
			}
			set
			{
				Set(ref _drawGroundTrack, value);
				RefreshImage();
			}
		}

		/// <summary>
		/// Gets or sets DrawOverlapForward property
		/// </summary>
		/// <value>The targets.</value>
		public bool DrawOverlapForward
		{
			get
			{
				return _drawOverlapForward;
			}
			set
			{
				Set(ref _drawOverlapForward, value);
				RefreshImage();
			}
		}

		/// <summary>
		/// Gets or sets DrawOverlapBackward property
		/// </summary>
		/// <value>The targets.</value>
		public bool DrawOverlapBackward
		{
			get
			{
				return _drawOverlapBackward;
			}
			set
			{
				Set(ref _drawOverlapBackward, value);
				RefreshImage();
			}
		}

		/// <summary>
		/// Gets or sets UseGainSlider property
		/// </summary>
		/// <value>The targets.</value>
		public bool UseGainSlider
		{
			get
			{
				return _useGainSlider;
			}
			set
			{
				Set(ref _useGainSlider, value);
			}
		}

		/// <summary>
		/// Gets or sets UseBrightness property
		/// </summary>
		/// <value>The targets.</value>
		public bool UseCalculatedGain
		{
			get
			{
				return _useCalculatedGain;
			}
			set
			{
				Set(ref _useCalculatedGain, value);
			}
		}

		/// <summary>
		/// Gets or sets UseBrightness from exposure data property
		/// </summary>
		/// <value>The targets.</value>
		public bool UseExposureGain
		{
			get
			{
				return _useExposureGain;
			}
			set
			{
				Set(ref _useExposureGain, value);
			}
		}

		/// <summary>
		/// Gets or sets UseBrightness from exposure data property
		/// </summary>
		/// <value>The targets.</value>
		public bool UseLineGain
		{
			get
			{
				return _useLineGain;
			}
			set
			{
				Set(ref _useLineGain, value);
			}
		}

		/// <summary>
		/// Gets or sets UseBrightness from exposure data property
		/// </summary>
		/// <value>The targets.</value>
		public bool UseLineGainTrend
		{
			get
			{
				return _useLineGainTrend;
			}
			set
			{
				Set(ref _useLineGainTrend, value);
			}
		}

		/// <summary>
		/// Gets or sets UseBrightness from exposure data property
		/// </summary>
		/// <value>The targets.</value>
		public bool UseLineGainSmoothing
		{
			get
			{
				return _useLineGainSmoothing;
			}
			set
			{
				Set(ref _useLineGainSmoothing, value);
			}
		}

		/// <summary>
		/// Gets or sets UseSidelapGain property
		/// </summary>
		/// <value>The targets.</value>
		public bool UseSidelapGain
		{
			get
			{
				return _useSidelapGain;
			}
			set
			{
				Set(ref _useSidelapGain, value);
			}
		}

		/// <summary>
		/// Gets or sets UseGradientX property
		/// </summary>
		/// <value>The targets.</value>
		public bool UseGradientX
		{
			get
			{
				return _useGradientX;
			}
			set
			{
				Set(ref _useGradientX, value);
			}
		}

		/// <summary>
		/// Gets or sets UseGradientY property
		/// </summary>
		/// <value>The targets.</value>
		public bool UseGradientY
		{
			get
			{
				return _useGradientY;
			}
			set
			{
				Set(ref _useGradientY, value);
			}
		}

		/// <summary>
		/// Gets or sets UseDifference for overlaps calculations property
		/// </summary>
		/// <value>The targets.</value>
		public bool UseOverlapDifference
		{
			get
			{
				return _useOverlapDifference;
			}
			set
			{
				Set(ref _useOverlapDifference, value);
			}
		}

		/// <summary>
		/// Gets or sets UseLineCoefficients property
		/// </summary>
		/// <value>The targets.</value>
		public bool UseLineCoefficients
		{
			get
			{
				return _useLineCoefficients;
			}
			set
			{
				Set(ref _useLineCoefficients, value);
			}
		}

		/// <summary>
		/// Gets or sets UseMidToneAverage property
		/// </summary>
		/// <value>The targets.</value>
		public bool UseMidToneAverage
		{
			get
			{
				return _useMidToneAverage;
			}
			set
			{
				Set(ref _useMidToneAverage, value);
			}
		}

		/// <summary>
		/// Gets or sets UseDeHazePerColor property
		/// </summary>
		/// <value>The targets.</value>
		public bool UseDeHazePerColor
		{
			get
			{
				return _useDeHazePerColor;
			}
			set
			{
				Set(ref _useDeHazePerColor, value);
			}
		}

		/// <summary>
		/// Gets or sets the info.
		/// </summary>
		/// <value>The targets.</value>
		public string DetailedInfo
		{
			get { return _detailedInfo; }
			set
			{
				Set(ref _detailedInfo, value);
			}
		}

		/// <summary>
		/// Gets or sets the ShowDetailedInfo property
		/// </summary>
		/// <value>The targets.</value>
		public bool ShowDetailedInfo
		{
			get
			{
				return _showDetailedInfo;
			}
			set
			{
				Set(ref _showDetailedInfo, value);
			}
		}

		/// <summary>
		/// Gets or sets the ShowHistogram property
		/// </summary>
		/// <value>The targets.</value>
		public bool ShowHistogram
		{
			get
			{
				return _showHistogram;
			}
			set
			{
				Set(ref _showHistogram, value);
			}
		}

		/// <summary>
		/// Gets or sets the UpdateAfterAdjustment property
		/// </summary>
		/// <value>The targets.</value>
		public bool UpdateAfterAdjustment
		{
			get
			{
				return _updateAfterAdjustment;
			}
			set
			{
				Set(ref _updateAfterAdjustment, value);
			}
		}

		/// <summary>
		/// Selected image analysis
		/// </summary>
		public ImageOverlapInfo ImageOverlapInfo
		{
			get { return _imageOverlapInfo; }
			set
			{
				Set(ref _imageOverlapInfo, value);
			}
		}

		/// <summary>
		/// whether to show image overlap info or not
		/// </summary>
		public bool ShowImageOverlapInfo
		{
			get
			{
				return _showImageOverlapInfo;
			}
			set
			{
				Set(ref _showImageOverlapInfo, value);
			}
		}

		public bool ShowImageNames
		{
			get
			{
				return _showImageNames;
			}
			set
			{
				Set(ref _showImageNames, value);
			}
		}

		/// <summary>
		/// Gets or sets image data this.Lines index.
		/// </summary>
		/// <value>The targets.</value>
		public int ImagesSelectedIndex
		{
			get
			{
				return _imagesSelectedIndex;
			}
			set
			{
				// The bound is checked against _imageList, while Images is what gets indexed, so
				// both must be the same length.
				if (value < 0 || value >= _imageList.Count)
				{
					return;
				}

				Set(ref _imagesSelectedIndex, value);
				for (int index = 0; index < _imageList.Count; index++)
				{
					if (_imageList[index].UniqueID == Images[value].ImageData.UniqueID)
					{
						_imageDataIndex = index;
						// The field is set directly so the ImageDataIndex setter does not reselect
						// the list.
						LoadImage(_imageList[_imageDataIndex]);
						NotifyOfPropertyChange(() => ShowPrevious);
						NotifyOfPropertyChange(() => ShowNext);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Get/Set ColorBalance Result
		/// </summary>
		public string VolatileThumbnailSetId { get; set; }
		#endregion

		#region Bindable Collections
		/// <summary>
		/// List of ImageAnalysis in current window
		/// </summary>
		public BindableCollection<ImageInfo> Images { get; } = new BindableCollection<ImageInfo>();
		#endregion

		#region Structures used 
		/// <summary>
		/// Thumbnail source to test different color balancing methods
		/// </summary>
		private enum ImageSourceType
		{
			ImageSourceOriginal,
			ImageSourceBalanced,
			ImageSourceForwardOverlap,
			ImageSourceBackwardOverlap,
			ImageSourceLeftOverlap,
			ImageSourceRightOverlap,
		}

		/// <summary>
		/// Entry order follows the enum values. ThumbnailSource is built from Values, so a combo
		/// index maps directly to a Thumbnail.Source.
		/// </summary>
		private static readonly Dictionary<Thumbnail.Source, string> _thumbnailSources = new Dictionary<Thumbnail.Source, string>()
		{
			{Thumbnail.Source.SourcePreviewAuto, "Auto"},
			{Thumbnail.Source.SourcePreview, "Preview"},
			{Thumbnail.Source.SourcePreviewFromIIQ, "Preview From IIQ"},
			{Thumbnail.Source.SourcePreviewAdjusted, "Adjusted"},
			{Thumbnail.Source.SourcePreviewAdjustedTemp, "Adjusted (Temp)"},
			{Thumbnail.Source.SourcePreviewThumbnailAnalyzed, "Thumbnail Analyzed"},
			{Thumbnail.Source.SourcePreviewColorBalanced, "ColorBalanced"},
			{Thumbnail.Source.SourceRawLeft, "IIQ Left"},
			{Thumbnail.Source.SourceRawRight, "IIQ Right"},
		};

		private static readonly Dictionary<ImageSourceType, string> _imageSources = new Dictionary<ImageSourceType, string>()
		{
			{ImageSourceType.ImageSourceOriginal, "Original"},
			{ImageSourceType.ImageSourceBalanced, "Balanced"},
			{ImageSourceType.ImageSourceForwardOverlap, "F. Overlap"},
			{ImageSourceType.ImageSourceBackwardOverlap, "B. Overlap"},
			{ImageSourceType.ImageSourceLeftOverlap, "L. Overlap"},
			{ImageSourceType.ImageSourceRightOverlap, "R. Overlap"},
		};

		/// <summary>
		/// each point contains
		/// </summary>
		private struct OverlapIntensity
		{
			Overlap Overlap;
			public double FromIntensity;
			public double ToIntensity;

			public OverlapIntensity(Overlap overlap, double fromIntensity, double toIntensity)
			{
				Overlap = overlap;
				FromIntensity = fromIntensity;
				ToIntensity = toIntensity;
			}
		}

		/// <summary>
		/// Result from analysis
		/// </summary>
		public enum SliderMode
		{
			GradientX,
			GradientY,
			Smoothing,
			Dehaze,
			DifferenceGain
		}

		#endregion
	}
}
