/*
 * Presents one image as a list entry: a small thumbnail, a tooltip describing its adjustments, and
 * labels for time, name, tags and sun angle. The thumbnail is loaded lazily on a thread-pool task
 * the first time Preview is read, and the tooltip is rebuilt through GetAdjustments on every read.
 * Changes to the image's tags or processed flag are forwarded as property notifications, while
 * other refreshes depend on the owner calling the Update methods. OpenAdjustments is a callback
 * the owner supplies.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Caliburn.Micro;
using iXProcess.ImageAdjustment;
using iXProcess.Project;
using DalveRix.Logging;
using P1WindowsFoundation.UiCommon;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LiveCharts.Wpf;
using ObvoNo;
using System.Windows.Media.Animation;
using P1.ImageSdk;
using DalveRix;
using P1WindowsFoundation.UiMessageBox;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;

namespace iXProcess.UiInfo.UiImageAdjustments
{
    class ImageAdjustmentViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Static, so it counts thumbnail loads across all instances; only every thousandth load is
        /// logged.
        /// </summary>
        private static int _noOfPreviews;
        public Action OpenAdjustments;

        private readonly ConvertConfigProvider _convertConfigProvider;
        private bool _previewFailed;
        private ImageSource _preview;
        private bool _isSelected;
        private string _toolTip = "";
        private bool _isEnabled;
        private readonly GetAdjustments _getAdjustment;
        private bool _isInFocus;
        private bool _setBorder;

        private readonly ProjectManager _projectManager;

        public ImageAdjustmentViewModel(ProjectManager projectManager, ImageData image, ConvertConfigProvider convertConfigProvider)
        {
            _projectManager = projectManager;
            Image = image;
            _convertConfigProvider = convertConfigProvider;
            _getAdjustment = new GetAdjustments(projectManager);
            // Subscribing here means the image holds a reference to this view model through the
            // handler.
            image.OnImageDataChanged += OnImageDataChanged;
        }

        private void OnImageDataChanged(ImageData imageData, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ImageData.Tags))
            {
                // Update tags text
                NotifyOfPropertyChange(() => Tags);
                return;
            }

            if (args.PropertyName== nameof(imageData.IsProcessed))
            {
                NotifyOfPropertyChange(nameof(IsProcessed));
                return;
            }
        }
        private void UpdatePreview()
        {
            _noOfPreviews++;
            if (_noOfPreviews % 1000 == 0)
                Logger.LogDebug($"NoOfPreviews={_noOfPreviews}");

            // The low-res preview is tried first, then the original preview; if neither file
            // exists, the failure flag stops the Preview getter from starting more loads.
            var filename = Image.LoggedImage.LowResPreviewPath;
            if (!File.Exists(filename))
            {
                filename = Image.OriginalPreviewFilePath;
                if (!File.Exists(filename))
                {
                    Logger.LogWarning("Unable to open preview: \"" + filename + "\"");
                    _previewFailed = true;
                    return;
                }
            }

            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(filename);
                // Decoding at a width of 60 pixels keeps the thumbnail's memory small; with only
                // the width set, the height follows the aspect ratio.
                bitmap.DecodePixelWidth = 60;
                bitmap.EndInit();
                // Freezing makes the bitmap usable from the UI thread even though it was built on
                // a thread-pool thread.
                bitmap.Freeze();
                Preview = bitmap;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not load preview: " + filename + ". " + e.Message);
                // A load error also sets the flag, so a bad file is not retried on each read.
                _previewFailed = true;
            }
        }


        public void OnOpenAdjustments()
        {
            // OpenAdjustments must be assigned before this runs, since invoking a null delegate
            // throws.
            IsSelected = true;
            OpenAdjustments();
        }

        public void UpdateName()
        {
            NotifyOfPropertyChange(() => Name);
        }
        public void UpdateTooltip()
        {
            NotifyOfPropertyChange(() => ToolTip);
        }
        public void UpdateIsEnabled()
        {
            // Enabled only when a left raw file path resolves for the image; NoImage depends on
            // this value, so it is notified as well.
            IsEnabled = _projectManager.PathAnalyzer.PathToLeftRawFile(Image.UniqueID) != null;
            NotifyOfPropertyChange(() => NoImage);
        }

        public void UpdateIsAdjusted()
        {
            NotifyOfPropertyChange(() => IsAdjusted);
            // The tooltip text describes the adjustments, so it is refreshed together with
            // IsAdjusted.
            NotifyOfPropertyChange(() => ToolTip);
        }

        public ImageData Image { get; }
        public ImageSource Preview
        {
            get
            {
                // Returns null until the background load assigns Preview, whose setter then raises
                // the change notification.
                if (_preview == null && !_previewFailed)
                {
                    // Work around to get preview loaded "the first time" the menu is shown.
                    Task.Run(UpdatePreview);
                }

                return _preview;
            }
            set { Set(ref _preview, value); }
        }
        public bool IsColorBalanced => Image.IsColorBalanced;

        public bool IsAdjusted => Image.IsColorAdjusted;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // IsSelected and SetBorder notify on every assignment, even when the value is
                // unchanged; the Set-based properties notify only on a real change.
                _isSelected = value;
                NotifyOfPropertyChange("IsSelected");
            }
        }

        public bool SetBorder
        {
            get => _setBorder;
            set
            {
                _setBorder = value;
                NotifyOfPropertyChange("SetBorder");
            }
        }
        public bool IsInFocus
        {
            get => _isInFocus;
            set
            {
                Set(ref _isInFocus, value);
            }
        }

        public bool IsProcessed => Image.IsProcessed;


        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                Set(ref _isEnabled, value);
            }

        }

        /// <summary>
        /// GPS time as hh:mm:ss with seconds rounded to whole numbers, e.g. 14 h, 5 min, 7.6 s
        /// gives "Time: 14:05:08".
        /// </summary>
        public string Time => $"Time: {Image.LoggedImage.Time.GPSHours:D2}:{Image.LoggedImage.Time.GPSMinutes:D2}:{(int)System.Math.Round(Image.LoggedImage.Time.GPSSeconds):D02}";
        public string Name => $"{Image.MissionNo}-{Image.GeographicNiceName}";
        public string Tags => Image.TagsAsText ?? "";

        public string SunAngle => $"Sun angle: {Image.SunAngleData:F1}°";
        public string ToolTip
        {
            get
            {
                // Recomputed from the image's current and baseline configs on every read, which
                // includes deserializing the current config each time.
                _toolTip = _getAdjustment.ReturnAdjustments(Image);
                return _toolTip;
            }

        }
        public string NoImage
        {
            get
            {
                // Null while enabled; the text appears only after UpdateIsEnabled found no left
                // raw path.
                if (IsEnabled)
                    return null;
                return "No image path";
            }
        }
    }
}
