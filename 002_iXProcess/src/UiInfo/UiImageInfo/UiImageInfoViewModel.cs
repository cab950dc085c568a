/*
 * Shows the details of one selected flight image in a tab and lets the user edit a few flags on
 * it. Setting Image loads the preview bitmap and resolves the raw and processed file paths through
 * OnUpdatePaths, builds the footprint edge texts, and raises change notifications for the bound
 * properties. Data events for map rotation, 90-degree rotation mode, splitter width, units and
 * path analysis reach HandleDataEvent on the UI dispatcher and refresh only the affected
 * properties. Most display properties are computed on read from _image and _loggedImage, so they
 * change only when a NotifyOfPropertyChange call names them. Context menu and click handlers copy
 * paths, open Explorer or raise OnOpenImageWindow with a rotation built from yaw plus map
 * rotation.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Caliburn.Micro;
using EngineUtils;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiImageTree;
using iXProcess.Utils;
using DalveRix.DataEvents;
using DalveRix.Logging;
using DalveRix.Utils;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using VelvaTo.FlightManagement.TerralensExtension;

namespace iXProcess.UiInfo.UiImageInfo   // namespace UiImageInfo
{
  // iXView properties
  internal class UiImageInfoViewModel : PropertyChangedBase, IViewAware, IDataEventHandler, ITabViewModel
  {
    #region PropertyChangedBase
    // attach a new view
    public void AttachView(object view, object context = null)
    {
      // The stored view is what GetView returns later; OnImagePopup and OnPathPopup look up their
      // context menus as resources on it.
      _view = view;
      var viewAttached = ViewAttached;
      if (viewAttached == null)
        return;
      // Subscribers receive null event args, so they must not read the args.
      viewAttached(this, (ViewAttachedEventArgs) null);
    }

    // returns the attached view
    public object GetView(object context = null)
    {
      return _view;
    }

    public event EventHandler<ViewAttachedEventArgs> ViewAttached;
    #endregion

    #region ITabViewModel
    // view was opened
    public void OnVisible()
    {
      // A tab that becomes visible may have missed updates while hidden, so every bound property
      // is re-raised.
      NotifyAllOfPropertyChanges();
    }

    // view was closed
    public void OnInvisible()
    {
    }
    #endregion

    #region IDataEventHandler
    /// <summary>
    /// Each value is the client id passed to Subscribe in the constructor, and HandleDataEvent
    /// switches on that id to tell the sources apart.
    /// </summary>
    private enum EventIds
    {
      kRotationEvent,
      kRotationIn90StepsEvent,
      kWorkflowWidth,
      kAltitudeUnit,
      kSpeedUnit,
      kImagesAnalyzed
    };

    // event handler
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
      // Runs on the UI dispatcher because the constructor routes every subscription through one
      // DataEventDispatcher.
      switch (clientId)
      {
        case (int) EventIds.kRotationEvent:
          UpdateRotation();
          break;

        case (int) EventIds.kRotationIn90StepsEvent:
          // The mode flag must be stored before UpdateRotation, which reads it to choose between
          // snapped and free angles.
          RotationIn90Steps = _uiConfigurationEventGroup.RotateImageIn90StepsEvent.Data;
          UpdateRotation();
          break;

        case (int) EventIds.kWorkflowWidth:
          OnUpdatePaths();
          NotifyPropertyChanges();
          break;

        case (int) EventIds.kAltitudeUnit:
          // Altitude and both GSD texts read _altitudeUnit; the GSD unit switches to inch when
          // altitude is in feet.
          _altitudeUnit = (DistanceUnit) _uiConfigurationEventGroup.AltitudeUnitDataEvent.Data;
          NotifyOfPropertyChange("Altitude");
          NotifyOfPropertyChange("GsdFromCamera");
          NotifyOfPropertyChange("GsdFromFootprint");
          break;

        case (int) EventIds.kSpeedUnit:
          _speedUnit = (SpeedUnit) _uiConfigurationEventGroup.SpeedUnitDataEvent.Data;
          NotifyOfPropertyChange("Speed");
          break;
        case (int) EventIds.kImagesAnalyzed:
            // Path analysis can finish with no image selected, or the event can report false; in
            // both cases nothing is refreshed.
            if (_image != null && _projectEventGroup.IsPathsAnalyzed.Data)
            {
                OnUpdatePaths();
                NotifyPropertyChanges();
                NotifyMetadataPropertyChanges();
            }
            break;
      }
    }
    #endregion

    #region UiImageInfoViewModel
    protected DataEvent<double> _mapRotationEvent;
    /// <summary>
    /// Static, so one queue is shared by every instance; in the code shown it is touched only by
    /// Terminate.
    /// </summary>
    protected static JobQueue _jobQueueBitmap = new JobQueue();
    /// <summary>
    /// The dispatcher of the constructing thread; OnImageDataChanged posts path updates back onto
    /// it.
    /// </summary>
    private Dispatcher _uiDispatcher;
    private UiConfigurationEventGroup _uiConfigurationEventGroup;
    private ImageData _image;
    private BasicLogLineParser.LoggedImage _loggedImage;
    private Uri _uriSource;
    private ProjectManager _projectManager;
    private bool _showContent;
    private bool _showImage;
    private bool _showText;
    private object _view;
    private Action _onPopOut;
    private DistanceUnit _altitudeUnit;
    private SpeedUnit _speedUnit;
    private ProjectEventGroup _projectEventGroup;
    private string _informationText = "";

    /// <summary>
    /// Default preview box size of 300 by 300; the setters are public so the view can change it.
    /// </summary>
    public double PreviewImageRectWidth { get; set; } = 300;

    public double PreviewImageRectHeight { get; set; } = 300;

    // constructor
    public UiImageInfoViewModel(ProjectManager projectManager,
                                MapEventGroup mapEventGroup,
                                UiConfigurationEventGroup uiConfigurationEventGroup,
                                ProjectEventGroup projectEventGroup,
                                bool licenseToProcess,
                                Action OnPopOut)
    {
      _projectManager = projectManager;
      _uiConfigurationEventGroup = uiConfigurationEventGroup;
      _projectEventGroup = projectEventGroup;
      _onPopOut = OnPopOut;

      // Read once here so rotation follows the current mode before the first
      // kRotationIn90StepsEvent arrives.
      RotationIn90Steps = uiConfigurationEventGroup.RotateImageIn90StepsEvent.Data;

      // hide controls until we receive an image
      ShowContent = false;

      _mapRotationEvent = mapEventGroup.MapRotationAngle;
      // The constructor must run on the UI thread, because this dispatcher is where every data
      // event handler runs.
      _uiDispatcher = Dispatcher.CurrentDispatcher;
      var dispatcher = new DataEventDispatcher(this, _uiDispatcher, DispatcherPriority.Normal);

      _mapRotationEvent.Subscribe(dispatcher, (int)EventIds.kRotationEvent);
      _uiConfigurationEventGroup.RotateImageIn90StepsEvent.Subscribe(dispatcher, (int)EventIds.kRotationIn90StepsEvent);
      _uiConfigurationEventGroup.WorkflowSplit.Subscribe(dispatcher, (int)EventIds.kWorkflowWidth);

      _uiConfigurationEventGroup.AltitudeUnitDataEvent.Subscribe(dispatcher, (int)EventIds.kAltitudeUnit);
      _uiConfigurationEventGroup.SpeedUnitDataEvent.Subscribe(dispatcher, (int)EventIds.kSpeedUnit);
      // Current units are copied after subscribing so the first Altitude and Speed texts use them
      // without waiting for an event.
      _altitudeUnit = (DistanceUnit)_uiConfigurationEventGroup.AltitudeUnitDataEvent.Data;
      _speedUnit = (SpeedUnit)_uiConfigurationEventGroup.SpeedUnitDataEvent.Data;

      _projectEventGroup.IsPathsAnalyzed.Subscribe(dispatcher, (int)EventIds.kImagesAnalyzed);

      // Fixed for the lifetime of this view model; EnableAdjustments has no setter.
      EnableAdjustments = licenseToProcess;
    }

    // check for compounded left/right image path syntax
    private bool IsCompoundImagePath(string path, out string masterPath, out string slavePath)
    {
      // The engine's out values are used as they come for a compound path.
      if (ImageEngine.Contract.EntryPoint.IsCompoundImagePath(path, out masterPath, out slavePath))
        return true;

      // not a compounded path
      masterPath = path;
      // For a plain path the whole path becomes masterPath, and slavePath keeps whatever the
      // engine call assigned.
      return false;
    }

    // update on item changed
    private void OnImageDataChanged(ImageData imageData, PropertyChangedEventArgs args)
    {
      // check image
      if (imageData != _image)
        return;

      // Change events from images other than the current one were already dropped above, so these
      // names refer to _image only.
      NotifyOfPropertyChange("IsDuplicate");
      // The duplicates panel changes DuplicateState, which these two boxes show.
      NotifyOfPropertyChange("DuplicateIncluded");
      NotifyOfPropertyChange("DuplicateExcluded");
      NotifyOfPropertyChange("IsExcluded");
      NotifyOfPropertyChange("InROIText");
      NotifyOfPropertyChange("Notes");
      NotifyOfPropertyChange("Tags");
      NotifyOfPropertyChange("ProblemTags");
      NotifyOfPropertyChange("AnyIssues");

      // project has been modified
      _projectManager.DirtyFlag = true;

      // if paths changed between raw and pc
      if (args.PropertyName == "LastPreviewSetId")
      {
        // Posted with BeginInvoke, so the path reload runs after the current change handler
        // returns rather than inside it.
        _uiDispatcher.BeginInvoke((Action) delegate { OnUpdatePaths(); });
      }
    }

    // called when the tab view is closed
    public void OnClose()
    {
      // _image is kept, but with _loggedImage null, OnUpdatePaths returns at once and the Image
      // setter no longer skips the same image, so selecting it again reloads the preview.
      _loggedImage = null;
      ImageSource = null;
    }

    // called by workflow width splitter
    public void OnUpdatePaths()
    {
      // _loggedImage is set together with _image in the Image setter, so past this check _image is
      // used without a null test.
      if (_loggedImage == null)
        return;

      // original image paths
      string pathLeftRaw;
      string pathRightRaw;
      // For a compound raw path the two halves fill the left and right fields; otherwise the full
      // path goes to the left side.
      IsCompoundImage = IsCompoundImagePath(_loggedImage?.RawFilePath, out pathLeftRaw, out pathRightRaw);

      ImagePathLeftFull = pathLeftRaw;
      ImagePathLeft = GetShortPath(pathLeftRaw);
      ImagePathRightFull = pathRightRaw;
      ImagePathRight = GetShortPath(pathRightRaw);
      // The OK flags are plain file existence checks taken now; they are not refreshed if files
      // appear or vanish later.
      ImagePathLeftOK = File.Exists(ImagePathLeftFull);
      ImagePathRightOK = File.Exists(ImagePathRightFull);

      string previewPath = _image.GetPreviewPath(true);

      // _uriSource and ImageSource are rebuilt only when the preview file exists. Otherwise both
      // stay cleared.
      _uriSource = null;
      ImageSource = null;
      // ImageSource is an auto property with no notification of its own, so raising it here makes
      // the view drop the old bitmap even when no new preview loads.
      NotifyOfPropertyChange("ImageSource");
      if (File.Exists(previewPath))
      {
        try
        {
          _uriSource = new Uri(previewPath);
          ImageSource = new BitmapImage();
          ImageSource.BeginInit();
          // OnLoad decodes the whole file during EndInit, so the file is not held open afterwards,
          // and IgnoreImageCache makes a preview rewritten at the same path load again instead of
          // coming from the cache.
          ImageSource.CacheOption = BitmapCacheOption.OnLoad;
          ImageSource.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
          ImageSource.UriSource = _uriSource;
          ImageSource.EndInit();
          // UpdateRotation does nothing while ImageSource is null, so it has to run after the
          // bitmap exists.
          UpdateRotation();
          NotifyOfPropertyChange("ImageSource");
          // Reads the decoded pixels to compute ExposureDeviationText for the preview just loaded.
          Test(ImageSource);
        }
        catch (Exception e)
        {
          // Any load failure leaves the preview empty and is only logged; the processed paths
          // below are still resolved.
          Logger.LogWarning($"ImageInfo: Unable to load preview. {e.Message}");
          ImageSource = null;
        }
      }

      // validate new paths
      string leftRawPath = "";
      string rightRawPath = "";
      // Processed paths come from the project's PathAnalyzer by image id, separate from the raw
      // paths taken from the logged image.
      leftRawPath = _projectManager.PathAnalyzer.PathToLeftRawFile(_image.UniqueID);
      rightRawPath = _projectManager.PathAnalyzer.PathToRightRawFile(_image.UniqueID);
      
      ImagePathLeftPCFull = leftRawPath;
      ImagePathLeftPC = GetShortPath(leftRawPath);
      ImagePathRightPCFull = rightRawPath;
      ImagePathRightPC = GetShortPath(rightRawPath);
      ImagePathLeftPCOK = File.Exists(ImagePathLeftPCFull);
      ImagePathRightPCOK = File.Exists(ImagePathRightPCFull);
    }

    public string ExposureDeviationText { get; private set; } // test value

    private void Test(BitmapImage imageSource)
    {
      // Bytes per row from the pixel format, e.g. 1000 pixels at 24 bits per pixel give 3000
      // bytes; the buffer holds every row.
      int stride = imageSource.PixelWidth * imageSource.Format.BitsPerPixel / 8;
      var data = new byte[imageSource.PixelHeight * stride];
      try
      {
        // Copies the whole bitmap; a failure is caught below and ExposureDeviationText keeps its
        // previous value.
        imageSource.CopyPixels(data, stride, 0);
        // The displayed text is the deviation in EV stops, with one decimal place.
        double f = (double)GetExposureDeviation(data, imageSource.PixelWidth, imageSource.PixelHeight);
        // Format "0.#" drops a trailing zero, e.g. 0.384 shows as "0.4" and 1.0 as "1".
        ExposureDeviationText = f.ToString("0.#");
        NotifyOfPropertyChange("ExposureDeviationText");
      }
      catch (Exception)
      {
        Logger.LogDebug("Unable to read preview data");
      }
    }

    /// <summary>
    /// Calculate value of image exposure deviation
    ///  via stop of EV (exposure value).
    /// </summary>
    public float GetExposureDeviation(byte[] data, int width, int height)
    {
      // brightness distribution
      float[] bins = new float[256];
      // center focusing weight for x axis
      float[] wx = new float[width];
      // The weight is 1 - ((cos(2πi/width)/2 + 1/2)^3): 0 at column 0, 1 at the middle column, so
      // pixels near the left and right borders count less than the centre.
      for (int i = 0; i < width; ++i) wx[i] = 1 - (float)Math.Pow(Math.Cos((float)i / width * 2 * (float)Math.PI) * 0.5 + 0.5, 3);
      
      for (int j=0; j < height; ++j)
      {
        // Rows are read as packed 3 bytes per pixel with no padding, starting at row * width * 3.
        int p=j*width*3; // rgb
        // center focusing weight for y axis
        float wy = 1 - (float)Math.Pow(Math.Cos((float)j / height * 2 * (float)Math.PI) * 0.5 + 0.5, 3);
        for (int i = 0; i < width; ++i)
        {
          // Rec. 601 luma from the three bytes in order; the weights sum to 1, so the result stays
          // within 0 to 255 apart from float rounding, which the clamp below covers.
          int l = (int)(data[p++]*0.299f + data[p++]*0.587f + data[p++]*0.114f);
          // Each pixel adds its combined x and y weight to its brightness bin, so bins hold
          // weighted counts.
          bins[l > 255 ? 255 : l] += wx[i] * wy;
        }
      }
      // sum of total weight
      float wsum = 0;
      // sum of total weighted brightness
      float all = 0;
      for (int l = 0; l <= 255; ++l)
      {
        all += bins[l] * (float)l;
        wsum += bins[l];
      }
      // With no weight at all, e.g. an empty image or a 1x1 image whose only weights are 0, the
      // result is 0. Worked case: a weighted mean of 127.5 gives (0.5^1.8 * 255 + 0.5) / 45.9 ≈
      // 1.607, log2 ≈ 0.684, minus 0.3 ≈ 0.38.
      if (wsum == 0)
      {
        return 0;
      }
      // mean of brightness
      float actual = all / wsum;
      // mean of target brightness 46
      float target = 45.9f;
      // return stop of EV deviation
      // 0: normal exposure; +1: +1EV; -1: -1EV
      return (float)(Math.Log(((float)Math.Pow(actual / 255, 1.80f) * 255 + 0.5f) / target) / Math.Log(2)) - 0.3f;
    }

    // notify values that changed when paths are different
    public void NotifyPropertyChanges()
    {
      // Only the path fields that change with splitter width or path analysis are re-raised; the
      // raw-path OK flags and labels L and R are left out.
      NotifyOfPropertyChange("ImagePathLeft");
      NotifyOfPropertyChange("ImagePathLeftPC");
      NotifyOfPropertyChange("ImagePathLeftPCFull");
      NotifyOfPropertyChange("ImagePathRight");
      NotifyOfPropertyChange("ImagePathRightPC");
      NotifyOfPropertyChange("ImagePathRightPCFull");
      NotifyOfPropertyChange("ImagePathLeftPCOK");
      NotifyOfPropertyChange("ImagePathRightPCOK");
      NotifyOfPropertyChange("PathLabelPCL");
      NotifyOfPropertyChange("PathLabelPCR");
    }

    // notify values that changed when metadata are updated
    public void NotifyMetadataPropertyChanges()
    {
      // Camera metadata is read from Image on every get, so raising these names is enough to
      // refresh them.
      NotifyOfPropertyChange("ISOText");
      NotifyOfPropertyChange("ApertureText");
      NotifyOfPropertyChange("ShutterSpeedText");
      NotifyOfPropertyChange("LensModel");
      NotifyOfPropertyChange("CamFirmwareVersion");
      NotifyOfPropertyChange("RotationInMetadata");
      NotifyOfPropertyChange("RightRotationInMetadata");
      NotifyOfPropertyChange("CameraSerialNumber");
    }

    /// <summary>
    /// Re-raises the line info and orientation names only; it reads no new data.
    /// </summary>
    public void UpdateOrientation()
    {
      NotifyOfPropertyChange("ImageInfo");
      NotifyOfPropertyChange("GeographicalName");
      NotifyOfPropertyChange("PhysicalName");
    }

    /// <summary>
    /// Raises the GSD and edge text names without rebuilding the edge texts; UpdateEdgeTexts is
    /// what recomputes the stored edge strings.
    /// </summary>
    public void NotifyGSDPropertyChanges()
    {
      NotifyOfPropertyChange("GsdFromCamera");
      NotifyOfPropertyChange("GsdFromFootprint");
      NotifyOfPropertyChange("TopEdgeText");
      NotifyOfPropertyChange("BottomEdgeText");
      NotifyOfPropertyChange("LeftEdgeText");
      NotifyOfPropertyChange("RightEdgeText");
    }

    // shorten the path by removing central chunk
    private string GetShortPath(string path)
    {
      // Null, empty and paths of up to 45 characters come back unchanged without reading the
      // splitter width.
      if (path == null || path == "" || path.Length <= 45)
        return path;

      // maximum length of path changes depending on splitter width, use margin of 100 and
      // 6.3 as average character width in pixels of path-related controls. will probably
      // need to adjust this if we switch to a proportional font or a different theme
      double splitter = _uiConfigurationEventGroup.WorkflowSplit.Data;
      // A narrower splitter is treated as 400, which sets the smallest length limit.
      if (splitter < 400)
        splitter = 400;

      try
      {
        // At 400 the limit is round(300 / 6.3) = 48 and crop is 24 - 3 = 21; at 700 the limit is
        // 95 and crop is 44.
        int maxLength = Convert.ToInt32(Math.Round((splitter - 100) / 6.3));
        int crop = maxLength / 2 - 3;

        // Keeps the first crop characters, "..." and the last crop - 3; at the 48 limit a
        // 60-character path becomes 21 + 3 + 18 = 42 characters, while paths of 46 or 47
        // characters stay as they are.
        return path.Length >= maxLength ? $"{path.Substring(0, crop)}...{path.Substring(path.Length - crop + 3, crop - 3)}" : path;
      }
      catch (Exception e)
      {
        Logger.LogWarning($"ImageInfo could not get path {e.Message}");
      }

      return path;
    }

    // update textbox binding on pressing enter - Ref: https://github.com/Xavalon/XamlBehaviors/issues/26
    public void TextBoxEnterUpdate(ActionExecutionContext context)
    {
      // The KeyEventArgs is taken from the Caliburn action context; a source that is not a TextBox
      // ends the call.
      var eventArgs = context.EventArgs as KeyEventArgs;
      var sourceTextBox = context.Source as TextBox;

      if (sourceTextBox == null)
        return;

      // update the binding source on enter key
      if (eventArgs.Key == Key.Enter)
      {
        // Only the Text binding is pushed, so the source sees the typed value on Enter.
        DependencyProperty boundProperty = TextBox.TextProperty;
        BindingExpression bindingExpression = sourceTextBox.GetBindingExpression(boundProperty);
        if (bindingExpression != null)
        {
          bindingExpression.UpdateSource();
          Keyboard.ClearFocus();
        }

        // if any items are focusable/clickable as you go up the tree then focus on that
        for (DependencyObject parent = (DependencyObject)sourceTextBox.Parent; parent != null; parent = VisualTreeHelper.GetParent(parent))
        {
          // The walk starts at the logical parent and then climbs the visual tree, and focus moves
          // to the first focusable ancestor, taking it off the text box.
          var receiver = parent as UIElement;
          if ((receiver != null) && receiver.Focusable)
          {
            receiver.Focus();
            break;
          }
        }
      }
    }
    #endregion

    #region data handling
    // update on item selected
    public ImageData Image
    {
      // Keeps the last non-null image, so clearing the selection hides the image but leaves the
      // old data in place.
      get => _image;

      set
      {
        // Null only hides the image area; _image, the handlers and every text stay as they were.
        if (value == null)
        {
          ShowImage = false;
          return;
        }

        // Selecting an image whose preview path matches the loaded one skips all reloading, and
        // this visibility flag is the only thing that changes.
        ShowImage = true;

        // check if the image has changed and only update anything if yes
        if (_loggedImage != null && _loggedImage.PreviewPath == value.LoggedImage.PreviewPath)
          return;

        // remove handler from old image
        if (_image != null)
          _image.OnImageDataChanged -= OnImageDataChanged;

        // update pointer to new image and add callback handler
        Set(ref _image, value, "Image");
        // Set raises "Image" before _loggedImage is replaced, so a handler that reads the other
        // properties during that notification still sees the previous logged image.
        _loggedImage = _image.LoggedImage;

        if (_image != null)
          _image.OnImageDataChanged += OnImageDataChanged;

        // Paths and edge texts must be filled before the bulk notification so the view reads the
        // new values; ShowContent turns on last.
        OnUpdatePaths();
        UpdateEdgeTexts();
        NotifyAllOfPropertyChanges();
        NotifyMetadataPropertyChanges();
        ShowContent = true;
      }
    }

    // notify all changed
    private void NotifyAllOfPropertyChanges()
    {
      // Every computed and path property is raised here; a new bound property needs its name added
      // to this list to refresh on image change.
      NotifyOfPropertyChange("ImageInfo");
      NotifyOfPropertyChange("GeographicalName");
      NotifyOfPropertyChange("PhysicalName");
      NotifyOfPropertyChange("ImageId");
      NotifyOfPropertyChange("CameraModel");
      NotifyOfPropertyChange("Pitch");
      NotifyOfPropertyChange("Roll");
      NotifyOfPropertyChange("Yaw");
      NotifyOfPropertyChange("Altitude");
      NotifyOfPropertyChange("GsdFromCamera");
      NotifyOfPropertyChange("GsdFromFootprint");
      NotifyOfPropertyChange("TopEdgeText");
      NotifyOfPropertyChange("BottomEdgeText");
      NotifyOfPropertyChange("LeftEdgeText");
      NotifyOfPropertyChange("RightEdgeText");
      NotifyOfPropertyChange("ImageCollectionId");
      NotifyOfPropertyChange("Time");
      NotifyOfPropertyChange("EventId");
      NotifyOfPropertyChange("State");
      NotifyOfPropertyChange("IsStateGood");
      NotifyOfPropertyChange("InROIText");
      NotifyOfPropertyChange("IsCompoundImage");
      NotifyOfPropertyChange("ImagePathLeft");
      NotifyOfPropertyChange("ImagePathLeftFull");
      NotifyOfPropertyChange("ImagePathRight");
      NotifyOfPropertyChange("ImagePathRightFull");
      NotifyOfPropertyChange("ImagePathLeftOK");
      NotifyOfPropertyChange("ImagePathRightOK");
      NotifyOfPropertyChange("ImagePathLeftPC");
      NotifyOfPropertyChange("ImagePathLeftPCFull");
      NotifyOfPropertyChange("ImagePathRightPC");
      NotifyOfPropertyChange("ImagePathRightPCFull");
      NotifyOfPropertyChange("ImagePathLeftPCOK");
      NotifyOfPropertyChange("ImagePathRightPCOK");
      NotifyOfPropertyChange("PathLabelL");
      NotifyOfPropertyChange("PathLabelR");
      NotifyOfPropertyChange("PathLabelPCL");
      NotifyOfPropertyChange("PathLabelPCR");
      NotifyOfPropertyChange("IsDuplicate");
      NotifyOfPropertyChange("DuplicateIncluded");
      NotifyOfPropertyChange("DuplicateExcluded");
      NotifyOfPropertyChange("IsExcluded");
      NotifyOfPropertyChange("Notes");
      NotifyOfPropertyChange("Tags");
      NotifyOfPropertyChange("ProblemTags");
      NotifyOfPropertyChange("AnyIssues");
      NotifyOfPropertyChange("IsPositionOK");
      NotifyOfPropertyChange("IsRequiredPositionOK");
      NotifyOfPropertyChange("IsPositionApproved");
      NotifyOfPropertyChange("ImageSunAngle");
      NotifyOfPropertyChange("Speed");
    }

    public string InformationText
    {
      get => _informationText;
      set
      {
        // ShowText follows the text: it is turned off only for exactly "", and any other value
        // turns it on.
        Set(ref _informationText, value, "InformationText");
        if (_informationText != "")
          ShowText = true;
        else
          ShowText = false;
      }
    }

    /// <summary>
    /// False from construction until the first non-null image is set.
    /// </summary>
    public bool ShowContent
    {
      get => _showContent;
      set => Set(ref _showContent, value, "ShowContent");
    }

    public bool ShowImage
    {
      get => _showImage;
      set => Set(ref _showImage, value, "ShowImage");
    }

    public bool ShowText
    {
      get => _showText;
      set => Set(ref _showText, value, "ShowText");
    }

    // paths for image display
    public BitmapImage ImageSource { get; set; }

    public string ImageInfo => $"Line: {_loggedImage?.LineNum}.{_loggedImage?.NumInLine}.{_loggedImage?.CameraConfiguration.Name}";

    /// <summary>
    /// Empty when no image is set or the image has no geographical orientation.
    /// </summary>
    public string GeographicalName => Image != null ? Image.GetGeographicalOrientation() ?? "" : "";

    public string PhysicalName => Image != null ? _loggedImage?.CameraConfiguration.Name ?? "" : "";

    public string ImageId => _loggedImage?.ImageID.ToString();

    public string CameraModel => _loggedImage?.CameraModel;

    /// <summary>
    /// Pitch, Roll and Yaw are rounded to one decimal with a degree sign, or empty when the logged
    /// image has no position.
    /// </summary>
    public string Pitch => _loggedImage?.Position != null ? $"{Math.Round(_loggedImage.Position.Pitch, 1)}°" : "";

    public string Roll => _loggedImage?.Position != null ? $"{Math.Round(_loggedImage.Position.Roll, 1)}°" : "";

    public string Yaw => _loggedImage?.Position != null ? $"{Math.Round(_loggedImage.Position.Yaw, 1)}°" : "";

    public string Altitude
    {
      get
      {
        if (_loggedImage?.Position != null)
        {
          // Rounded to whole units before conversion and again after, e.g. 1234.6 becomes 1235 and
          // is then converted to the UI unit.
          double altitude = Math.Round(_loggedImage.Position.Altitude);
          return $"{Math.Round(StandardToUiUnitConverter.GetDistance(altitude, _altitudeUnit))} {StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit)}";
        }

        return "";
      }
    }

    /// <summary>
    /// Both GSD properties are computed on every read from the current image and altitude unit.
    /// </summary>
    public string GsdFromCamera => GetGsdText(GsdCalculationSource.Camera);

    public string GsdFromFootprint => GetGsdText(GsdCalculationSource.Footprint);

    /// <summary>
    /// Returns an empty string for no image or for a source that is neither Camera nor Footprint.
    /// </summary>
    private string GetGsdText(GsdCalculationSource gsdSource, int digits = 1)
    {
      if (_image == null)
      {
        return "";
      }

      // Centimeter unless altitude is shown in feet, in which case GSD switches to inches.
      DistanceUnit uiUnit = DistanceUnit.Centimeter;
      string uiUnitText = " " + StandardToUiUnitConverter.GetDistanceUnitText(DistanceUnit.Centimeter);
      if (_altitudeUnit == DistanceUnit.Foot)
      {
        uiUnit = DistanceUnit.Inch;
        uiUnitText = " " + StandardToUiUnitConverter.GetDistanceUnitText(DistanceUnit.Inch);
      }

      // The camera value is always converted through meters, even when the UI unit is centimeter.
      if (gsdSource == GsdCalculationSource.Camera)
      {
        // from camera is in centimeter

        string mergedString = System.Math.Round(StandardToUiUnitConverter.GetDistance(StandardToUiUnitConverter.GetDistanceInMeter(_image.GsdFromCamera, DistanceUnit.Centimeter), uiUnit), digits).ToString() + uiUnitText;
        return mergedString;
      }

      if (gsdSource == GsdCalculationSource.Footprint)
      {
        string footprintStr = "";

        // The footprint value is used as centimeters directly when the UI unit is centimeter, so
        // no conversion happens in that case.
        if (uiUnit == DistanceUnit.Centimeter)
        {
          footprintStr = System.Math.Round(_image.GsdFromFootprint, digits).ToString() + uiUnitText;
        }
        else
        {
          footprintStr = System.Math.Round(StandardToUiUnitConverter.GetDistance(
              StandardToUiUnitConverter.GetDistanceInMeter(_image.GsdFromFootprint, DistanceUnit.Centimeter), uiUnit), digits).ToString() + uiUnitText;
        }

        // show left and right gsd
        if (IsCompoundImage && DebugMode)
        {
          // Per-side values are added only for compound images while debug mode is on, e.g. "2.1
          // cm (L: 2.0 cm  R: 2.2 cm)".
          string leftStr = "";
          string rightStr = "";

          // if the input width is centimeter
          if (uiUnit == DistanceUnit.Centimeter)
          {
            leftStr = Math.Round(_image.LeftImgGsdFromFootprint, digits).ToString() + uiUnitText;
            rightStr = Math.Round(_image.RightImgGsdFromFootprint, digits).ToString() + uiUnitText;

            footprintStr += $" (L: {leftStr}  R: {rightStr})";
          }
          else // convert from centimeter
          {
            double leftWidth = StandardToUiUnitConverter.GetDistanceInMeter(_image.LeftImgGsdFromFootprint, DistanceUnit.Centimeter);
            double rightWidth = StandardToUiUnitConverter.GetDistanceInMeter(_image.RightImgGsdFromFootprint, DistanceUnit.Centimeter);
            leftStr = Math.Round(StandardToUiUnitConverter.GetDistance(leftWidth, uiUnit), digits).ToString() + uiUnitText;
            rightStr = Math.Round(StandardToUiUnitConverter.GetDistance(rightWidth, uiUnit), digits).ToString() + uiUnitText;

            footprintStr += $" (L: {leftStr}  R: {rightStr})";
          }
        }

        return footprintStr;
      }

      return "";
    }

    /// <summary>
    /// The four edge properties compute text on read; UpdateEdgeTexts copies them into the stored
    /// Top, Right, Bottom and Left texts.
    /// </summary>
    public string FootprintLengthForEdgeA => GetFootprintEdgeLengthText(FootprintEdge.A);

    public string FootprintLengthForEdgeB => GetFootprintEdgeLengthText(FootprintEdge.B);

    public string FootprintLengthForEdgeC => GetFootprintEdgeLengthText(FootprintEdge.C);

    public string FootprintLengthForEdgeD => GetFootprintEdgeLengthText(FootprintEdge.D);

    // Returns the length of the footprint edge distance
    private string GetFootprintEdgeLengthText(FootprintEdge edge, int digits = 1)
    {
      // The unit label is meter or foot and follows the altitude unit; the numbers come from
      // GetDistance with the same unit.
      if (_image == null)
      {
        return "";
      }

      // by default footprint length is shown at meter
      string unit = " " + StandardToUiUnitConverter.GetDistanceUnitText(DistanceUnit.Meter);
      if (_altitudeUnit == DistanceUnit.Foot)
      {
        unit = " " + StandardToUiUnitConverter.GetDistanceUnitText(DistanceUnit.Foot);
      }

      // left and right edge length for compound image
      string edgeType = edge.ToString().ToLower();

      // Compound images show both sides; a missing side or a zero length shows the edge letter
      // instead of a number, e.g. "L: a R: 12.3 m".
      if (IsCompoundImage)
      {
        double leftEdgeLength = 0;
        double rightEdgeLength = 0;

        if (edgeType == "a")
        {
          leftEdgeLength = _image.LeftImgFootprintEdges != null ? _image.LeftImgFootprintEdges.A : 0.0;
          rightEdgeLength = _image.RightImgFootprintEdges != null ? _image.RightImgFootprintEdges.A : 0.0;
        }
        else if (edgeType == "b")
        {
          leftEdgeLength = _image.LeftImgFootprintEdges != null ? _image.LeftImgFootprintEdges.B : 0.0;
          rightEdgeLength = _image.RightImgFootprintEdges != null ? _image.RightImgFootprintEdges.B : 0.0;
        }
        else if (edgeType == "c")
        {
          leftEdgeLength = _image.LeftImgFootprintEdges != null ? _image.LeftImgFootprintEdges.C : 0.0;
          rightEdgeLength = _image.RightImgFootprintEdges != null ? _image.RightImgFootprintEdges.C : 0.0;
        }
        else if (edgeType == "d")
        {
          leftEdgeLength = _image.LeftImgFootprintEdges != null ? _image.LeftImgFootprintEdges.D : 0.0;
          rightEdgeLength = _image.RightImgFootprintEdges != null ? _image.RightImgFootprintEdges.D : 0.0;
        }

        // A zero length is treated as having no value and shows the lowercase edge letter.
        string leftEdgeTxt = leftEdgeLength != 0.0 ? System.Math.Round(StandardToUiUnitConverter.GetDistance(leftEdgeLength, _altitudeUnit), digits).ToString() + unit : edgeType;
        string rightEdgeTxt = rightEdgeLength != 0.0 ? System.Math.Round(StandardToUiUnitConverter.GetDistance(rightEdgeLength, _altitudeUnit), digits).ToString() + unit : edgeType;
        string edgeTxt = "L: " + leftEdgeTxt + " R: " + rightEdgeTxt;

        return edgeTxt;
      }

      // For a single image a zero edge still shows a number such as "0 m"; only missing
      // FootprintEdges shows the letter.
      double edgeLength = 0.0;

      if (edgeType == "a")
      {
        edgeLength = _image.FootprintEdges != null ? _image.FootprintEdges.A : 0.0;
      }
      else if (edgeType == "b")
      {
        edgeLength = _image.FootprintEdges != null ? _image.FootprintEdges.B : 0.0;
      }
      else if (edgeType == "c")
      {
        edgeLength = _image.FootprintEdges != null ? _image.FootprintEdges.C : 0.0;
      }
      else if (edgeType == "d")
      {
        edgeLength = _image.FootprintEdges != null ? _image.FootprintEdges.D : 0.0;
      }

      // Checked after the lookup, so a missing edge set returns the edge letter and edgeLength is
      // not used.
      if (_image.FootprintEdges == null)
      {
        return edgeType;
      }

      return System.Math.Round(StandardToUiUnitConverter.GetDistance(edgeLength, _altitudeUnit), digits).ToString() + unit;
    }

    // Footprint edges
    public string TopEdgeText { get => _topEdgeText; private set => Set(ref _topEdgeText, value, "TopEdgeText"); }

    /// <summary>
    /// Each edge setter goes through Set and raises its own name, so UpdateEdgeTexts pushes changes
    /// to the view.
    /// </summary>
    public string RightEdgeText { get => _rightEdgeText; private set => Set(ref _rightEdgeText, value, "RightEdgeText"); }

    public string BottomEdgeText { get => _bottomEdgeText; private set => Set(ref _bottomEdgeText, value, "BottomEdgeText"); }

    public string LeftEdgeText { get => _leftEdgeText; private set => Set(ref _leftEdgeText, value, "LeftEdgeText"); }
    /// <summary>
    /// Holders for the four edge texts, filled by UpdateEdgeTexts.
    /// </summary>
    protected string _topEdgeText, _rightEdgeText, _bottomEdgeText, _leftEdgeText;
    /// <summary>
    /// Only when true does UpdateEdgeTexts write its orientation log line.
    /// </summary>
    protected bool _debugEdgeText;

    // update edge length texts
    private void UpdateEdgeTexts()
    {
      // Called from the Image setter and from every ImageRotationAngle change, so edge texts track
      // the current image and rotation.
      if (_image == null)
        return;

      // Read for the log line only; the edge assignment below does not use them.
      var captureVector = _image.CaptureVector;
      bool _isObliqueSwapped = _image.Parent.IsObliqueSwapped;
      // logging for image rotation
      if (_debugEdgeText)
      {
        string log = $"\tImg: {_image.NiceName}  isObliqueSwapped: {_isObliqueSwapped}  CaptureVector: {captureVector}  ";
        log += $"Config.Orientation: {_image.Configuration.Orientation}  ";

        // normalize the rotation angle value from 0 to 359
        double ImageRotationAngleTemp = ((ImageRotationAngle % 360) + 360) % 360;
        // The normalisation maps negatives into 0 to 360, e.g. -30 gives ((-30 % 360) + 360) % 360
        // = 330, which falls in the 270 band.
        if (ImageRotationAngleTemp >= 0 && ImageRotationAngleTemp < 90)
        {
          log += $"RotationAngle: {ImageRotationAngleTemp} -> no rotation";
        }
        else if (ImageRotationAngleTemp >= 90 && ImageRotationAngleTemp < 180)
        {
          log += $"RotationAngle: {ImageRotationAngleTemp} -> 90 degrees clockwise";
        }
        else if (ImageRotationAngleTemp >= 180 && ImageRotationAngleTemp < 270)
        {
          log += $"RotationAngle: {ImageRotationAngleTemp} -> 180 degrees";
        }
        else if (ImageRotationAngleTemp >= 270 && ImageRotationAngleTemp < 360)
        {
          log += $"RotationAngle: {ImageRotationAngleTemp} -> 270 degrees";
        }

        Logger.LogDebug(log);
      }

      // updated Texts will be sent to UI by NotifyOfPropertyChange(EdgeText)
      TopEdgeText = FootprintLengthForEdgeA;
      // Edge A is top, B right, C bottom and D left, the same for any rotation angle.
      RightEdgeText = FootprintLengthForEdgeB;
      BottomEdgeText = FootprintLengthForEdgeC;
      LeftEdgeText = FootprintLengthForEdgeD;
    }

    /// <summary>
    /// Set in OnUpdatePaths from the raw path syntax; the path labels, GSD detail, edge texts and
    /// popup menu choice all depend on it.
    /// </summary>
    public bool IsCompoundImage { get; private set; }

    public string ImagePathLeft { get; private set; }

    public string ImagePathLeftFull { get; private set; }

    public string ImagePathRight { get; private set; }

    public string ImagePathRightFull { get; private set; }

    public bool ImagePathLeftOK { get; private set; }

    public bool ImagePathRightOK { get; private set; }

    public string ImagePathLeftPC { get; private set; }

    public string ImagePathLeftPCFull { get; private set; }

    public string ImagePathRightPC { get; private set; }

    public string ImagePathRightPCFull { get; private set; }

    public bool ImagePathLeftPCOK { get; private set; }

    public bool ImagePathRightPCOK { get; private set; }

    /// <summary>
    /// False when no logged image is set.
    /// </summary>
    public bool IsStateGood => _loggedImage != null && _loggedImage.State == BasicLogLineParser.LoggedImageState.Good;

    public string Speed
    {
      get
      {
        // A null or zero ground speed shows "N/A".
        if (_loggedImage?.GroundSpeed != null && _loggedImage.GroundSpeed != 0.0)
        {
          // image ground speed is in knots by default
          double speedInMeterPerSecond = StandardToUiUnitConverter.GetSpeedInMeterPerSecond(_loggedImage.GroundSpeed, SpeedUnit.Knots);
          var estSpeed = _loggedImage.GsEst ? "(estimated)" : "";
          // Converted from knots to m/s and then to the UI unit, with no decimals, and
          // "(estimated)" appended when GsEst is set.
          return $"{StandardToUiUnitConverter.GetSpeedInUnit(speedInMeterPerSecond, _speedUnit):F0} {StandardToUiUnitConverter.GetSpeedUnitText(_speedUnit)} {estSpeed}";
        }

        return "N/A";
      }
    }

    /// <summary>
    /// Sun angle is rounded to one decimal with a degree sign.
    /// </summary>
    public string ImageSunAngle => Image != null ? $"{Math.Round(Image.SunAngleData, 1)}°" : "";

    public bool IsDuplicate => _image != null && _image.IsDuplicate;

    public bool IsDuplicateInWorkingSet => _image != null && _image.IsDuplicateInWorkingSet;

    public bool DuplicateExcluded
    {
      // DuplicateState is -1 for excluded, 1 for included and 0 for neither, so the two checkboxes
      // can never both be on.
      get => _image != null && _image.DuplicateState == -1;
      set
      {
        if (_image != null)
        {
          // Clearing either box sets 0, which clears both; setting one replaces the other's value,
          // so both names are raised.
          _image.DuplicateState = value ? -1 : 0;
          NotifyOfPropertyChange("DuplicateIncluded");
          NotifyOfPropertyChange("DuplicateExcluded");
        }
      }
    }

    public bool DuplicateIncluded
    {
      get => _image != null && _image.DuplicateState == 1;
      set
      {
        if (_image != null)
        {
          // Mirrors DuplicateExcluded with 1 for included.
          _image.DuplicateState = value == true ? 1 : 0;
          NotifyOfPropertyChange("DuplicateIncluded");
          NotifyOfPropertyChange("DuplicateExcluded");
        }
      }
    }

    public bool IsPositionOK => _image != null && _image.IsPositionOK;

    public bool IsRequiredPositionOK => _image != null && _image.IsRequiredPositionOK;

    /// <summary>
    /// Writes straight through to the image and raises only its own name.
    /// </summary>
    public bool IsPositionApproved
    {
      get => _image != null && _image.IsPositionApproved;
      set
      {
        if (_image != null)
        {
          _image.IsPositionApproved = value;
          NotifyOfPropertyChange("IsPositionApproved");
        }
      }
    }

    public bool IsExcluded
    {
      // The setter raises nothing itself; the view picks up the new state when the image raises
      // its change event and OnImageDataChanged re-raises IsExcluded.
      get => _image != null && _image.IncludedState == FlightItem.IncludedType.Excluded;
      set
      {
        // Unchecking includes the image again (IncludedType has no undefined state for an image).
        if (_image != null)
          _image.IncludedState = value ? FlightItem.IncludedType.Excluded : FlightItem.IncludedType.Included;
      }
    }

    public string ImageCollectionId => _loggedImage?.ImageCollectionIndex.ToString();

    /// <summary>
    /// Day/month and GPS time with seconds truncated, e.g. day 5, month 7, 13:04 and 9.8 s give
    /// "05/07 13:04.09".
    /// </summary>
    public string Time => _loggedImage == null ? "Not available" : $"{_loggedImage?.Time.Day:D2}/{_loggedImage?.Time.Month:D2} {_loggedImage?.Time.GPSHours:D2}:{_loggedImage?.Time.GPSMinutes:D2}.{(int)_loggedImage.Time.GPSSeconds:D2}";

    public string EventId => _loggedImage?.EventId.ToString();

    public string State => _loggedImage?.State.ToString();

    /// <summary>
    /// "?" with no image, otherwise "Yes" or "No" for the region-of-interest flag.
    /// </summary>
    public string InROIText
    {
      get
      {
        if (_image == null)
          return "?";
        return !_image.IsInROI ? "No" : "Yes";
      }
    }

    public string Tags => _image != null ? _image.TagsAsText : "";

    public string ProblemTags => _image != null ? _image.ProblemTagsAsText : "";

    /// <summary>
    /// Writes straight to the image; OnImageDataChanged re-raises Notes and sets the project dirty
    /// flag when the image reports the change.
    /// </summary>
    public string Notes
    {
      get => _image != null ? _image.Notes : "";
      set
      {
        if (_image != null)
          _image.Notes = value;
      }
    }

    /// <summary>
    /// The right-side labels show "-" for non-compound images, where there is no right file.
    /// </summary>
    public string PathLabelL => IsCompoundImage ? "Image L:" : "Image:";

    public string PathLabelR => IsCompoundImage ? "Image R:" : "-";

    public string PathLabelPCL => IsCompoundImage ? "Image PC L:" : "Image PC:";

    public string PathLabelPCR => IsCompoundImage ? "Image PC R:" : "-";

    double _imageRotationAngle;
    public double ImageRotationAngle
    {
      get => _imageRotationAngle;
      set
      {
        // Every angle change rebuilds the edge texts, which also writes the debug log when
        // enabled.
        Set(ref _imageRotationAngle, value, "ImageRotationAngle");
        UpdateEdgeTexts();
      }
    }

    public bool IsLeftPathEmpty => ImagePathLeftPCFull != "";

    public bool IsRightPathEmpty => ImagePathRightPCFull != "";

    // image preview
    public string ISOText
    {
      get
      {
        if (Image == null)
          return "";
        int iso = Image.ISO;
        if (iso == 0)
          return "N/A";
        return $"{iso}";
      }
    }

    public string ApertureText
    {
      get
      {
        if (Image == null)
          return "";
        double aperture = Image.Aperture;
        if (double.IsNaN(aperture))
          return "N/A";
        return $"f/{aperture:0.0}";
      }
    }

    public string ShutterSpeedText
    {
      get
      {
        if (Image == null)
          return "";
        double shutterSpeed = Image.ShutterSpeed;
        if (double.IsNaN(shutterSpeed))
          return "N/A";
        return $"1/{1.0 / shutterSpeed:F0} s";
      }
    }

    public string LensModel
    {
      get
      {
        if (Image == null)
          return "";
        string lens = Image.Lens;
        if (String.IsNullOrEmpty(lens))
          return "N/A";
        return lens;
      }
    }

    public string CamFirmwareVersion
    {
      get
      {
        if (Image == null)
          return "";
        string firmware = Image.Firmware;
        if (String.IsNullOrEmpty(firmware))
          return "N/A";
        return firmware;
      }
    }

    public string RotationInMetadata
    {
      get
      {
        if (Image == null)
          return "";
        string rotation = Image.RotationInMetadata;
        if (String.IsNullOrEmpty(rotation))
          return "N/A";
        return rotation;
      }
    }

    public string RightRotationInMetadata
    {
      get
      {
        if (Image == null)
          return "";
        string rotation = Image.RightRotationInMetadata;
        if (String.IsNullOrEmpty(rotation))
          return "";
        return rotation;
      }
    }

    public string CameraSerialNumber
    {
      get
      {
        if (Image == null)
          return "";
        string cameraSerialNo = Image.CameraSerialNo;
        if (String.IsNullOrEmpty(cameraSerialNo))
          return "";
        return cameraSerialNo;
      }
    }

    /// <summary>
    /// Updated from the event group at construction and on kRotationIn90StepsEvent; read by
    /// UpdateRotation.
    /// </summary>
    public bool RotationIn90Steps { get; private set; }

    /// <summary>
    /// Taken from licenseToProcess at construction.
    /// </summary>
    public bool EnableAdjustments { get; }

    /// <summary>
    /// True for any non-empty problem tag text; with no image ProblemTags is "" and this is false.
    /// </summary>
    public bool AnyIssues => ProblemTags != "";

    /// <summary>
    /// Read live from the event group on each get, so the GSD text follows debug mode the next time
    /// GsdFromFootprint is raised.
    /// </summary>
    public bool DebugMode => _uiConfigurationEventGroup.IsDebugMode.Data;

    // image popup
    public void OnImagePopup(object sender)
    {
      // Needs an attached view, because the menus are resources found on it; with no view nothing
      // opens.
      var view = GetView() as FrameworkElement;
      if (view == null)
        return;

      ContextMenu contextMenu;
      // Compound images get the second menu, which offers separate left and right entries.
      if (IsCompoundImage)
        contextMenu = view.FindResource("ImagePopupMenu2") as ContextMenu;
      else
        contextMenu = view.FindResource("ImagePopupMenu") as ContextMenu;
      if (contextMenu != null)
      {
        contextMenu.Placement = PlacementMode.MousePoint;
        contextMenu.PlacementTarget = sender as UIElement;
        contextMenu.IsOpen = true;
      }
    }

    /// <summary>
    /// A double click does the same as the pop-out button.
    /// </summary>
    public void OnImageClick(object sender, MouseButtonEventArgs e)
    {
      if (e.ClickCount == 2)
        OnPopOutButton();
    }

    // event fired any time the image window needs to open
    public event Action<ImageData, string, Rotation, Window> OnOpenImageWindow;

    // path popup
    public void OnPathPopup(object sender)
    {
      var view = GetView() as FrameworkElement;
      if (view == null)
        return;

      ContextMenu contextMenu;
      // The sender must be a FrameworkElement; the element named ImagePathLeftPC gets the left
      // menu and any other sender gets the right one.
      if (((FrameworkElement) sender).Name == "ImagePathLeftPC")
        contextMenu = view.FindResource("PathPopupMenu") as ContextMenu;
      else
        contextMenu = view.FindResource("PathPopupMenu2") as ContextMenu;
      if (contextMenu != null)
      {
        contextMenu.Placement = PlacementMode.MousePoint;
        contextMenu.PlacementTarget = sender as UIElement;
        contextMenu.IsOpen = true;
      }
    }

    /// <summary>
    /// Copies the full raw path, not the shortened text shown in the view.
    /// </summary>
    public void OnCopyOriginalPathLeft()
    {
      System.Windows.Forms.Clipboard.SetText(ImagePathLeftFull);
    }

    public void OnShowOriginalInFolderLeft()
    {
      // Explorer's /select argument opens the folder with the file highlighted; a missing file
      // shows a message box instead.
      if(File.Exists(ImagePathLeftFull))
        Process.Start("explorer.exe", $"/select,\"{ImagePathLeftFull}\"");
      else
        P1WindowsFoundation.UiMessageBox.PopupMessage.Show(-1, "Show in Folder", $"The path to {ImagePathLeftFull} does not exist.", null, true);
    }

    public void OnCopyOriginalPathRight()
    {
      System.Windows.Forms.Clipboard.SetText(ImagePathRightFull);
    }

    public void OnShowOriginalInFolderRight()
    {
      if (File.Exists(ImagePathRightFull))
        Process.Start("explorer.exe", $"/select,\"{ImagePathRightFull}\"");
      else
        P1WindowsFoundation.UiMessageBox.PopupMessage.Show(-1, "Show in Folder", $"The path to {ImagePathRightFull} does not exist.", null, true);
    }

    public void OnCopyPathLeft(object sender, EventArgs args)
    {
      System.Windows.Forms.Clipboard.SetText(ImagePathLeftPCFull);
    }

    public void OnCopyPathRight(object sender, EventArgs args)
    {
      System.Windows.Forms.Clipboard.SetText(ImagePathRightPCFull);
    }

    /// <summary>
    /// Opens Explorer on the processed path without checking that it exists.
    /// </summary>
    public void OnShowInFolderLeft()
    {
      Process.Start("explorer.exe", $"/select,\"{ImagePathLeftPCFull}\"");
    }

    public void OnShowInFolderRight()
    {
      Process.Start("explorer.exe", $"/select,\"{ImagePathRightPCFull}\"");
    }

    public void OnOpenImage()
    {
      // Rotation comes from image yaw plus map rotation; the event is invoked directly, so a
      // subscriber must be attached before this runs.
      Rotation rotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, _loggedImage.Position.Yaw + _mapRotationEvent.Data);

      OnOpenImageWindow(_image, ImagePathLeftPCFull, rotation, null);
    }

    public void OnOpenImageLeft()
    {
      Rotation rotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, _loggedImage.Position.Yaw + _mapRotationEvent.Data);

      OnOpenImageWindow(_image, ImagePathLeftPCFull, rotation, null);
    }

    public void OnOpenImageRight()
    {
      Rotation rotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, _loggedImage.Position.Yaw + _mapRotationEvent.Data);

      OnOpenImageWindow(_image, ImagePathRightPCFull, rotation, null);
    }

    public void OnOpenImageCompound()
    {
      Rotation rotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, _loggedImage.Position.Yaw + _mapRotationEvent.Data);

      // Both processed paths joined with "|" form one compound path for the image window.
      var path = ImagePathLeftPCFull + "|" + ImagePathRightPCFull;

      OnOpenImageWindow(_image, path, rotation, null);
    }

    /// <summary>
    /// Does nothing when no pop-out callback was given to the constructor.
    /// </summary>
    public void OnPopOutButton()
    {
      _onPopOut?.Invoke();
    }

    // get rotated angle of the image
    private void UpdateRotation()
    {
      // Without a loaded preview the angle is left unchanged.
      if(ImageSource != null)
      {
        double angle = 0;

        if (RotationIn90Steps)
        {
          // In 90-degree mode the integer value of the Rotation that AddAngleToRotation returns is
          // multiplied by 90.
          angle = (int)_projectManager.AddAngleToRotation(Rotation.Rotate0, _loggedImage.Position.Yaw + _mapRotationEvent.Data) * 90.0;
        }
        else
        {
          // Free mode keeps the exact sum; C# % keeps the sign, so -30 stays -30 and 400 becomes
          // 40.
          angle = 0 + _loggedImage.Position.Yaw + _mapRotationEvent.Data;
          angle %= 360;
        }

        ImageRotationAngle = angle;
      }
    }

    /// <summary>
    /// Acts on the static queue, so it affects every instance; it calls Terminate(false) first and
    /// Terminate(true) afterwards only when waitCompleted is true.
    /// </summary>
    public static void Terminate(bool waitCompleted = true)
    {
      // terminate image jobs
      _jobQueueBitmap.Terminate(false);
      if (waitCompleted)
        _jobQueueBitmap.Terminate(true);
    }
    #endregion
  }
}
