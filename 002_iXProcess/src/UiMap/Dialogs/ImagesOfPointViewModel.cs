/*
 * Lists the images whose footprints lie near a point clicked on the map, and keeps that list in
 * step with project state. SetImages takes the candidate images and the click position, drops
 * nulls and repeated IDs, and sorts the rest. UpdateListWithFilters then copies into the bound
 * Images collection only the images that pass the camera, line and distance tests in
 * ButtonForOpenImage. Data events from the event groups reach HandleDataEvent through a
 * DataEventDispatcher, which refilters the list, refreshes the line drop-down, follows the focused
 * image, or clears everything when no project is loaded. Selection works both ways: picking a row
 * focuses that image in ImageSelection, and focus changes made elsewhere move SelectedIndex.
 */
using Caliburn.Micro;
using DalveRix.DataEvents;
using DalveRix.DataObjects;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using iXProcess.EventGroups;
using System.Windows.Threading;
using iXProcess.Project;
using P1WindowsFoundation.UiTitleBar;
using System;
using SolviZa;
using System.Threading.Tasks;
using iXProcess.UiSettings.DataObjectSettings;
using iXProcess.UiSettings;
using System.Windows.Media.Imaging;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.CameraSystem;
using VelvaTo.Utils;


namespace iXProcess.UiMap.Dialogs
{
    /// <summary>
    /// Wraps one ImageData as a list row. Description reads the image's geographic name on every
    /// get, so UpdateDescription only needs to raise the change notice for bindings to read it
    /// again.
    /// </summary>
    class ImageAtPointViewModel:PropertyChangedBase
    {
        public ImageAtPointViewModel(ImageData image)
        {
            Image = image;
        }

        public void UpdateDescription()
        {
            NotifyOfPropertyChange(() => Description);
        }

        public string Description { get { return Image.GeographicNiceName; } }
        public ImageData Image { get; }
    }

    /// <summary>
    /// Implements IDataEventHandler so that the dispatcher built in the constructor can call
    /// HandleDataEvent with the EventId each subscription was registered under.
    /// </summary>
    class ImagesOfPointViewModel: UiWindow, IDataEventHandler
    {
        private string _pointTitle;
        // The geographic point (lat/lon) clicked on the map
        private SolviZa.GeoPoint _geoPoint;
        /// <summary>
        /// Index into Images, the filtered list, not into _imagesVm; -1 means no row is selected.
        /// </summary>
        private int _selectedIndex;
        private ImagesOfPointEventGroup _imagesOfPointEventGroup;
        /// <summary>
        /// All unique candidate images for the current click, in sorted order. Images holds the
        /// filtered subset of these same instances.
        /// </summary>
        private List<ImageAtPointViewModel> _imagesVm = new List<ImageAtPointViewModel>();

        private DataEventDispatcher _dataEventDispatcher;

        /// <summary>
        /// Client IDs passed to Subscribe and cast back in HandleDataEvent. The line filter and the
        /// distance threshold share kUpdateList because a change to either one needs a refilter.
        /// </summary>
        private enum EventId
        {
            kUpdateList,
            kImageInFocusEvent,
            kCameraChanged,
            kIsProjectLoaded
        }

        // Position of last click.
        private SolviZa.GeoPoint _mouseClickPosition;
        /// <summary>
        /// Drop-down data object wrapping the event group's ImagesOfPointLineFilter;
        /// UpdateLineFilter replaces its list of choices.
        /// </summary>
        private readonly StringDataObject _imagesOfPointFilterDataObject;
        private readonly ImageSelection _imageSelection;
        private readonly ProjectManager _projectManager;
        private readonly ProjectEventGroup _projectEventGroup;
        private readonly MapEventGroup _mapEventGroup;


        public ImagesOfPointViewModel(
            IPreviewKeyboardHandler keyboardHandler, 
            ImagesOfPointEventGroup imagesOfPointEventGroup,
            ProjectEventGroup projectEventGroup,
            MapEventGroup mapEventGroup,
            ProjectManager projectManager,
            ImageSelection imageSelection) : base("Images At Point", "Images At Point", keyboardHandler)
        {
            Images = new ObservableCollection<ImageAtPointViewModel>();

            _imagesOfPointEventGroup = imagesOfPointEventGroup;
            _projectEventGroup = projectEventGroup;
            _mapEventGroup = mapEventGroup;
            _imageSelection = imageSelection;
            _projectManager = projectManager;

            // A fresh line-filter event with "All lines" as its start value is put on the shared
            // group here. It has to exist before the subscriptions below and before the data
            // object that wraps it.
            _imagesOfPointEventGroup.ImagesOfPointLineFilter = new DataEvent<string>("ImagesOfPointLineFilter", "All lines");
            
            // Handlers run on the dispatcher of the thread that constructs this object, at Normal
            // priority.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            _imagesOfPointEventGroup.ImagesOfPointLineFilter.Subscribe(_dataEventDispatcher, (int)ImagesOfPointViewModel.EventId.kUpdateList);
            _imagesOfPointEventGroup.DistanceThreshold.Subscribe(_dataEventDispatcher, (int)ImagesOfPointViewModel.EventId.kUpdateList);
            projectEventGroup.FocusedImageId.Subscribe(_dataEventDispatcher, (int)ImagesOfPointViewModel.EventId.kImageInFocusEvent);
            _projectEventGroup.SelectedCamera.Subscribe(_dataEventDispatcher, (int)ImagesOfPointViewModel.EventId.kCameraChanged);
            _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)ImagesOfPointViewModel.EventId.kIsProjectLoaded);

            var settingView = new UiSettings.SettingsViewModel("Settings");

            var SectionFilters = new SettingsSectionViewModel("Filters", null);
            settingView.AddSection(SectionFilters);

            var GroupFilters = new SettingsGroupViewModel("Lines and Camera");
            SectionFilters.AddGroup(GroupFilters);

            _imagesOfPointFilterDataObject = new StringDataObject("Line", _imagesOfPointEventGroup.ImagesOfPointLineFilter);
            // Fills the choices before the drop-down wraps the data object; with _imagesVm still
            // empty this gives just "All lines".
            this.UpdateLineFilter();

            var Filter = new SettingsDropDownViewModel(_imagesOfPointFilterDataObject);
            GroupFilters.AddSetting(Filter);

            // Sensitivity is the percent bound that ButtonForOpenImage compares the click distance
            // against; the slider moves in steps of 5.
            var DataObjDistanceThreshold = new NumericDataObject<double>("Sensitivity", _imagesOfPointEventGroup.DistanceThreshold);
            DataObjDistanceThreshold.StepValue = 5;
            var Distance = new SettingsNumericViewModel<double>(DataObjDistanceThreshold) { ShowSlider = true };
            GroupFilters.AddSetting(Distance);

            SettingsViewModel = settingView;
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            // The hook is added on SourceInitialized because the window handle does not exist
            // before then; only an ImagesOfPointView gets it.
            if (view is ImagesOfPointView window)
            {
                window.SourceInitialized += myClass_SourceInitialized;
            }

        }

        private void myClass_SourceInitialized(object sender, EventArgs e)
        {
            // Gets the HWND of the base class's Window and hooks WndProc into its message loop.
            System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(Window).Handle);
            source.AddHook(WndProc);
        }

        /// <summary>
        /// Win32 message sent for a left double click in the non-client area, such as the title
        /// bar.
        /// </summary>
        private int WM_NCLBUTTONDBLCLK = 0xA3;

        /// <summary>
        /// Setting handled stops the default action for a title-bar double click. All other
        /// messages keep handled false and pass on unchanged.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //Ignore double click in title bar when resizable=false
            if (msg == WM_NCLBUTTONDBLCLK)
                handled = true;

            return IntPtr.Zero;
        }


        protected override void OnViewLoaded(object view)
        {
            // Built on each view load. Its close action goes through TryCloseAsync so that the
            // cleanup there runs, and minimize is hidden.
            TitleBar = new TitleBarViewModel(this, () => TryCloseAsync()) { MinimizeButtonVisibility = Visibility.Hidden };
            NotifyOfPropertyChange(() => TitleBar);

            base.OnViewLoaded(view);
        }

        /// <summary>
        /// Empties the candidate list and rebuilds the drop-down down to just "All lines", then
        /// raises ClosedImageAtPointDialog before the base close.
        /// </summary>
        public override Task TryCloseAsync(bool? dialogResult = null)
        {
            _imagesVm.Clear();
            this.UpdateLineFilter();

            ClosedImageAtPointDialog?.Invoke();

            return base.TryCloseAsync(dialogResult);
        }

        public event Action ClosedImageAtPointDialog;
        /// <summary>
        /// OnEditTemplate invokes this directly, so it must be assigned before that handler runs.
        /// </summary>
        public Action<ImageData, string, Rotation, Window> OnOpenImageWindow { get; internal set;  }

        public TitleBarViewModel TitleBar { get; private set; }
        public string PointTitle { get => _pointTitle; set => Set(ref _pointTitle, value); }

        public void SetImages(List<ImageData> images, SolviZa.GeoPoint mouseClickPosition)
        {
            _mouseClickPosition = mouseClickPosition;

            _imagesVm.Clear();

            var uniqueImages = new List<ImageAtPointViewModel>();
            foreach (var img in images)
            {
                if (img == null)
                    continue;
                // Linear search per input image, so removing repeats grows with the square of the
                // input count.
                if (uniqueImages.FirstOrDefault(vm => vm.Image.UniqueID == img.UniqueID) == null)
                {
                    var imageVm = new ImageAtPointViewModel(img);
                    uniqueImages.Add(imageVm);
                }
            }

            if (uniqueImages.Count > 0)
            {
                _imagesVm = uniqueImages.OrderBy(vm => vm.Image.LineNumber).ThenBy(vm => vm.Image.NumberInLine).ToList();

                _imagesOfPointEventGroup.ImagesOfPointLineFilter.Data = "All lines";
            }

            this.UpdateListWithFilters();
            this.UpdateLineFilter();
        }

        public ObservableCollection<ImageAtPointViewModel> Images { get; }
        /// <summary>
        /// Setting the point formats the title to five decimals, for example 55.123456 and 12.5
        /// give "Point: 55.12346, 12.50000", and publishes the point on the event group. It does
        /// not change _mouseClickPosition, which only SetImages sets.
        /// </summary>
        public SolviZa.GeoPoint GeoPoint
        {
            get => _geoPoint;
            set
            {
                _geoPoint = value;
                PointTitle = $"Point: {_geoPoint.Latitude.Degrees:F5}, {_geoPoint.Longitude.Degrees:F5}";
                _imagesOfPointEventGroup.GeoPoint.Data = _geoPoint;
            }
        }

        public int SelectedIndex { 
            get => _selectedIndex; 
            set 
            {
                // Set returns false when the value is unchanged, so focus is pushed only on a real
                // change, and -1 pushes nothing.
                if (Set(ref _selectedIndex, value))
                {
                    if(_selectedIndex != -1)
                    {
                        // Indexes the filtered Images, so any value other than -1 must lie in
                        // 0..Images.Count-1.
                        string imageId = Images[_selectedIndex].Image.UniqueID;
                        _imageSelection.SetFocusedImage(imageId);
                    }
                }
            } 
        }
        
        public void OnReturn()
        {
            TryCloseAsync();
        }

        /// <summary>
        /// Decides whether one image is shown; it must pass all three tests. In single-camera mode,
        /// its corrected camera orientation must equal the selected camera id. In same-color-type
        /// mode, its color type must equal that of the selected camera's configuration. A line
        /// filter may apply, and the click must lie within the distance bound.
        /// </summary>
        private bool ButtonForOpenImage(ImageAtPointViewModel imageVm)
        {
            if (!_projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data)
            {
                if(_projectEventGroup.SelectedCamera.Data != imageVm.Image.GetCorrectedCameraOrientation())
                {
                    return false;
                }
            }
            else
            {
                var visibleCamera = _projectEventGroup.SelectedCamera.Data;
                var selectedCameraConfiguration = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == visibleCamera);
                if (selectedCameraConfiguration?.ColorType != imageVm.Image.Configuration.ColorType)
                {
                    return false;
                }
            }

            int lineFromCombo;
            int.TryParse(_imagesOfPointEventGroup.ImagesOfPointLineFilter.Data, out lineFromCombo);
            if (lineFromCombo > 0)
            {
                if (imageVm.Image.LineNumber != lineFromCombo)
                {
                    return false;                                   
                }
            }

            // The footprint radius is taken as the distance from the footprint center to its
            // farthest corner. With no corners it stays 0.
            Position imageCenter = new Position();
            imageCenter.Latitude = imageVm.Image.FootprintCenter.Latitude.Degrees;
            imageCenter.Longitude = imageVm.Image.FootprintCenter.Longitude.Degrees;
            Position imageCorner = new Position();

            //tager vej til en af hjørnerne, for at finde diameter
            double dist = 0;
            for (int i = 0; i < imageVm.Image.FootPrintCorners.Count; i++)
            {
                imageCorner.Latitude = imageVm.Image.FootPrintCorners[i].Latitude.Degrees;
                imageCorner.Longitude = imageVm.Image.FootPrintCorners[i].Longitude.Degrees;
                var tempDist = MathExtended.FindDistanceBetweenPositions(imageCenter, imageCorner);

                if (tempDist > dist)
                {
                    dist = tempDist;
                }
            }

            Position clickedPoint = new Position();
            clickedPoint.Latitude = _mouseClickPosition.Latitude.Degrees;
            clickedPoint.Longitude = _mouseClickPosition.Longitude.Degrees;
            // Distance from the footprint center to the click stored by SetImages.
            double clickedDistance = MathExtended.FindDistanceBetweenPositions(imageCenter, clickedPoint);

            //Omregning til procent
            double distPercent = (clickedDistance / dist) * 100;

            // The distance is expressed as a percent of the radius. For example, a click 30 from
            // the center with a farthest corner at 60 gives 50; Sensitivity 40 rejects it, and 50
            // keeps it because equality passes. A radius of 0 gives an infinite percent, which is
            // rejected.
            if (distPercent > _imagesOfPointEventGroup.DistanceThreshold.Data)
            {
                return false;
            }

            return true;

           
        }

        /// <summary>
        /// clientId is the EventId given when subscribing in the constructor.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            
            switch ((ImagesOfPointViewModel.EventId)clientId)
            {
                case ImagesOfPointViewModel.EventId.kUpdateList:
                    this.UpdateListWithFilters();
                    this.UpdateLineFilter();
                    break;
                case ImagesOfPointViewModel.EventId.kImageInFocusEvent:
                    this.UpdateImageInFocus();
                    break;
                case ImagesOfPointViewModel.EventId.kCameraChanged:
                    // A camera change refilters only while the dialog is active.
                    if (IsActive)
                    {
                        // Update the images when the user changed the camera
                        UpdateListWithFilters();
                    }
                    break;
                case ImagesOfPointViewModel.EventId.kIsProjectLoaded:
                    // When the project is unloaded, the candidates, the shown list and the title
                    // are cleared, and the drop-down drops back to "All lines".
                    if (_projectEventGroup.IsProjectLoaded.Data == false)
                    {
                        //Clear all data, if no project is loaded
                        _imagesVm.Clear();
                        Images.Clear();
                        PointTitle = "";
                        this.UpdateLineFilter();
                    }
                    break; 
            }
        }

        public void ShowImageInTreeview()
        {
            _projectEventGroup.ShowFocusedImageInTreeview.Signal();
        }

        /// <summary>
        /// Routed-event handler. The source element's DataContext must be an
        /// ImagesOfPointViewModel, and its index is checked against Images. The selected image's
        /// left raw file path and a rotation are then passed to OnOpenImageWindow, with no owner
        /// window.
        /// </summary>
        public void OnEditTemplate(object sender, RoutedEventArgs e)
        {
            if (!(e.OriginalSource is System.Windows.FrameworkElement elem)) 
                return;
            if(!(elem.DataContext is ImagesOfPointViewModel item)) 
                return;
            if (item != null && item.SelectedIndex >= 0 && item.SelectedIndex < Images.Count)
            {    
                var img = Images[item.SelectedIndex].Image;
                var path = _projectManager.PathAnalyzer.PathToLeftRawFile(img.UniqueID);
                // Rotation adds the logged yaw of the image to the current map rotation angle.
                var rotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, img.LoggedImage.Position.Yaw + _mapEventGroup.MapRotationAngle.Data);
                OnOpenImageWindow(img, path, rotation, null);
            }
        }

        /// <summary>
        /// Maps the globally focused ID onto the filtered list. An empty ID, or an image that is
        /// not shown, gives -1; otherwise its index in Images.
        /// </summary>
        private void UpdateImageInFocus()
        {
            string imageId = _projectEventGroup.FocusedImageId.Data;

            if (imageId == "")
            {
                SelectedIndex = -1;
                return;
            }

            ImageAtPointViewModel oldImageInFocus = Images.FirstOrDefault((i) => {return i.Image.UniqueID == imageId;});
            if(oldImageInFocus == null)
            {
                SelectedIndex = -1;
                return;
            }

            SelectedIndex = Images.IndexOf(oldImageInFocus);
        }

        /// <summary>
        /// Builds the drop-down choices: "All lines" first, then the line numbers of the images in
        /// _imagesVm that match the camera, with repeats removed. In single-camera mode it compares
        /// the logged camera configuration id; otherwise it compares color type. Line and distance
        /// tests are not applied here.
        /// </summary>
        private List<string> AvailableLines()
        {
            if(_projectEventGroup.IsProjectLoaded.Data == false)
            {
                // No loaded project - no available lines. This may be achievable by loading a project and then closing it again.
                return new List<string>() { "All lines" };
            }

            int visibleCamera = _projectEventGroup.SelectedCamera.Data;
            var cameraConfiguration = _projectManager.ActiveCameraSystemConfiguration?.Cameras.FirstOrDefault(cam => cam.Id == visibleCamera);

            List<string> lines = new List<string>();
            // First one sets as default selection in the combo box
            lines.Add("All lines");
            foreach (ImageAtPointViewModel image in _imagesVm)
            {
                if (!_projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data)
                {
                    if (image.Image.LoggedImage.CameraConfiguration.Id != visibleCamera)
                        continue;
                    else
                        lines.Add($"{image.Image.LineNumber}");
                }
                else
                {
                    var selectedColorType = cameraConfiguration?.ColorType;
                    if (image.Image.Configuration.ColorType != selectedColorType)
                        continue;
                    else
                        lines.Add($"{image.Image.LineNumber}");
                }
            }
                
            return lines.Distinct().ToList();
        }

        private void UpdateLineFilter()
        {
            _imagesOfPointFilterDataObject.ValueAsStringList = this.AvailableLines();
        }

        /// <summary>
        /// Rebuilds Images from _imagesVm in sorted order, keeping only the images
        /// ButtonForOpenImage accepts, then clears the focused image. Shown IDs are selected as
        /// capture points in same-color-type mode and as images otherwise. With nothing shown,
        /// focus is still cleared but no selection call is made.
        /// </summary>
        private void UpdateListWithFilters()
        {
            Images.Clear();
            foreach (var imageVm in _imagesVm)
            {

                if (ButtonForOpenImage(imageVm))
                {
                    Images.Add(imageVm);
                }
            }

            _imageSelection.SetFocusedImage(string.Empty);

            if (Images.Count > 0)
            {
                if (_projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data)
                {
                    _imageSelection.SelectCapturePoints(Images.Select(vm => vm.Image.UniqueID).ToList());
                }
                else
                {
                    _imageSelection.SelectImages(Images.Select(vm => vm.Image.UniqueID).ToList());
                }
            }     
        }

        public SettingsViewModel SettingsViewModel { get; }
    }
}
