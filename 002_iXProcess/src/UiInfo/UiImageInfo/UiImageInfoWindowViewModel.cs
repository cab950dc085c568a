/*
 * Drives a pop-out window that shows one image from its raw file, with zooming, tag shortcuts and,
 * for compound images, a switch between the left and right cameras. Assigning Image subscribes to
 * that image's change events and calls Update. Update resolves the raw path, derives a rotation
 * from the image yaw plus the map rotation, and builds a fresh converter and ImageViewModel; it
 * does nothing unless the screen is active. Map rotation and tag list events arrive through a
 * dispatcher proxy and are routed by client id in HandleDataEvent. Tag changes themselves are
 * handed to the OnUpdateTag callback.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Caliburn.Micro;
using iXProcess.ImageAdjustment;
using iXProcess.Project;
using iXProcess.UiImageInspector;
using iXProcess.UiMainWindow;
using P1.ImageSdk;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using iXProcess.EventGroups;
using static VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;
using P1WindowsFoundation.UiMessageBox;

namespace iXProcess.UiInfo.UiImageInfo
{
    internal class UiImageInfoWindowViewModel : UiWindow, IDataEventHandler, ITabViewModel
    {
        /// <summary>
        /// Captured in the constructor, so the constructor must run on the UI thread for work
        /// posted through it to land there.
        /// </summary>
        private readonly Dispatcher _uiDispatcher;
        private bool _showRight = false;
        /// <summary>
        /// Receives the tag index and whether to clear it; it must be assigned before any tag key
        /// or menu is used, since Invoke on a null delegate throws.
        /// </summary>
        public Action<int, bool> OnUpdateTag;
        /// <summary>
        /// Names the side a click would switch to, not the side currently shown.
        /// </summary>
        public string CameraSide { get; set; } = "Show right IIQ";
        private readonly ProjectEventGroup _projectEventGroup;
        private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;
        private readonly ProjectManager _projectManager;
        private LoggedImage _loggedImage;
        private ImageData _image;
        private double _imageRotationAngle;
        private readonly DataEvent<double> _mapRotationEvent;
        private bool _showContent;
        private Rotation _rotation;
        private ImageConverter _imageConverter;
        private readonly UiImageInspectorEventGroup _uiImageInspectorEventGroup;

        private ObservableCollection<TagObject> _setTags = new ObservableCollection<TagObject>();
        private ObservableCollection<TagObject> _clearTags = new ObservableCollection<TagObject>();
        /// <summary>
        /// The live config that Update and OnImageDataChanged hand to ImageView by reference.
        /// </summary>
        private ConvertConfig _config;

        /// <summary>
        /// Each value is the client id given to Subscribe and handed back to HandleDataEvent to
        /// tell the two events apart.
        /// </summary>
        enum EventId
        {
            kRotationEvent,
            kTagListEvent
        }

        public UiImageInfoWindowViewModel(IPreviewKeyboardHandler keyboardHandler, ProjectEventGroup projectEventGroup, UiConfigurationEventGroup uiConfigurationEventGroup, MapEventGroup mapEventGroup, UiImageInspectorEventGroup uiImageInspectorEventGroup, ProjectManager projectManager)
            : base("ImageInfo", "Image Info", keyboardHandler)
        {
            _projectEventGroup = projectEventGroup;
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _projectManager = projectManager;

            _uiDispatcher = Dispatcher.CurrentDispatcher;

            _mapRotationEvent = mapEventGroup.MapRotationAngle;
            // One proxy built from this handler and the UI dispatcher serves both subscriptions.
            var dispatcherProxy = new DataEventDispatcher(this, _uiDispatcher);
            _mapRotationEvent.Subscribe(dispatcherProxy, (int)EventId.kRotationEvent);

            _uiConfigurationEventGroup.TagList.Subscribe(dispatcherProxy, (int)EventId.kTagListEvent);
            _uiImageInspectorEventGroup = uiImageInspectorEventGroup;

            // Content stays hidden until an Image is assigned, which sets it to true.
            ShowContent = false;
        }

        public void OnVisible()
        {
        }

        public void OnInvisible()
        {
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            // The window handle does not exist yet, so the message hook is installed once
            // SourceInitialized fires.
            if (view is UiImageInfoWindowView window)
                window.SourceInitialized += myClass_SourceInitialized;
            // Initial fill of the tag menus; later changes to the tag list rebuild them through
            // kTagListEvent.
            SetupTagMenus();
        }

        void myClass_SourceInitialized(object sender, EventArgs e)
        {
            var window = new WindowInteropHelper(Window);
            var source = HwndSource.FromHwnd(window.Handle);
            if (source!=null)
            {
                source.AddHook(WndProc);
            }
            else
            {
                Logger.LogError("Could not get HwndSource!", Array.Empty<object>());
            }
        }

        /// <summary>
        /// 0xA3 is the Win32 non-client left-button double-click message, sent for a double-click
        /// on the title bar.
        /// </summary>
        private int WM_NCLBUTTONDBLCLK => 0xA3;
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Marking it handled suppresses the default handling of a title-bar double-click,
            // which would otherwise maximize or restore the window.
            if (msg == WM_NCLBUTTONDBLCLK)       // Double-Click A3
                handled = true;
            return IntPtr.Zero;
        }

        protected override void OnViewLoaded(object view)
        {
            // The close button starts TryCloseAsync without awaiting it; minimizing is hidden for
            // this window.
            TitleBar = new TitleBarViewModel(this, () => { _ = TryCloseAsync(); }, false)
            {
                MinimizeButtonVisibility = Visibility.Collapsed
            };
            NotifyOfPropertyChange(nameof(TitleBar));
            base.OnViewLoaded(view);
            // Repeated here because an Update started from the Image setter returns without
            // building anything while the screen is not active.
            Update();
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kRotationEvent:
                    UpdateRotation();
                    break;
                case EventId.kTagListEvent:
                    SetupTagMenus();
                    break;
            }
        }

        private void OnImageDataChanged(ImageData imageData, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Reacts only to the image currently shown, only while active, and only when its last
            // preview set changes.
            if (imageData == _image && IsActive && args.PropertyName == nameof(ImageData.LastPreviewSetId))
            {
                // Posted to the UI dispatcher so ImageView is reconfigured and re-rendered on the
                // UI thread.
                _uiDispatcher.BeginInvoke(() =>
                {
                    _config = _image.GetConvertConfig();
                    ImageView.UpdateConfig(ref _config);
                    ImageView.Convert();
                });
            }
        }
        public void Update()
        {
            if (_image == null || !IsActive)
                return;

            _config = _image.GetConvertConfig();
            // ImageViewModel receives the live config by reference and, separately, a clone taken
            // at this point.
            var config = _config.Clone();

            string originalUrl = _projectManager.PathAnalyzer.PathToLeftRawFile(_image.UniqueID);
            // The left raw file is the default; the right one is used only for compound images
            // while ShowRight is set.
            if (Image.IsCompoundImage && ShowRight)
                originalUrl = _projectManager.PathAnalyzer.PathToRightRawFile(_image.UniqueID);

            // Without a raw path the user is told and the window closes; no converter or view is
            // built.
            if (string.IsNullOrEmpty(originalUrl))
            {
                PopupMessage.Show(-1, "Pop-out", "Could not find the path to the image.\n Please check that the path is specified");
                _ = TryCloseAsync();
                return;
            }

            // The same yaw-plus-map-angle formula is used in UpdateRotation to decide whether a
            // rebuild is needed.
            _rotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, _image.LoggedImage.Position.Yaw + _mapRotationEvent.Data);
            _imageConverter = ImageConverter.Create(originalUrl, _rotation);
            // Every Update replaces both the converter and ImageView, so zoom state held by the
            // previous ImageView is not carried over.
            ImageView = new ImageViewModel(ref _config, config, _imageConverter, _uiConfigurationEventGroup, _uiImageInspectorEventGroup, _projectEventGroup, _rotation)
            {
                OverwriteShowBefore = true,
            };
            NotifyOfPropertyChange(() => ImageView);
        }

        public void UpdateOrientation()
        {
            NotifyOfPropertyChange(() => ImageName);
        }

        public ImageData Image
        {
            get => _image;

            set
            {
                // A null assignment is ignored and leaves the current image in place.
                if (value == null)
                    return;
                // An image with the same preview path as the one shown is treated as already
                // shown, so nothing is rebuilt.
                if (_loggedImage != null && _loggedImage.PreviewPath == value.LoggedImage.PreviewPath)
                    return;

                // Unsubscribing from the previous image first stops its changes from reconfiguring
                // the view of the new one.
                if (_image != null)
                    _image.OnImageDataChanged -= OnImageDataChanged;

                Set(ref _image, value);
                _loggedImage = _image.LoggedImage;

                if (_image != null)
                    _image.OnImageDataChanged += OnImageDataChanged;

                Update();

                NotifyOfPropertyChange(() => IsCompound);
                NotifyOfPropertyChange(() => CameraSide);

                NotifyOfPropertyChange(() => ImageName);
                ShowContent = true;
            }
        }

        private void UpdateRotation()
        {
            if (Image != null && IsActive)
            {

                var rotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, _loggedImage.Position.Yaw + _mapRotationEvent.Data);
                // The view is rebuilt only when the computed rotation differs from the one in use,
                // so map angle changes that yield the same rotation cost nothing.
                if (rotation != _rotation)
                    Update();


            }
        }

        public void OnReturn()
        {
            _ = TryCloseAsync();
        }

        public void OnZoomToFit()
        {
            ImageView.ImageCropCalculator.ZoomToFit();
            ImageView.Convert();
        }
        public void OnZoomIn()
        {
            var zoomValue = ImageView.ImageCropCalculator.Zoom;
            // Each step scales zoom by 1.10 around the centre, and zooming out divides by the same
            // factor, so the steps undo each other: 2.0 becomes 2.2, then 2.0 again.
            ImageView.ImageCropCalculator.ZoomAroundCenter(zoomValue * 1.10);
            // Convert re-renders after the crop calculator changes; without it the view would keep
            // showing the old zoom.
            ImageView.Convert();
        }

        public void OnZoomOut()
        {
            var zoomValue = ImageView.ImageCropCalculator.Zoom;
            ImageView.ImageCropCalculator.ZoomAroundCenter(zoomValue * (1 / 1.10));
            ImageView.Convert();
        }

        public void OnKeyDown(object sender, RoutedEventArgs e)
        {
            if (e is KeyEventArgs args)
            {
                // Key events already handled elsewhere are ignored; other routed event types are
                // skipped by the type test.
                if (args.Handled)
                    return;
                OnKeyDown(args);
            }
        }

        public void OnKeyDown(KeyEventArgs args)
        {
            if (args.IsRepeat)      // Don't react on auto repeat!
                return;

            bool ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            // Keys 1 to 6 map to tag indices 0 to 5, and Shift turns a set into a clear, e.g.
            // Shift+3 calls AssignTag(2, true).
            switch (args.Key)
            {
                case Key.D1:
                    AssignTag(0, shift);
                    args.Handled = true;
                    break;
                case Key.D2:
                    AssignTag(1, shift);
                    args.Handled = true;
                    break;
                case Key.D3:
                    AssignTag(2, shift);
                    args.Handled = true;
                    break;
                case Key.D4:
                    AssignTag(3, shift);
                    args.Handled = true;
                    break;
                case Key.D5:
                    AssignTag(4, shift);
                    args.Handled = true;
                    break;
                case Key.D6:
                    AssignTag(5, shift);
                    args.Handled = true;
                    break;
            }
        }

        private void AssignTag(int tagNo, bool clear)
        {
            // An index beyond the current tag list is ignored, so number keys with no tag behind
            // them do nothing.
            if (tagNo < _uiConfigurationEventGroup.TagList.Data.Count)
            {
                OnUpdateTag.Invoke(tagNo, clear);
            }
        }

        public void SetupTagMenus()
        {
            // Both lists are rebuilt from scratch so they mirror the current tag list.
            SetTags.Clear();
            ClearTags.Clear();
            var tags = _uiConfigurationEventGroup.TagList.Data;
            // Shortcut labels start at 1 to match the D1 to D6 key handling, e.g. tags A and B
            // give keys "1" and "2" here and "Shift+1" and "Shift+2" below.
            int i = 1;
            foreach (var tag in tags)
            {
                SetTags.Add(new TagObject
                {
                    Title = "Set Tag '" + tag + "'",
                    ToolTip = "Set tag '" + tag + "' on all selected images",
                    Tag = tag,
                    Type = TagObject.MenuType.SetTag,
                    Key = $"{i}",
                });
                i++;
            }

            i = 1;
            foreach (var tag in tags)
            {
                ClearTags.Add(new TagObject()
                {
                    Title = "Clear Tag '" + tag + "'",
                    ToolTip = "Clear tag '" + tag + "' on all selected images",
                    Tag = tag,
                    Type = TagObject.MenuType.ClearTag,
                    Key = $"Shift+{i}",
                });
                i++;
            }
            NotifyOfPropertyChange("SetTags");
            NotifyOfPropertyChange("ClearTags");
        }

        public void OnSetTag(ActionExecutionContext context)
        {
            // The routed event is marked handled before anything else so the menu click does not
            // propagate further.
            if (context.EventArgs is RoutedEventArgs e)
                e.Handled = true;
            var source = context.Source as MenuItem;
            if (source != null && Image != null)
            {
                var tag = source.DataContext as TagObject;
                if (tag != null)
                {
                    // The menu item carries only the tag text, so its index is looked up in the
                    // current tag list.
                    int i = _uiConfigurationEventGroup.TagList.Data.IndexOf(tag.Tag);
                    switch (tag.Type)
                    {
                        case TagObject.MenuType.SetTag:
                            AssignTag(i,
                                false);
                            break;
                        case TagObject.MenuType.ClearTag:
                            AssignTag(i,
                                true);
                            break;
                    }
                }
            }
        }
        public void OnSwitchSide()
        {
            // The ShowRight setter calls Update, so toggling rebuilds the view from the other raw
            // file.
            ShowRight = !ShowRight;
        }
        public double ImageRotationAngle
        {
            get => _imageRotationAngle;
            set { Set(ref _imageRotationAngle, value); }
        }

        public bool ShowContent
        {
            get => _showContent;

            set
            {
                Set(ref _showContent, value);
            }
        }

        public UiImageInspector.ImageViewModel ImageView { get; private set; }
        public TitleBarViewModel TitleBar { get; private set; }
        public bool RotationIn90Steps { get; private set; }

        public string ImageName => Image?.GeographicNiceName;
        public ObservableCollection<TagObject> SetTags { get => _setTags; set => _setTags = value; }
        public ObservableCollection<TagObject> ClearTags { get => _clearTags; set => _clearTags = value; }
        /// <summary>
        /// Dereferences Image, so it is only meaningful once an image has been assigned; the Image
        /// setter raises its notification.
        /// </summary>
        public bool IsCompound => Image.IsCompoundImage;
        public bool ShowRight
        {
            get => _showRight;
            set
            {
                _showRight = value;
                // Update runs before CameraSide changes, so the view is rebuilt for the new side
                // before the button label flips.
                Update();

                if (ShowRight)
                {
                    CameraSide = "Show left IIQ";
                }
                else
                {
                    CameraSide = "Show right IIQ";
                }
                NotifyOfPropertyChange(() => CameraSide);
            }
        }
    }
}
