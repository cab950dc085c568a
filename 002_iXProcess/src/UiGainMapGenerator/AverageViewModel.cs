/*
 * Shows a gain map image together with its per-column and per-row intensity profiles and a score
 * line. Data arrives in one of two ways. SetAverage smooths a float gray image through
 * GainMapManager and converts it to 8-bit for display, while SetGainMap loads an 8-bit PNG and
 * converts it to float. Both paths fill IntensityX/IntensityY in UpdateIntensity, set Info through
 * UpdateMetrics, then call Redraw to draw the profiles onto the view's two canvases. Redraw does
 * nothing until a view is attached and laid out, so it is also run from ViewAttached at Loaded
 * priority and from the first layout update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using MathNet.Numerics.Statistics;
using System.Windows.Threading;
using Caliburn.Micro;
using Emgu.CV;
using Emgu.CV.Structure;
using IIQAnalyzer.UiMain.UiGainMap;
using iXProcess.GainMap;
using DalveRix.Logging;
using Emgu.CV.CvEnum;
using static System.Net.Mime.MediaTypeNames;
using Path = System.IO.Path;
using File = System.IO.File;

namespace iXProcess.UiGainMapGenerator
{
    internal class AverageViewModel : PropertyChangedBase, IViewAware
    {
        /// <summary>
        /// Set by AttachView; it is null when the attached object is not an AverageView, and in
        /// that case Redraw returns without drawing.
        /// </summary>
        private AverageView _view;
        /// <summary>
        /// Set by the first OnLayoutUpdated so that later layout passes don't each trigger a
        /// redraw.
        /// </summary>
        private bool _layoutHandled;
        private string _fileName;
        private BitmapSource _averageImage;
        /// <summary>
        /// Float source of what is shown; SetSmoothOption re-averages from it, and SetAverage(null)
        /// sets it to null.
        /// </summary>
        private Emgu.CV.Image<Gray, float> _grayImage;
        private bool _showAmplifiedIntensity;
        private bool _showHistogram;
        private bool _showIntensity;
        private bool _showInfo;
        /// <summary>
        /// Mean intensity of each column, left to right; UpdateIntensity fills it and Redraw draws
        /// it on the view's IntensityX canvas.
        /// </summary>
        public List<double> IntensityX { get; private set; } = new ();
        /// <summary>
        /// Mean intensity of each row, top to bottom; Redraw draws it on the view's IntensityY
        /// canvas.
        /// </summary>
        public List<double> IntensityY { get; private set; } = new ();
        private int _imageWidth = 420;
        private string _info = String.Empty;
        private string _title = String.Empty;
        private int _histogramHeight = 85;
        private int _histogramWidth = 320;

        public AverageViewModel()
        {
            // Redraw needs a view, so the first draw is tied to the event that AttachView raises.
            ViewAttached += ViewIsAttached;
        }

        private void ViewIsAttached(object sender, ViewAttachedEventArgs e)
        {
            // Queued at Loaded priority on the calling thread's dispatcher so the canvases can be
            // measured first; Redraw stops while the IntensityX canvas still has an ActualWidth of
            // 0.
            Dispatcher.CurrentDispatcher.BeginInvoke(() =>
            {
                Redraw();
            }, DispatcherPriority.Loaded);
        }

        public void AttachView(object view, object context = null)
        {
            // The view is stored before ViewAttached fires, so the queued Redraw can reach it
            // through GetView.
            _view = view as AverageView;
            ViewAttachedEventArgs args = new ViewAttachedEventArgs()
            {
                View = view,
                Context = context,
            };
            ViewAttached?.Invoke(this, args);
        }

        public object GetView(object context = null)
        {
            return _view;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;


        /// <summary>
        /// Re-runs SetAverage on the last stored float image with the new smoothing; if nothing is
        /// stored, this clears the display.
        /// </summary>
        public void SetSmoothOption(GainMapManager.SmoothOption smoothOption)
        {
            SetAverage(_grayImage, smoothOption);
        }

        /// <summary>
        /// With both lists empty, Redraw clears the X-profile canvas and then returns before
        /// drawing anything.
        /// </summary>
        private void Clear()
        {
            AverageImage = null;
            IntensityX.Clear();
            IntensityY.Clear();
            Redraw();
        }

        public void SetAverage(Image<Gray, float> grayImage, GainMapManager.SmoothOption smoothOption)
        {
            _grayImage = grayImage;
            if (grayImage == null)
            {
                Clear();
                return;
            }

            Image<Gray, float> averageFloat
                = GainMapManager.GetAverageAsFloat(grayImage, smoothOption);
            // The 8-bit copy is used only for the bitmap; the profiles and metrics below use the
            // float average, so they keep fractional values.
            Emgu.CV.Image<Gray, Byte> averageImage
                = averageFloat.Convert<Gray, Byte>();
            AverageImage = averageImage.ToBitmapSource();
            UpdateIntensity(averageFloat);
            Redraw();
        }

        /// <summary>
        /// Returns true and sets FileName only on success; a missing file or a load error sets
        /// AverageImage to null and returns false, leaving _grayImage and the profiles as they
        /// were.
        /// </summary>
        public bool SetGainMap(string pngFile)
        {
            try
            {
                if (!File.Exists(pngFile))
                {
                    AverageImage = null;
                    return false;
                }

                var image = new Emgu.CV.Image<Gray, byte>(pngFile);
                AverageImage = image.ToBitmapSource();
                // Kept as float so that SetSmoothOption can later re-average the loaded map.
                _grayImage = image.Convert<Gray, float>();
                UpdateIntensity(_grayImage);
                Redraw();
                FileName = pngFile;
                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to load GainMap. Exception: {e.Message}");
                AverageImage = null;
                return false;
            }
        }

        /// <summary>
        /// Clamps each pixel into a byte: values of 255.5 or more become 255, and smaller values go
        /// through Math.Round and are capped at 255. Default rounding is to even, so 12.4 gives 12
        /// and 2.5 gives 2. Pixels below -0.5 make Convert.ToByte throw OverflowException, so input
        /// is expected to be non-negative.
        /// </summary>
        public Emgu.CV.Image<Gray, Byte> GetImageAsByte(Emgu.CV.Image<Gray, float> image)
        {
            float maxValue = 255.5f;

            if (image == null)
                return null;
            Emgu.CV.Image<Gray, byte> imageAsByte
                = new Emgu.CV.Image<Gray, byte>(image.Width, image.Height);
            for (int x = 0; x < image.Cols; x++)
            {
                for (int y = 0; y < image.Rows; y++)
                {
                    // A Gray image has a single channel, index 0.
                    for (int c = 0; c < 1; c++)
                    {
                        if (image.Data[y, x, c] >= maxValue)
                            imageAsByte.Data[y, x, c] = 255;
                        else
                            imageAsByte.Data[y, x, c] = Convert.ToByte(Math.Min(255, Math.Round(image.Data[y, x, c])));
                    }
                }
            }

            return imageAsByte;
        }

        /// <summary>
        /// CvInvoke.Reduce with ReduceAvg turns the image into mean profiles: SingleRow gives one
        /// mean per column, and SingleCol gives one mean per row. For example, [[1,3],[5,7]] gives
        /// column means 3,5 and row means 2,6.
        /// </summary>
        private void UpdateIntensity(Emgu.CV.Image<Gray, float> grayImage)
        {
            if (grayImage == null)
                return;

            double[] rawX = new double[grayImage.Cols];
            double[] smoothX = new double[grayImage.Cols];
            double[] rawY = new double[grayImage.Rows];
            double[] smoothY = new double[grayImage.Rows];
            double incrX = 1.0 / grayImage.Cols;
            double incrY = 1.0 / grayImage.Rows;

            Mat reduceX = new Mat();
            Mat reduceY = new Mat();
            CvInvoke.Reduce(grayImage, reduceX, ReduceDimension.SingleRow, ReduceType.ReduceAvg);
            CvInvoke.Reduce(grayImage, reduceY, ReduceDimension.SingleCol, ReduceType.ReduceAvg);
            // GetData(true) returns an array shaped like the Mat, 1 x Cols for reduceX and Rows x
            // 1 for reduceY, which is why the loops index (0,x) and (y,0).
            Array reduceXData = reduceX.GetData(true);
            Array reduceYData = reduceY.GetData(true);

            Gray average = grayImage.GetAverage();
            double averageDouble = average.Intensity;

            // Cleared before refilling so that repeated calls replace the profiles rather than
            // append to them.
            IntensityX.Clear();
            IntensityY.Clear();

            for (int x = 0; x < reduceXData.Length; x++)
            {
                object o = reduceXData.GetValue(0, x);
                if (o == null)
                    continue;

                rawX[x] = x * incrX;
                // The mean is divided by the whole-image average, so 1.0 means the column equals
                // the overall mean.
                smoothX[x] = Convert.ToDouble(o) / averageDouble;
                IntensityX.Add(Convert.ToDouble(o));
            }

            for (int y = 0; y < reduceYData.Length; y++)
            {
                object o = reduceYData.GetValue(y, 0);
                if (o == null)
                    continue;

                rawY[y] = y * incrY;
                smoothY[y] = Convert.ToDouble(o) / averageDouble;
                IntensityY.Add(Convert.ToDouble(o));
            }

            // Metrics are taken from the same float image, so Info matches the profiles drawn.
            UpdateMetrics(grayImage);
        }

        /// <summary>
        /// Draws the profiles into the attached view; it returns silently before a view exists or
        /// while the X canvas has not been laid out.
        /// </summary>
        private void Redraw()
        {
            if (GetView() is not AverageView view)
                return;

            if (view.IntensityX.ActualWidth == 0)
                return;

            view.IntensityX.Children.Clear();
            // Each profile is passed through CanvasDrawing.SmoothArray with the argument 4 before
            // it is drawn.
            double[] smooth = CanvasDrawing.SmoothArray(IntensityX.ToArray(), 4);

            if (IntensityX.Count == 0 || IntensityY.Count == 0)
                return;
            
            // Builds an amplified copy with each deviation from the mean multiplied by 10. With a
            // mean of 100, a value of 103 becomes 130 and 97 becomes 70. It is drawn in red over
            // the black profile only when ShowAmplifiedIntensity is set.
            double avgX = IntensityX.Average();
            double[] v = IntensityX.ToArray();
            for (int i = 0; i < IntensityX.Count; i++)
            {
                v[i] = avgX+(v[i]-avgX)*10;
            }

            CanvasDrawing.DrawLine(view.IntensityX, smooth, System.Windows.Media.Brushes.Black, 255f);
            if (ShowAmplifiedIntensity)
            {
                smooth = CanvasDrawing.SmoothArray(v, 4);
                CanvasDrawing.DrawLine(view.IntensityX, smooth, System.Windows.Media.Brushes.Red, 255f);
            }

            // The row profile goes through the same steps on the IntensityY canvas.
            view.IntensityY.Children.Clear();
            smooth = CanvasDrawing.SmoothArray(IntensityY.ToArray(), 4);
            double avgY = IntensityY.Average();
            v = IntensityY.ToArray();
            for (int i = 0; i < IntensityY.Count; i++)
            {
                v[i] = avgY + (v[i] - avgY) * 10;
            }

            CanvasDrawing.DrawLine(view.IntensityY, smooth, System.Windows.Media.Brushes.Black, 255f);
            if (ShowAmplifiedIntensity)
            {
                smooth = CanvasDrawing.SmoothArray(v, 4);
                CanvasDrawing.DrawLine(view.IntensityY, smooth, System.Windows.Media.Brushes.Red, 255f);
            }
        }

        private void UpdateMetrics(Emgu.CV.Image<Gray, float> grayImage)
        {
            AverageMetrics metrics
                = new AverageMetrics(grayImage);

            // Scores are printed with two decimals, and Curvature uses its default formatting.
            Info =
                $"Score: {metrics.Score:F2} [{metrics.ScoreX:F2},{metrics.ScoreY:F2}] Curvature: {metrics.Curvature}";
        }

        // ReSharper disable once UnusedMember.Global
        // ReSharper disable once UnusedParameter.Global
        public void OnSizeChanged(object sender)
        {
        }

        /// <summary>
        /// WPF raises LayoutUpdated often, so only the first pass is used to draw once the canvases
        /// have a size.
        /// </summary>
        public void OnLayoutUpdated(object sender)
        {
            if (_layoutHandled)
                return;
            _layoutHandled = true;
            
            Redraw();
        }

        public string FileName
        {
            get => _fileName;
            set => Set(ref _fileName,  value);
        }

        public BitmapSource AverageImage
        {
            get => _averageImage;
            set => Set(ref _averageImage, value);
        }

        public int ImageWidth {
            get => _imageWidth; 
            set => Set(ref _imageWidth, value);
        }

        public int HistogramHeight {
            get => _histogramHeight;
            set => Set(ref _histogramHeight, value);
        }        

        public int HistogramWidth {
            get => _histogramWidth;
            set => Set(ref _histogramWidth, value);
        }

        public bool ShowHistogram {
            get => _showHistogram;
            set => Set(ref _showHistogram, value);
        }

        /// <summary>
        /// Redraws at once and again about 50 ms later on the UI thread, so a canvas that still had
        /// zero width at the first call gets drawn once it is laid out.
        /// </summary>
        public bool ShowIntensity {
            get => _showIntensity;
            set
            {
                Set(ref _showIntensity, value);
                Redraw();
                Task.Run(() =>
                {
                    Thread.Sleep(50);
                    Execute.OnUIThread(Redraw);
                });
            }
        }

        /// <summary>
        /// Toggles the red amplified curves and uses the same pair of redraws as ShowIntensity.
        /// </summary>
        public bool ShowAmplifiedIntensity {
            get => _showAmplifiedIntensity;
            set
            {
                Set(ref _showAmplifiedIntensity, value);
                Redraw();
                Task.Run(() =>
                {
                    Thread.Sleep(50);
                    Execute.OnUIThread(Redraw);
                });
            }
        }

        /// <summary>
        /// Unlike the two intensity flags, this one redraws only once, at once.
        /// </summary>
        public bool ShowInfo
        {
            get => _showInfo;
            set
            {
                Set(ref _showInfo, value);
                Redraw();
            }
        }

        public string Info
        {
            get => _info;
            set => Set(ref _info, value);
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }


    }
}
