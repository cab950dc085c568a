/*
 * Shows up to five capture-point images in the fixed slots L2, L1, ND, R1 and R2, each with an
 * info line and an optional histogram. Visibility, selection changes, view attachment, size events
 * and option toggles all lead to LoadImage, which logs any exception as a warning. LoadImageSafe
 * clears every slot, refills the slots from Inspector.CapturePointImageList by key, draws the
 * histograms, raises change notifications and sets the display size. Nothing loads until a view is
 * attached and a selected image id exists, and the selection-change subscription is held only
 * while the tab is visible.
 */
namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    using Emgu.CV;
    using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
    using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;
    using DalveRix.Logging;

    internal class TabPasPanaImageViewModel : Tab
    {
        #region Fields

        private TabPasPanaImageView _view;
        private string _selectedImageId;
        /// <summary>
        /// Canvas, info and image arrays are indexed by the slot constants below; the canvases stay
        /// null until OnViewAvailable fills them from the view.
        /// </summary>
        private readonly Canvas[] _histogramCanvas = new Canvas[5];
        private readonly string[] _imagesInfo = new string[5];

        private readonly BitmapSource[] _images = new BitmapSource[5];

        /// <summary>
        /// Slot indices shared by the three arrays and by SetIsImageSelected; they must stay within
        /// 0..4 to match the array length of 5.
        /// </summary>
        private const int L2 = 0;
        private const int L1 = 1;
        private const int ND = 2;
        private const int R1 = 3;
        private const int R2 = 4;

        /// <summary>
        /// Initial sizes only; a successful load in normal mode replaces them with 150 wide by 200
        /// high.
        /// </summary>
        private int _imageHeight = 300;
        private int _imageWidth = 400;

        private int _histogramHeight = 45;

        private bool _showHistogram = true;
        private bool _showColorHistograms = false;
        private bool _showLargeImages = false;

        #endregion

        #region Construction

        public TabPasPanaImageViewModel(string title, int no, InspectorViewModel inspector)
            : base(title, no, inspector)
        {
            // Options are bound by property name, and the letters match the shortcuts handled in
            // OnPreviewKeyDown.
            this.AddOptionMenu("Show Color Histogram", "C", nameof(ShowColorHistogram));
            this.AddOptionMenu("Large Images", "L", nameof(ShowLargeImages));
        }

        #endregion

        #region Events

        public override void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs args)
        {
            var controlKey = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                             System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);
            var altKey = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) ||
                         System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt);
            // Shortcuts are ignored while Ctrl or Alt is held, so modified key combinations reach
            // other handlers.
            if (controlKey || altKey)
            {
                return;
            }

            switch (args.Key)
            {
                case System.Windows.Input.Key.C:
                    // The property setter reloads, so the toggle redraws the histograms at once.
                    ShowColorHistogram = !ShowColorHistogram;
                    args.Handled = true;
                    break;
                case System.Windows.Input.Key.L:
                    ShowLargeImages = !ShowLargeImages;
                    args.Handled = true;
                    break;
            }
        }

        /// <summary>
        ///     Read your properties again after your' Model was refreshed
        /// </summary>
        public override void OnRefresh()
        {
            if (IsVisible)
            {
                // When no image has been chosen yet, the key of the first preview entry is used.
                if (string.IsNullOrEmpty(_selectedImageId))
                {
                    _selectedImageId = Inspector.PreviewList.ElementAtOrDefault(0).Key;
                }
                LoadImage();
            }
        }

        protected override void OnVisible()
        {
            // Takes the inspector's current selection before subscribing; OnImageChanged already
            // loads, so the LoadImage below runs a second load.
            OnImageChanged(Inspector.SelectedImageId);

            Inspector.SelectedImageChanged += OnImageChanged;
            LoadImage();
        }

        protected override void OnInvisible()
        {
            // Unsubscribing keeps a hidden tab from reloading on every selection change.
            Inspector.SelectedImageChanged -= OnImageChanged;
        }

        private void OnImageChanged(string imageId)
        {
            _selectedImageId = imageId;
            LoadImage();
        }

        public void OnSizeChanged(object sender)
        {
            LoadImage();
        }

        public void OnHistogramSizeChanged(object sender)
        {
            LoadImage();
        }

        protected override void OnViewAvailable(object view)
        {
            if (view is TabPasPanaImageView tabPasPanaImageView)
            {
                // Capturing the view and its five canvases here unblocks LoadImageSafe, which
                // returns early while _view is null.
                _view = tabPasPanaImageView;
                _histogramCanvas[L2] = tabPasPanaImageView.HistogramL2;
                _histogramCanvas[L1] = tabPasPanaImageView.HistogramL1;
                _histogramCanvas[ND] = tabPasPanaImageView.HistogramND;
                _histogramCanvas[R1] = tabPasPanaImageView.HistogramR1;
                _histogramCanvas[R2] = tabPasPanaImageView.HistogramR2;
                LoadImage();
            }
        }

        private void LoadImage()
        {
            try
            {
                LoadImageSafe();
            }
            catch (Exception e)
            {
                // Only the message is logged, so a load that fails midway leaves whichever slots
                // were already filled.
                Logger.LogWarning($"Exception: {e.Message}");
            }
        }

        private void LoadImageSafe()
        {
            // The selected id only gates loading; the images themselves come from
            // CapturePointImageList and not from the id.
            if (_view == null || string.IsNullOrEmpty(_selectedImageId))
            {
                return;
            }

            var imageList = this.Inspector.CapturePointImageList;
            if (imageList.Count == 0)
            {
                Inspector.Status = "No images";
                return;
            }

            // Every slot is cleared first so a key missing from the list shows nothing instead of
            // the previous image or histogram.
            for (var i = 0; i < _images.Length; i++)
            {
                _images[i] = null;
                _imagesInfo[i] = null;
                _histogramCanvas[i]?.Children.Clear();
            }

            // Each slot follows the same steps; the info line formats values to two decimals, e.g.
            // gain 1.234 appears as "Gain=1.23".
            if (imageList.TryGetValue("L2", out var p0))
            {
                _images[L2] = imageList["L2"].GetImage().ToBitmapSource();
                _imagesInfo[L2] = $"{p0.ImageData.NiceName} Gain={p0.GetGain():F2} a:{p0.AverageLuminosity:F2} m:{p0.MidToneLuminosity:F2}";

                // Histograms go onto the slot's canvas, which the clearing loop above emptied.
                if (ShowHistogram)
                {
                    PreviewHistogram.DrawHistogram(_histogramCanvas[L2], 
                        p0.GetImage(), 
                        drawColors: ShowColorHistogram);
                }
            }

            if (imageList.TryGetValue("L1", out p0))
            {
                _images[L1] = imageList["L1"].GetImage().ToBitmapSource();
                _imagesInfo[L1] = $"{p0.ImageData.NiceName} Gain={p0.GetGain():F2} a:{p0.AverageLuminosity:F2} m:{p0.MidToneLuminosity:F2}";

                if (ShowHistogram)
                {
                    PreviewHistogram.DrawHistogram(_histogramCanvas[L1], 
                        p0.GetImage(), 
                        drawColors: ShowColorHistogram);
                }
            }

            if (imageList.TryGetValue("ND", out p0))
            {
                _images[ND] = imageList["ND"].GetImage().ToBitmapSource();
                _imagesInfo[ND] = $"{p0.ImageData.NiceName} Gain={p0.GetGain():F2} a:{p0.AverageLuminosity:F2} m:{p0.MidToneLuminosity:F2}";

                if (ShowHistogram)
                {
                    PreviewHistogram.DrawHistogram(_histogramCanvas[ND], 
                        p0.GetImage(), 
                        drawColors: ShowColorHistogram);
                }
            }

            if (imageList.TryGetValue("R1", out p0))
            {
                _images[R1] = imageList["R1"].GetImage().ToBitmapSource();
                _imagesInfo[R1] = $"{p0.ImageData.NiceName} Gain={p0.GetGain():F2} a:{p0.AverageLuminosity:F2} m:{p0.MidToneLuminosity:F2}";

                if (ShowHistogram)
                {
                    PreviewHistogram.DrawHistogram(_histogramCanvas[R1], 
                        p0.GetImage(), 
                        drawColors: ShowColorHistogram);
                }
            }

            if (imageList.TryGetValue("R2", out p0))
            {
                _images[R2] = imageList["R2"].GetImage().ToBitmapSource();
                _imagesInfo[R2] = $"{p0.ImageData.NiceName} Gain={p0.GetGain():F2} a:{p0.AverageLuminosity:F2} m:{p0.MidToneLuminosity:F2}";

                if (ShowHistogram)
                {
                    PreviewHistogram.DrawHistogram(_histogramCanvas[R2], 
                        p0.GetImage(), 
                        drawColors: ShowColorHistogram);
                }
            }

            // The arrays are written directly without setters, so all ten bound properties need an
            // explicit notification.
            NotifyOfPropertyChange(nameof(ImageL2));
            NotifyOfPropertyChange(nameof(ImageInfoL2));
            NotifyOfPropertyChange(nameof(ImageL1));
            NotifyOfPropertyChange(nameof(ImageInfoL1));
            NotifyOfPropertyChange(nameof(ImageND));
            NotifyOfPropertyChange(nameof(ImageInfoND));
            NotifyOfPropertyChange(nameof(ImageR1));
            NotifyOfPropertyChange(nameof(ImageInfoR1));
            NotifyOfPropertyChange(nameof(ImageR2));
            NotifyOfPropertyChange(nameof(ImageInfoR2));

            // Normal mode always uses 150x200. Large mode uses the ND image's pixel size but at
            // least 300x400: ND 640x480 gives width 640, height 480, while ND 200x100 gives
            // 300x400. Without an ND image in large mode, the previous size stays.
            var height = 200;
            var width = 150;
            if (ShowLargeImages)
            {
                height = 400;
                width = 300;
                if (ImageND != null)
                {
                    ImageHeight = Math.Max(ImageND.PixelHeight, height);
                    ImageWidth = Math.Max(ImageND.PixelWidth, width);
                }
            }
            else
            {
                ImageHeight = height;
                ImageWidth = width;
            }
        }

        /// <summary>
        /// The click handlers pass the slot index to the inspector; the order must match the
        /// constants above.
        /// </summary>
        public void OnClickedL2()
        {
            Inspector.SetIsImageSelected(L2);
        }

        public void OnClickedL1()
        {
            Inspector.SetIsImageSelected(L1);
        }

        public void OnClickedND()
        {
            Inspector.SetIsImageSelected(ND);
        }

        public void OnClickedR1()
        {
            Inspector.SetIsImageSelected(R1);
        }

        public void OnClickedR2()
        {
            Inspector.SetIsImageSelected(R2);
        }

        #endregion

        #region Properties

        public BitmapSource ImageL2 => _images[L2];
        public string ImageInfoL2 => _imagesInfo[L2];

        public BitmapSource ImageL1 => _images[L1];
        public string ImageInfoL1 => _imagesInfo[L1];

        public BitmapSource ImageND => _images[ND];
        public string ImageInfoND => _imagesInfo[ND];

        public BitmapSource ImageR1 => _images[R1];
        public string ImageInfoR1 => _imagesInfo[R1];

        public BitmapSource ImageR2 => _images[R2];
        public string ImageInfoR2 => _imagesInfo[R2];

        /// <summary>
        /// The border width is derived from this value, so the setter notifies it as well.
        /// </summary>
        public int ImageWidth
        {
            get => _imageWidth;
            set
            {
                Set(ref _imageWidth, value);
                NotifyOfPropertyChange(nameof(ImageBorderWidth));
            }
        }

        /// <summary>
        /// Same as ImageWidth, for the height and its border.
        /// </summary>
        public int ImageHeight
        {
            get => _imageHeight;
            set
            {
                Set(ref _imageHeight, value);
                NotifyOfPropertyChange(nameof(ImageBorderHeight));
            }
        }

        /// <summary>
        /// The border is 2 pixels larger than the image, e.g. an image height of 200 gives 202.
        /// </summary>
        public int ImageBorderHeight => _imageHeight + 2;

        public int ImageBorderWidth => _imageWidth + 2;

        public int HistogramHeight
        {
            get => _histogramHeight;
            set => Set(ref _histogramHeight, value);
        }

        public bool ShowHistogram
        {
            get => _showHistogram;
            set
            {
                // Each option setter stores the value and then runs a full reload so the display
                // reflects the new option.
                Set(ref _showHistogram, value);
                LoadImage();
            }
        }

        public bool ShowColorHistogram
        {
            get => _showColorHistograms;
            set
            {
                Set(ref _showColorHistograms, value);
                LoadImage();
            }
        }

        public bool ShowLargeImages
        {
            get => _showLargeImages;
            set
            {
                Set(ref _showLargeImages, value);
                LoadImage();
            }
        }

        #endregion
    }
}
