/*
 * Wraps a raw image for a WPF inspector view: it asks an image converter for preview bitmaps that
 * are cropped and zoomed to the view size, and exposes them for binding together with metadata,
 * debug text, the pixel color under the cursor and preview-overlay values. Mouse handlers pan,
 * zoom, and place, drag or remove white-balance points, and each change to crop or zoom ends in
 * Convert. Convert's callbacks, UpdateImage and UpdateOriginalImage, publish the result and then
 * recompute the overlays and point positions. White-balance points are stored in raw-image
 * coordinates in WbItemsRaw and are projected into view coordinates in WbItems after every render.
 * View size, the two convert configurations, the zoom and the last mouse position are shared
 * state: the handlers write them and the coordinate helpers read them.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel.Design;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Linq;

using Caliburn.Micro;
using ImageEngine;

using iXProcess.ImageAdjustment;
using iXProcess.EventGroups;

using DalveRix.DataEvents;
using DalveRix.Logging;

using P1WindowsFoundation;
using P1WindowsFoundation.UiMessageBox;
using UiMessageBox = P1WindowsFoundation.UiMessageBox;

namespace iXProcess.UiImageInspector {

    /// <summary>
    /// Represents an image view and mediates the data events of adjustments, color and image inspection.
    /// </summary>
    internal class ImageViewModel : PropertyChangedBase, IDataEventHandler, IViewAware {
        #region Constructors

        /// <summary>
        /// Subscribes to the shared event groups, reads the canvas size from the raw image, crops
        /// both configurations for a default 640x480 view zoomed to fit, and formats the metadata
        /// line. SetupSize and OnImageSizeChanged replace the default size once the real view has
        /// been laid out.
        /// </summary>
        public ImageViewModel(
            ref P1.ImageSdk.ConvertConfig config,
            P1.ImageSdk.ConvertConfig originalConfig,
            ImageConverter imageConverter,
            UiConfigurationEventGroup uiConfigurationEventGroup,
            UiImageInspectorEventGroup uiImageInspectorEventGroup,
            ProjectEventGroup projectEventGroup,
            Rotation rotation = Rotation.Rotate0) {

            _imageConverter = imageConverter;

            _config = config;
            _originalConfig = originalConfig;

            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _uiImageInspectorEventGroup = uiImageInspectorEventGroup;
            _projectEventGroup = projectEventGroup;

            // The dispatcher takes the thread that runs the constructor, so subscribed events are
            // delivered to HandleDataEvent at idle priority on that thread. For this reason the
            // view model must be created on the UI thread.
            _dataEventDispatcher = new DataEventDispatcher(
                this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            // Each subscription registers an EventId value cast to int as its client id, and
            // HandleDataEvent switches on that id.
            _uiConfigurationEventGroup.ShowBeforeImage.Subscribe(_dataEventDispatcher, (int)EventId.kShowBeforeEvent);
            _uiImageInspectorEventGroup.Picker.Subscribe(_dataEventDispatcher, (int)EventId.kPicker);
            _uiConfigurationEventGroup.ScrollWheelZoomReversedEvent.Subscribe(_dataEventDispatcher, (int)EventId.kScrollWheelZoomReversedEvent);

            //Image Metadata
            var rawImage = _imageConverter.RawImage;
            // ImageWidth and ImageHeight are the unrotated canvas size. The crop calculators and
            // the preview-fraction code read them, swapping the two for 90 and 270 degree
            // rotations.
            var canvas = rawImage.CreateConvertConfigurator(config);
            (ImageWidth, ImageHeight) = rawImage.GetCanvasDimensions(canvas);

            //Size of View
            _imageViewWidth = 640;
            _imageViewHeight = 480;
            _rotation = rotation;
            // Both configurations are cropped with the same calculator so that the before image
            // and the adjusted image cover the same region at the same zoom.
            ImageCropCalculator = new ImageCropCalculator(ImageWidth, ImageHeight, _imageViewWidth, _imageViewHeight, rotation);
            ImageCropCalculator.CalculateCrop(ref _config, _imageViewWidth, _imageViewHeight);
            ImageCropCalculator.CalculateCrop(ref _originalConfig, _imageViewWidth, _imageViewHeight);
            ImageCropCalculator.ZoomToFit();

            // A second calculator with no rotation, also zoomed to fit. ConvertHistogram and
            // GetThumbnailAsync use it to crop _config for full-image requests.
            _thumbnailCropCalculator = new ImageCropCalculator(ImageWidth, ImageHeight, _imageViewWidth, _imageViewHeight, Rotation.Rotate0);
            _thumbnailCropCalculator.ZoomToFit();

            // If the converter has no metadata, a default instance is used, so the formatting
            // below never dereferences null.
            var metadata = _imageConverter.Metadata ?? new ImageEngine.Contract.ImageMetadata();

            // Speed is prepresented as base2 log of integer
            var ss = (int)Math.Pow(2, metadata.ShutterSpeed);
            // Rounds the denominator up to the next multiple of ten. For example, ShutterSpeed 7
            // gives 2^7 = 128, and 128 % 10 = 8, so the result is 128 + 10 - 8 = 130 and the text
            // reads "1/130". A value that is already a multiple of ten is kept as is.
            ss = ss % 10 != 0 ? ss + 10 - ss % 10 : ss;
            var shutterSpeed = $"1/{ss}";
            // The aperture value is an exponent of the square root of two. For example, Aperture 5
            // gives 1.414^5 ≈ 5.66, which is shown as "f/5.7".
            var aperture = Math.Pow(Math.Sqrt(2), metadata.Aperture);

            MetadataInfoText = $"ISO {metadata.Iso}    {shutterSpeed} s    f/{aperture:0.0}    {metadata.FocalLength} mm";

            // Running the picker case directly sets the initial MapCursor from the current picker
            // state: Hand when the picker is off, and Pen plus a forced ShowImage when it is
            // already on.
            HandleDataEvent((int)EventId.kPicker, null);
            ShowDebugInfo = false;
        }

        #endregion

        #region IViewAware

        /// <summary>
        /// Stores the view that GetView returns. OnPopup depends on that view to look up its
        /// context-menu resource, so popups do nothing until a view has been attached.
        /// </summary>
        public void AttachView(object view, object? context = null) {
            _view = view;
            ViewAttached?.Invoke(this, null);
        }

        public object GetView(object? context = null) {
            return _view;
        }

        public event System.EventHandler<ViewAttachedEventArgs>? ViewAttached;

        #endregion

        #region IDataEventHandler

        /// <summary>
        /// The dataEvent argument is not read. Each case pulls the current value from its event
        /// group and raises the property notifications that the bindings need.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase? dataEvent) {

            switch (clientId) {
                case (int)EventId.kShowBeforeEvent:
                    ShowBeforeImage = _uiConfigurationEventGroup.ShowBeforeImage.Data;
                    NotifyOfPropertyChange(nameof(ShowBeforeImage));
                    break;
                case (int)EventId.kPicker:
                    NotifyOfPropertyChange(() => Picker);
                    // Turning the picker on also forces the shared ShowImage flag to true and
                    // switches to the pen cursor. Turning it off restores the hand cursor used for
                    // panning.
                    if (Picker) {
                        _uiConfigurationEventGroup.ShowImage.Data = true;
                        MapCursor = Cursors.Pen;
                    } else {
                        MapCursor = Cursors.Hand;
                    }
                    break;
                case (int)EventId.kScrollWheelZoomReversedEvent:
                    NotifyOfPropertyChange(() => ReverseScrollWheelZoom);
                    break;
            }
        }

        #region Events

        /// <summary>
        /// The values are the client ids passed to Subscribe, so their order must stay in step with
        /// the cases in HandleDataEvent.
        /// </summary>
        private enum EventId {
            kShowBeforeEvent,
            kPicker,
            kScrollWheelZoomReversedEvent
        }

        private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;
        private readonly DataEventDispatcher _dataEventDispatcher;

        private readonly UiImageInspectorEventGroup _uiImageInspectorEventGroup;
        private readonly ProjectEventGroup _projectEventGroup;

        /// <summary>
        /// OnGenerateThumbnail fires when a bitmap arrives while Output is Thumbnail.
        /// OnUpdatePreview fires after the overlay values are recomputed, and OnChangedHistogram
        /// fires for any result that carries a histogram.
        /// </summary>
        public event System.Action? OnGenerateThumbnail;

        public event System.Action? OnUpdatePreview;
        public event System.Action<P1.ImageSdk.Histogram>? OnChangedHistogram;

        public event System.Action<ObservableCollection<RectItem>>? OnPickerPressed;
        public event System.Action<ObservableCollection<RectItem>>? OnPickerRemove;

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// WbItemsRaw holds the white-balance points in raw-image coordinates. WbItems is rebuilt
        /// from it by UpdateWbPoints as 10x10 markers in view coordinates, clamped to the view.
        /// </summary>
        public ObservableCollection<RectItem> WbItems { get; set; } = new ObservableCollection<RectItem>();
        public ObservableCollection<RectItem> WbItemsRaw { get; set; } = new ObservableCollection<RectItem>();
        /// <summary>
        /// A plain record without change notification. The view sees updates only because whole
        /// items are cleared and re-added to the observable collections.
        /// </summary>
        public class RectItem {
            public double X { get; set; }
            public double Y { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            public Visibility IsVisible { get; set; }
        }

        public string PixelColorR { get; private set; } = "";
        public string PixelColorG { get; private set; } = "";
        public string PixelColorB { get; private set; } = "";
        /// <summary>
        /// View size in whole device-independent pixels. It starts at 640x480 and is replaced by
        /// SetupSize and OnImageSizeChanged.
        /// </summary>
        private int _imageViewWidth = 640;
        private int _imageViewHeight = 480;

        /// <summary>
        /// True only when the last SetPixelColor call read an Rgb24 pixel that lies inside Image.
        /// </summary>
        public bool IsPixelColorValid { get; private set; }

        /// <summary>
        /// In Thumbnail mode UpdateImage stores the bitmap and raises OnGenerateThumbnail, skipping
        /// all overlay, text and point updates.
        /// </summary>
        public enum OutputType {
            Thumbnail,
            Image
        }
        #endregion

        #region Debug

        public bool ShowDebugInfo { get; set; }

        private OutputType _outputType = OutputType.Image;
        private string _mousePositionText = "Mouse";
        private string _imagePositionText = "Image";
        private string _imageInfoText = "Image Info";
        private string _imageInfoText2 = "Image Info";
        private string _imageInfoText3 = "Image Info";
        private string _metadataInfoText = "Metadata";

        #endregion

        #region View Properties

        /// <summary>
        /// This property has no field of its own. It reads and writes the shared event-group flag,
        /// so it matches whatever other views set, and its setter notifies only the derived
        /// ShowBeforeAfter.
        /// </summary>
        public bool ShowBeforeImage {
            get => _uiConfigurationEventGroup.ShowBeforeImage.Data;
            set {
                _uiConfigurationEventGroup.ShowBeforeImage.Data = value;
                NotifyOfPropertyChange(() => ShowBeforeAfter);
            }
        }

        private bool _overwriteShowBefore = false;
        /// <summary>
        /// Lets this view hide the before image locally without changing the shared ShowBeforeImage
        /// flag.
        /// </summary>
        public bool OverwriteShowBefore {
            get => _overwriteShowBefore;
            set {
                Set(ref _overwriteShowBefore, value);
                NotifyOfPropertyChange(() => ShowBeforeAfter);
            }
        }

        /// <summary>
        /// The before image is shown only when the shared flag is on and this view has not
        /// overridden it.
        /// </summary>
        public bool ShowBeforeAfter => ShowBeforeImage && !OverwriteShowBefore;


        /// <summary>
        /// Picker state lives in the shared event group. HandleDataEvent reacts to it through the
        /// kPicker subscription by updating the cursor and ShowImage.
        /// </summary>
        public bool Picker {
            get => _uiImageInspectorEventGroup.Picker.Data;
            set => _uiImageInspectorEventGroup.Picker.Data = value;
        }

        private bool ReverseScrollWheelZoom {
            get => _uiConfigurationEventGroup.ScrollWheelZoomReversedEvent.Data;
            set => _uiConfigurationEventGroup.ScrollWheelZoomReversedEvent.Data = value;
        }

        /// <summary>
        /// Set only by UpdateImage. The coordinate helpers and mouse handlers read its Width and
        /// Height to work out the centering margins, so they need a converted image to exist first.
        /// </summary>
        public BitmapSource? Image {
            get => _image;
            private set => Set(ref _image, value);
        }
        public BitmapSource? OriginalImage {
            get => _originalImage;
            private set => Set(ref _originalImage, value);
        }

        public string MousePositionText {
            get => _mousePositionText;
            set => Set(ref _mousePositionText, value);
        }
        public string ImagePositionText {
            get => _imagePositionText;
            set => Set(ref _imagePositionText, value);
        }
        public string ImageInfoText {
            get => _imageInfoText;
            set => Set(ref _imageInfoText, value);
        }

        public string ImageInfoText2 {
            get => _imageInfoText2;
            set => Set(ref _imageInfoText2, value);
        }

        public string ImageInfoText3 {
            get => _imageInfoText3;
            set => Set(ref _imageInfoText3, value);
        }

        public string MetadataInfoText {
            get => _metadataInfoText;
            set => Set(ref _metadataInfoText, value);
        }

        /// <summary>
        /// These auto-properties raise no notification of their own. UpdateImage notifies MarginX
        /// explicitly, and consumers of the Preview values read them when OnUpdatePreview fires.
        /// </summary>
        public double MarginX {get;set;}

        public double PreviewX {get;set;}
        public double PreviewY {get;set;}
        public double PreviewWidth {get;set;}
        public double PreviewHeight {get;set;}

        /// <summary>
        /// UpdateImage sets both widths from the centering margin and the image width.
        /// </summary>
        private double _maxWidth;
        public double MaxWidth {
            get => _maxWidth;
            set => Set(ref _maxWidth, value);
        }

        private double _minWidth;
        public double MinWidth {
            get => _minWidth;
            set => Set(ref _minWidth, value);
        }

        /// <summary>
        /// Switched between Hand for panning and Pen for white-balance picking by the kPicker case.
        /// </summary>
        private Cursor _mapCursor;
        public Cursor MapCursor {
            get => _mapCursor;
            set => Set(ref _mapCursor, value);
        }

        private BitmapSource? _image;
        private BitmapSource? _originalImage;
        /// <summary>
        /// Staging slot for the before image. UpdateOriginalImage fills it, and it is copied into
        /// OriginalImage only when the next adjusted image arrives in UpdateImage.
        /// </summary>
        private BitmapSource? _newOriginalImage;

        public ImageCropCalculator ImageCropCalculator { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }

        private readonly Rotation _rotation;

        private readonly ImageConverter _imageConverter;
        /// <summary>
        /// The adjusted and the before configurations. Their Crop is recalculated for the current
        /// view size and zoom before each conversion, and the coordinate helpers read _config.Crop
        /// as the raw-image offset of the view.
        /// </summary>
        private P1.ImageSdk.ConvertConfig _config;
        private P1.ImageSdk.ConvertConfig _originalConfig;

        /// <summary>
        /// The value returned by the converter's Convert and Convert2 calls, which is passed back
        /// into the next preview request.
        /// </summary>
        private System.Action? _cancelToken;

        private ImageCropCalculator _thumbnailCropCalculator;

        private object? _view;

        /// <summary>
        /// Every assignment triggers a new conversion, even when the value is unchanged.
        /// </summary>
        public OutputType Output {
            get => _outputType;
            set {
                _outputType = value;
                Convert();
            }
        }

        /// <summary>
        /// Owner window for the error and limit message boxes.
        /// </summary>
        public Window Window { get; internal set; }


        #endregion

        #region White balance

        /// <summary>
        /// Replaces all raw points with 10x10 items shifted by 5 on each axis, so point (100, 50)
        /// is stored at (95, 45). IsVisible keeps its default of Visible. WbItems is not rebuilt
        /// here, so the markers appear after the next UpdateImage.
        /// </summary>
        public void InitializeWhiteBalance(List<Point> points) {
            WbItemsRaw.Clear();
            foreach (var point in points) {
                WbItemsRaw.Add(new RectItem {
                    Height = 10,
                    Width = 10,
                    X = point.X - 5,
                    Y = point.Y - 5,
                });
            }
        }

        #endregion

        #region Color

        /// <summary>
        /// Only a Grid sender is handled. Its actual size becomes the view size, the adjusted crop
        /// is refitted, and a conversion is requested. The before configuration is recropped inside
        /// Convert when ShowBeforeImage is on.
        /// </summary>
        public void SetupSize(object? sender, LoadedEventArgs eventArgs) {

            if (sender is Grid view) {
                _imageViewWidth = (int)view.ActualWidth;
                _imageViewHeight = (int)view.ActualHeight;
                ImageCropCalculator.CalculateCrop(ref _config, _imageViewWidth, _imageViewHeight);
                ImageCropCalculator.ZoomToFit();
                Logger.LogDebug($"Image size {_imageViewWidth}, {_imageViewHeight} from Loaded Event");
                Convert();
            }
        }

        #region Mouse events

        #region Mouse mediators

        /// <summary>
        /// The recorded position serves as the pan anchor, the point added on mouse-up in picker
        /// mode, and the start of a point drag.
        /// </summary>
        public void OnMouseDown(object sender, MouseButtonEventArgs e) {

            var view = sender as UIElement;

            _mouseDown = true;
            _mouseDownPosition = e.GetPosition(view);

            if (e.ClickCount == 2) {
                OnDoubleClick(_mouseDownPosition);
            }

            if (Picker) {
                _uiImageInspectorEventGroup.WbDragged.Signal();
            }


            // Capturing the mouse keeps move and up events coming to this element while the
            // pointer is outside it, which lets OnMouseUp clear _mouseDown.
            view?.CaptureMouse();
        }


        /// <summary>
        /// Only a press that started in OnMouseDown is handled. A double click is left to
        /// OnDoubleClick's zoom.
        /// </summary>
        public void OnMouseUp(object sender, MouseButtonEventArgs e) {

            if (_mouseDown) {

                _mouseDown = false;

                (sender as UIElement)?.ReleaseMouseCapture();

                // _move tells a click apart from a drag. A click adds a point at the last recorded
                // position, while a drag has already repositioned a point, so only the listeners
                // are notified.
                if (Picker && e.ClickCount != 2) {

                    var pos = GetRawImageCoordinatesForWB(_mouseDownPosition);
                    if (!_move) {
                        // Five points is the limit. A sixth click shows an error and leaves the
                        // list unchanged.
                        if (WbItemsRaw.Count == 5) {
                            UiMessageBox.PopupMessage.ShowOK(
                                UiMessageBox.UiMessageBoxIcon.Error,
                                "White Balance",
                                "You can only have 5 points.\nRemove a point to add a new",
                                null,
                                Window,
                                true);
                        } else {
                            WbItemsRaw.Add(new RectItem {
                                Height = 10,
                                Width = 10,
                                X = pos.X,
                                Y = pos.Y,
                                IsVisible = Visibility.Visible
                            });
                            UpdateWbPoints();
                            OnPickerPressed?.Invoke(WbItemsRaw);
                        }
                    } else {
                        OnPickerPressed?.Invoke(WbItemsRaw);
                    }

                    // Signalled after both the add path and the drag path, as the counterpart of
                    // WbDragged in OnMouseDown.
                    _uiImageInspectorEventGroup.WbDraggedStop.Signal();
                }
                // Reset after every release so that the next press starts as a click.
                _move = false;
            }
        }

        /// <summary>
        /// Handles three things in turn: panning with the left button when the picker is off,
        /// dragging a white-balance point when it is on, and updating the debug readout and pixel
        /// color for every move over a converted image.
        /// </summary>
        public void OnMouseMove(object sender, MouseEventArgs e) {

            var view = sender as UIElement;

            if (e.LeftButton == MouseButtonState.Pressed && _mouseDown && !Picker) {
                // Drag to pan image
                if (view != null) {
                    // Test for pan or pick
                    Point pos = e.GetPosition(view);
                    // The anchor moves with each event, so each Move receives only the step since
                    // the previous event. For example, moving from (100,100) to (103,98) gives a
                    // delta of (3,-2).
                    Point delta = (Point)(pos - _mouseDownPosition);
                    _mouseDownPosition = pos;

                    if (delta.X != 0 || delta.Y != 0) {
                        ImageCropCalculator.Move(delta);
                        Convert();
                    }
                }
            } else if (Picker && _mouseDown) {
                // Record position for white balance
                _mouseDownPosition = e.GetPosition(view);

                var pos = GetRawImageCoordinatesForWB(_mouseDownPosition);
                // A drag outside the view bounds returns early, which also skips the readout
                // below.
                if (_mouseDownPosition.X < 0 || _mouseDownPosition.X > _imageViewWidth || _mouseDownPosition.Y < 0 || _mouseDownPosition.Y > _imageViewHeight) {
                    return;
                }

                // Hit-tests a 200x200 raw-pixel square around each point. The first point whose
                // square contains the cursor is moved to the cursor, and MoveWBPoint returns all
                // points sorted by X with duplicates removed.
                if (WbItemsRaw.Any(p => pos.X < p.X + 100 && pos.X > p.X - 100 && pos.Y < p.Y + 100 && pos.Y > p.Y - 100)) {
                    var item = WbItemsRaw.FirstOrDefault(p => pos.X < p.X + 100 && pos.X > p.X - 100 && pos.Y < p.Y + 100 && pos.Y > p.Y - 100);
                    var collection = MoveWBPoint(pos, new Point(item.X, item.Y));
                    // Fresh items are added after Clear so the observable collection raises its
                    // change notifications. Setting _move makes OnMouseUp report a drag instead of
                    // adding a point.
                    WbItemsRaw.Clear();
                    foreach (var point in collection) {
                        WbItemsRaw.Add(new RectItem {
                            Height = 10,
                            Width = 10,
                            X = point.X,
                            Y = point.Y,
                            IsVisible = Visibility.Visible
                        });
                    }
                    _move = true;
                    UpdateWbPoints();
                }
            }



            // The readout needs Image because the centering margins depend on the displayed bitmap
            // size.
            if (view != null && Image != null) {
                var posInImageView = e.GetPosition(view);

                MousePositionText = $"Pos: {posInImageView.X:0},{posInImageView.Y:0}";


                //Margins, can be negative

                double imageViewBoundsLeft = (_imageViewWidth - Image.Width) / 2;
                // The bitmap is centered in the view. With a view 640 wide and an image 600 wide
                // the left margin is 20, and a bitmap larger than the view gives a negative
                // margin.
                double imageViewBoundsTop = (_imageViewHeight - Image.Height) / 2;

                var x = posInImageView.X - imageViewBoundsLeft;
                var y = posInImageView.Y - imageViewBoundsTop;

                // Converts the calculator's Center, which is scaled here by the canvas size, into
                // canvas pixels. Width and height are swapped for 90 and 270 degrees because the
                // canvas is shown rotated.
                double cx = 0, cy = 0;
                switch (_rotation) {
                    case Rotation.Rotate0:
                    case Rotation.Rotate180:
                        cx = ImageCropCalculator.Center.X * ImageWidth;
                        cy = ImageCropCalculator.Center.Y * ImageHeight;
                        break;
                    case Rotation.Rotate90:
                    case Rotation.Rotate270:
                        cx = ImageCropCalculator.Center.X * ImageHeight;
                        cy = ImageCropCalculator.Center.Y * ImageWidth;
                        break;
                }

                var pos = GetRawImageCoordinatesOfMouse(posInImageView);
                ImagePositionText = $"W:{x:0},{y:0} \t I:{pos.X:0},{pos.Y:0} \t C:{cx:0},{cy:0}";

                // Position relative to the bitmap, truncated to whole pixels. SetPixelColor clears
                // the values for points outside it.
                SetPixelColor((int)x, (int)y);
            }
        }

        /// <summary>
        /// Copies a single pixel out of Image. Only the Rgb24 format yields channel values; any
        /// other format or any position outside the bitmap clears the strings and marks the color
        /// invalid.
        /// </summary>
        private void SetPixelColor(int x, int y, bool valid = true) {
            bool setValid = false;

            if (Image != null && x >= 0 && x < Image.Width && y >= 0 && y < Image.Height) {
                // Bits are rounded up to whole bytes, so 24 bits gives 3 bytes and 32 bits gives
                // 4. The stride equals that count because the rectangle is one pixel wide.
                var bytesPerPixel = (Image.Format.BitsPerPixel + 7) / 8;
                var pixels = new byte[bytesPerPixel];
                var rect = new Int32Rect(x, y, 1, 1);
                Image.CopyPixels(rect, pixels, bytesPerPixel, 0);

                if (Image.Format == PixelFormats.Rgb24) {
                    setValid = true;
                    PixelColorR = $"{pixels[0]}";
                    PixelColorG = $"{pixels[1]}";
                    PixelColorB = $"{pixels[2]}";
                }
            }

            if (!setValid) {
                PixelColorR = "";
                PixelColorG = "";
                PixelColorB = "";
            }


            // The setters are private and raise nothing, so all four properties are notified here
            // by hand.
            IsPixelColorValid = setValid;
            NotifyOfPropertyChange(nameof(IsPixelColorValid));

            NotifyOfPropertyChange(nameof(PixelColorR));
            NotifyOfPropertyChange(nameof(PixelColorG));
            NotifyOfPropertyChange(nameof(PixelColorB));
        }

        /// <summary>
        /// Draw values
        /// </summary>
        public void UpdateWbPoints() {
            // Projects each raw point into view coordinates. Points outside the view are hidden
            // and clamped to its edge, and the marker is shifted by 5 to center it. For example, a
            // point that projects to (700,200) in a 640-wide view becomes hidden, with X = 640 - 5
            // = 635.
            WbItems.Clear();
            foreach (var item in WbItemsRaw) {
                var point = GetViewCoordinatesOfRaw(new Point(item.X, item.Y));
                double x = point.X;
                double y = point.Y;
                Visibility visi = Visibility.Visible;

                if (x < 0 || y < 0 || x > _imageViewWidth || y > _imageViewHeight) {
                    visi = Visibility.Hidden;
                }

                x = x < 0 ? 0 : x; x = x > _imageViewWidth ? _imageViewWidth : x;
                y = y < 0 ? 0 : y; y = y > _imageViewHeight ? _imageViewHeight : y;

                WbItems.Add(new RectItem {
                    X = x - 5,
                    Y = y - 5,
                    Width = item.Width,
                    Height = item.Height,
                    IsVisible = visi
                });
            }
        }


        /// <summary>
        /// Each wheel event changes zoom by one factor of 1.1, whatever the size of Delta. By
        /// default, wheeling up (positive Delta) divides by 1.1 and zooms out, and the reversed
        /// setting swaps the directions. The raw-image point under the cursor is passed as the
        /// position to zoom around.
        /// </summary>
        public void OnMouseWheel(object sender, MouseWheelEventArgs e) {
            var view = sender as UIElement;

            if (view != null) {
                Point mousePosition = e.GetPosition(view);
                var pos = GetRawImageCoordinatesOfMouse(mousePosition);

                double zoom;

                if (ReverseScrollWheelZoom) {
                    zoom = e.Delta > 0 ? _zoomAmount : 1 / _zoomAmount;
                } else {
                    zoom = e.Delta > 0 ? 1 / _zoomAmount : _zoomAmount;
                }

                double newZoom = ImageCropCalculator.Zoom * zoom;

                ImageCropCalculator.ZoomAroundAbsolutePosition(newZoom, pos);

                Convert();
            }
        }

        /// <summary>
        /// Toggles between fit and 100%. The switch point is the geometric midpoint between the fit
        /// level and 1.0, counted in 1.1-sized zoom steps.
        /// </summary>
        public void OnDoubleClick(Point pos) {

            //Check if fit
            var zoomIn = Math.Log( 1.0 / ImageCropCalculator.ZoomToFitLevel) / Math.Log( _zoomAmount);
            // fit * 1.1^(n/2), with n = log(1/fit)/log(1.1), equals sqrt(fit). For example, a fit
            // level of 0.25 gives a threshold of 0.5: at zoom 0.5 or below, a double click zooms
            // to 1.0 at the clicked point, and above it the image returns to fit.
            var zoomInFit = ImageCropCalculator.ZoomToFitLevel * Math.Pow(_zoomAmount, zoomIn/2);

            if (ImageCropCalculator.Zoom <= zoomInFit) {
                var zoomPos = GetRawImageCoordinatesOfMouse(pos);
                ImageCropCalculator.ZoomTo(1.0, zoomPos);
            } else {
                ImageCropCalculator.ZoomToFit();
            }

            Convert();
        }


        /// <summary>
        /// Only mouse-button events are handled. The click position is stored for OnRemove, and the
        /// PointPopupMenu resource opens at the mouse only when the clicked element is an Ellipse.
        /// </summary>
        public void OnPopup(object sender, RoutedEventArgs e) {

            if (e is not MouseButtonEventArgs ev)
                return;

            var view = sender as UIElement;

            view.CaptureMouse();
            // This position is what OnRemove later converts to raw coordinates to find the point
            // to delete.
            _mouseDownPosition = ev.GetPosition(view);
            view.ReleaseMouseCapture();

            var visualSource = ev.OriginalSource as FrameworkElement;

            if (visualSource == null) {
                return;
            }

            // The menu is looked up in the resources of the attached view, so nothing opens before
            // AttachView has been called.
            var window = GetView() as FrameworkElement;

            if (window == null) {
                  return;
            }
            ContextMenu? menu = null;

            if (visualSource is Ellipse) {
                menu = window.FindResource("PointPopupMenu") as ContextMenu;
            }

            if (menu == null) {
                return;
            }

            menu.PlacementTarget = sender as UIElement;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            menu.IsOpen = true;


        }

        /// <summary>
        /// Builds the remaining point list for a point within 100 raw pixels of the popup position.
        /// Each RemoveWBPoint call starts from the full WbItemsRaw, so only the last match is
        /// removed.
        /// </summary>
        public void OnRemove() {
            var pc = new PointCollection();
            foreach (var item in WbItemsRaw) {
                var pos = GetRawImageCoordinatesForWB(_mouseDownPosition);
                if (pos.X < item.X + 100 && pos.X > item.X - 100 && pos.Y < item.Y + 100 && pos.Y > item.Y - 100) {


                    pc = RemoveWBPoint(item);
                }
            }

            // When the only point is removed the result is empty, so the single-point case is
            // accepted explicitly to clear the list. The rebuilt items keep IsVisible at its
            // default of Visible.
            if (pc.Count > 0 || WbItemsRaw.Count == 1) {
                WbItemsRaw.Clear();
                foreach (var point in pc) {
                    WbItemsRaw.Add(new RectItem {
                        Height = 10,
                        Width = 10,
                        X = point.X,
                        Y = point.Y,
                    });
                }

                UpdateWbPoints();
                OnPickerRemove?.Invoke(WbItemsRaw);
            }
        }

        /// <summary>
        /// Returns a new pointCollection
        /// </summary>
        public PointCollection RemoveWBPoint(RectItem points) {
            // Copies all points, removes the first one equal in value to the given item's X and Y,
            // then sorts by X and drops exact duplicates.
            var pc = new List<Point>();
            foreach (var item in WbItemsRaw) {
                pc.Add(new Point(item.X, item.Y));
            }
            pc.Remove(new Point(points.X, points.Y));
            pc = pc.OrderBy(p => p.X).Distinct().ToList();
            return new PointCollection(pc);
        }

        /// <summary>
        /// Removes the first point equal to oldPoint and appends newPoint, then sorts by X and
        /// drops duplicates. For example, points at X 300 and 100 with 300 moved to 50 become X 50
        /// and 100. Two points that land on the same spot merge into one.
        /// </summary>
        public PointCollection MoveWBPoint(Point newPoint, Point oldPoint) {
            var pc = new List<Point>();
            foreach (var item in WbItemsRaw) {
                pc.Add(new Point(item.X, item.Y));
            }
            pc.Remove(oldPoint);
            pc.Add(new Point(newPoint.X, newPoint.Y));
            pc = pc.OrderBy(p => p.X).Distinct().ToList();

            return new PointCollection(pc);
        }

        #endregion

        #endregion

        /// <summary>
        /// The view size changes only when width or height moves by more than one pixel, so 640→641
        /// is ignored and 640→642 is accepted. A view that was at fit before the resize is refitted
        /// afterwards.
        /// </summary>
        public void OnImageSizeChanged(object sender, SizeChangedEventArgs eventArgs) {
            int newWidth = (int)eventArgs.NewSize.Width;
            int newHeight = (int)eventArgs.NewSize.Height;

            //Avoid loopbacks by adding dead band
            if (newWidth > _imageViewWidth + 1 || newWidth < _imageViewWidth - 1 || newHeight > _imageViewHeight + 1 || newHeight < _imageViewHeight - 1) {
                _imageViewWidth = (int)eventArgs.NewSize.Width;
                _imageViewHeight = (int)eventArgs.NewSize.Height;
                Logger.LogDebug($"Image size {_imageViewWidth}, {_imageViewHeight}");

                bool isFit = ImageCropCalculator.IsZoomToFit();
                ImageCropCalculator.CalculateCrop(ref _config, _imageViewWidth, _imageViewHeight);
                if (isFit) {
                    ImageCropCalculator.ZoomToFit();
                }
                Convert();
            }
        }

        /// <summary>
        /// Subtracts the centering margin, divides by zoom and adds the crop origin. For example,
        /// with a 640 view, a 600 image, mouse x 220, zoom 0.5 and crop X 1000, the result is 1000
        /// + (220 - 20) / 0.5 = 1400. For 90 and 270 degrees the crop axes are swapped.
        /// </summary>
        public Point GetRawImageCoordinatesOfMouse(Point mousePositionInImageView) {

            double imageViewBoundsLeft = (_imageViewWidth - Image.Width) / 2;
            double imageViewBoundsTop = (_imageViewHeight - Image.Height) / 2;

            var x = mousePositionInImageView.X - imageViewBoundsLeft;
            var y = mousePositionInImageView.Y - imageViewBoundsTop;

            double rawX = 0;
            double rawY = 0;

            switch (_rotation) {
                case Rotation.Rotate0:
                case Rotation.Rotate180:
                    rawX = _config.Crop.X + (x / ImageCropCalculator.Zoom);
                    rawY = _config.Crop.Y + (y / ImageCropCalculator.Zoom);
                    break;

                case Rotation.Rotate90:
                case Rotation.Rotate270:
                    rawX = _config.Crop.Y + (x / ImageCropCalculator.Zoom);
                    rawY = _config.Crop.X + (y / ImageCropCalculator.Zoom);
                    break;
            }

            return new Point(rawX, rawY);
        }

        /// <summary>
        /// First undoes the display rotation inside the bitmap: 90 maps (x,y) to (y, W−x), 180 maps
        /// it to (W−x, H−y), and 270 maps it to (H−y, x). Then it scales by zoom and adds the crop
        /// origin. For example, at 180 degrees on a 600x400 bitmap, (100,50) becomes (500,350).
        /// </summary>
        public Point GetRawImageCoordinatesForWB(Point mousePositionInImageView) {

            double imageViewBoundsLeft = (_imageViewWidth - Image.Width) / 2;
            double imageViewBoundsTop = (_imageViewHeight - Image.Height) / 2;

            var x = mousePositionInImageView.X - imageViewBoundsLeft;
            var y = mousePositionInImageView.Y - imageViewBoundsTop;
            double rawY = 0;
            switch (_rotation) {
                case Rotation.Rotate90:
                    var originalX = x;
                    x = y;
                    y = Image.Width - originalX;
                    break;
                case Rotation.Rotate180:
                    x = Image.Width - x;
                    y = Image.Height - y;
                    break;
                
                case Rotation.Rotate270:
                    var originalYy = y;
                    y = x;
                    x = Image.Height - originalYy;
                    break;
                case Rotation.Rotate0:
                    break;
            }


            var rawX = _config.Crop.X + (x / ImageCropCalculator.Zoom);
            rawY = _config.Crop.Y + (y / ImageCropCalculator.Zoom);

            return new Point(rawX, rawY);
        }

        /// <summary>
        /// The inverse of GetRawImageCoordinatesForWB for each rotation, so a point placed through
        /// that method projects back under the cursor. UpdateWbPoints uses it to position the
        /// markers.
        /// </summary>
        public Point GetViewCoordinatesOfRaw(Point raw) {
            double imageViewBoundsLeft = (_imageViewWidth - Image.Width) / 2;
            double imageViewBoundsTop = (_imageViewHeight - Image.Height) / 2;

            double imageX = 0;
            double imageY = 0;

            switch (_rotation) {
                case Rotation.Rotate0:
                    imageX = ((raw.X - _config.Crop.X) * ImageCropCalculator.Zoom) + imageViewBoundsLeft;
                    imageY = ((raw.Y - _config.Crop.Y) * ImageCropCalculator.Zoom) + imageViewBoundsTop;
                    break;

                case Rotation.Rotate90:
                    imageX = Image.Width-((raw.Y - _config.Crop.Y) * ImageCropCalculator.Zoom) + imageViewBoundsLeft;
                    imageY = ((raw.X - _config.Crop.X) * ImageCropCalculator.Zoom) + imageViewBoundsTop;
                    break;
                case Rotation.Rotate180:
                    imageX = Image.Width - ((raw.X - _config.Crop.X) * ImageCropCalculator.Zoom) + imageViewBoundsLeft;
                    imageY = Image.Height - ((raw.Y - _config.Crop.Y) * ImageCropCalculator.Zoom) + imageViewBoundsTop;
                    break;
                case Rotation.Rotate270:
                    imageX = ((raw.Y - _config.Crop.Y) * ImageCropCalculator.Zoom) + imageViewBoundsLeft;
                    imageY = Image.Height - ((raw.X - _config.Crop.X) * ImageCropCalculator.Zoom) + imageViewBoundsTop;
                    break;
            }

            return new Point(imageX, imageY);
        }

        #endregion

        #region Values from controls

        /// <summary>
        /// Only stores the configuration. The next Convert recrops it and uses it for the before
        /// image.
        /// </summary>
        public void UpdateOriginal(ref P1.ImageSdk.ConvertConfig originalConfig) {
            _originalConfig = originalConfig;
        }

        /// <summary>
        /// Update configuration when user has applied new configuration from controls.
        /// </summary>
        public void UpdateConfig(ref P1.ImageSdk.ConvertConfig config) {
            // Only stores the configuration. Call Convert afterwards to render it.
            _config = config;
        }

        /// <summary>
        /// Convert request for new preview image (and histogram) using current configuration.
        /// </summary>
        public void Convert() {

            // Recrops for the current view before every request. With ShowBeforeImage on, the
            // before and adjusted images are requested together in one Convert2 call, routed to
            // UpdateOriginalImage and UpdateImage; otherwise only the adjusted image is requested.
            if (_imageConverter != null) {
                ImageCropCalculator.CalculateCrop(ref _config, _imageViewWidth, _imageViewHeight);
                if (ShowBeforeImage) {
                    ImageCropCalculator.CalculateCrop(ref _originalConfig, _imageViewWidth, _imageViewHeight);
                    _cancelToken = _imageConverter.Convert2(UpdateOriginalImage, _originalConfig, ConvertFlag.Bitmap,
                        UpdateImage, _config, ConvertFlag.Bitmap, _cancelToken);
                } else {
                    _cancelToken = _imageConverter.Convert(UpdateImage, _config, ConvertFlag.Bitmap, _cancelToken);
                }
            }
        }

        /// <summary>
        /// Convert request for a new preview histogram using current configuration.
        /// </summary>
        public void ConvertHistogram() {
            // Crops _config with the thumbnail calculator and sends the result to UpdateImage. It
            // keeps its own token, separate from preview requests, and the next Convert recrops
            // _config for the view.
            _thumbnailCropCalculator.CalculateCrop(ref _config);
            _cancelHistogramToken = _imageConverter.Convert(UpdateImage, _config, ConvertFlag.Histogram, _cancelHistogramToken);
        }

        private System.Action? _cancelHistogramToken;

        /// <summary>
        /// Crops _config for the whole image and awaits a thumbnail-priority conversion. It returns
        /// null when there is no converter.
        /// </summary>
        public async Task<BitmapSource?> GetThumbnailAsync() {
            if (_imageConverter != null) {
                _thumbnailCropCalculator.CalculateCrop(ref _config);
                var image = await _imageConverter.ConvertAsync(_config, ImageEngine.ConversionPriority.Thumbnail);
                return image.Image;
            }

            return null;
        }
        #endregion

        #region Helpers

        private Point _mouseDownPosition = new Point();
        /// <summary>
        /// The factor for one wheel step, also used by OnDoubleClick to count steps between fit and
        /// 100%.
        /// </summary>
        const double _zoomAmount = 1.1;

        /// <summary>
        /// A null result shows an error box and stops. Otherwise the histogram is forwarded first,
        /// and a bitmap, if present, is published and drives all view-dependent values.
        /// </summary>
        private void UpdateImage(ConvertedImage? image) {

            if (image == null) {
                UiMessageBox.PopupMessage.Show(
                    UiMessageBox.UiMessageBoxIcon.Error,
                    "Adjust Image",
                    "Unable to convert from raw to RGB",
                    Window,
                    true);
                return;
            }

            if (image.Histogram != null) {
                OnChangedHistogram?.Invoke(image.Histogram);
            }

            if (image.Image != null) {
                Image = image.Image;
                //update thumbnail
                if (Output == OutputType.Thumbnail) {
                    // Thumbnail mode returns here, so the text, margins, preview fractions and
                    // point markers keep their previous values.
                    OnGenerateThumbnail?.Invoke();
                    return;
                }

                //Update original displayed image if ShowBeforeImage is true
                if (ShowBeforeImage) {
                    // Publishes the before image staged by UpdateOriginalImage, so both images
                    // change together.
                    OriginalImage = _newOriginalImage;
                }

                //Update information to GUI

                //Margins, can be negative
                double imageMarginLeft = _imageViewWidth - Image.Width;
                double imageMarginTop = _imageViewHeight - Image.Height;

                var crop = image.Config.Crop;

                // Any zoom at or below the fit level is shown as "Fit"; otherwise as a percentage,
                // so 1.5 reads "150 %".
                string zoom = ImageCropCalculator.Zoom <= ImageCropCalculator.ZoomToFitLevel ? "Fit" : $"{ImageCropCalculator.Zoom * 100:0} %";
                ImageInfoText = $"Zoom: {zoom}    Width: {crop.Width}    Height: {crop.Height}";
                ImageInfoText2 = $"x: {crop.X} y: {crop.Y}, \t Margin x: {imageMarginLeft:0} y: {imageMarginTop:0}";
                ImageInfoText3 = $"IW: {Image.Width} IH: {Image.Height} \t WW: {_imageViewWidth} WH: {_imageViewHeight}";

                // MarginX is half of the full margin. For example, a 640 view and a 600 image give
                // a margin of 40, so MarginX is 20, MaxWidth is 620 and MinWidth is 20; MinWidth
                // never drops below 5.
                MarginX = imageMarginLeft/2;
                MaxWidth = MarginX + Image.Width;
                MinWidth = MarginX < 5 ? 5: MarginX;

                NotifyOfPropertyChange(() => MarginX);

                //Calculate values for preview overlay
                switch (_rotation) {
                    // The preview values are fractions of the canvas, mirrored or swapped to match
                    // the display rotation. For example, a 6000x4000 canvas with crop
                    // (1500,1000,3000,2000) at 0 degrees gives 0.25, 0.25, 0.5, 0.5; at 180
                    // degrees X is 1 - 0.25 - 0.5 = 0.25.
                    case Rotation.Rotate0:
                        PreviewX = (double)crop.X / ImageWidth;
                        PreviewY = (double)crop.Y / ImageHeight;
                        PreviewWidth = (double)crop.Width / ImageWidth;
                        PreviewHeight = (double)crop.Height / ImageHeight;
                        break;

                    case Rotation.Rotate90:
                        PreviewX = 1.0 - (double)crop.Y / ImageHeight - (double)crop.Height / ImageHeight;
                        PreviewY = (double)crop.X / ImageWidth ;
                        PreviewWidth = (double)crop.Height / ImageHeight;
                        PreviewHeight = (double)crop.Width / ImageWidth;
                        break;
                    case Rotation.Rotate180:
                        PreviewX = 1.0 - (double)crop.X / ImageWidth - (double)crop.Width / ImageWidth;
                        PreviewY = 1.0 - (double)crop.Y / ImageHeight - (double)crop.Height / ImageHeight;
                        PreviewWidth = (double)crop.Width / ImageWidth;
                        PreviewHeight = (double)crop.Height / ImageHeight;
                        break;
                    case Rotation.Rotate270:
                        PreviewX = (double)crop.Y / ImageHeight;
                        PreviewY = 1.0 - (double)crop.X / ImageWidth - (double)crop.Width / ImageWidth;
                        PreviewWidth = (double)crop.Height / ImageHeight;
                        PreviewHeight = (double)crop.Width / ImageWidth;
                        break;
                }

                // The markers are reprojected after each render so that they follow pan and zoom
                // through the new crop and Image size.
                UpdateWbPoints();
                OnUpdatePreview?.Invoke();
            }
        }

        /// <summary>
        /// Only stages the before bitmap. UpdateImage copies it into OriginalImage when the
        /// adjusted image arrives.
        /// </summary>
        private void UpdateOriginalImage(ConvertedImage? image) {

            if (image == null) {
                UiMessageBox.PopupMessage.Show(
                    UiMessageBox.UiMessageBoxIcon.Error,
                    "Adjust Original Image",
                    "Unable to convert from raw to RGB",
                    Window,
                    true);
                return;
            }

            if (image.Image != null) {
                _newOriginalImage = image.Image;
            }

        }
        /// <summary>
        /// _mouseDown marks a press begun on the view. _move marks that a white-balance point was
        /// dragged during that press.
        /// </summary>
        private bool _mouseDown = false;
        private bool _move = false;

        #endregion


    }
}
