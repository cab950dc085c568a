/*
 * Backs an image adjustment window for one raw image. It loads a ConvertConfig from the project's
 * ImageData, or from a sidecar file beside the image, or from the provider's default, builds the
 * settings panels, and keeps that config in step with the shared UiImageInspectorEventGroup
 * values. Widgets write event-group values, and the dispatcher created in SubscribeToEvents
 * delivers each change to HandleDataEvent, which copies it into _config and asks the
 * ImageViewModel to redraw the histogram and image. A DataEventRecorder logs the same values as
 * JSON lines in an undo file, and OnUndo and OnRedo replay entries from that file and from a redo
 * file, treating the entries between a start marker and a stop marker as one step. Values must be
 * pushed into the event group before subscribing and recording begin, and every subscription must
 * be removed before another image is opened.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using ImageEngine;
using iXProcess.ImageAdjustment;
using iXProcess.MapManagement.MapThumbnails;
using iXProcess.Project;
using iXProcess.UiSettings;
using iXProcess.UiSettings.DataObjectSettings;
using iXProcess.UndoRedo;
using iXProcess.UiImageInspector.Tools;
using iXProcess.Utils;
using P1.ImageSdk;
using DalveRix.DataEvents;
using DalveRix.DataObjects;
using DalveRix.Logging;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.Window;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Color = P1.ImageSdk.Color;
using MessageBox = P1WindowsFoundation.UiMessageBox.PopupMessage;
using Point = System.Windows.Point;

namespace iXProcess.UiImageInspector;

/// <summary>
/// Implements IDataEventHandler, so the DataEventDispatcher built in SubscribeToEvents calls
/// HandleDataEvent with the EventId each source was subscribed under. PropertyChangedBase supplies
/// Set and NotifyOfPropertyChange for the bound window.
/// </summary>
internal class ImageAdjustments : PropertyChangedBase, IDataEventHandler
{
    /// <summary>
    /// Client ids handed to Subscribe and switched on in HandleDataEvent. Several sources share one
    /// id: all nine black, midtone and white level values use LevelsChangedEvent, and ClarityFactor
    /// and ClarityMethod both use ClarityEvent, because each of those cases rebuilds its whole
    /// group from the current values. The picker, temperature and tint ids have no switch case, so
    /// those changes only reach the common redraw and dirty marking at the end of HandleDataEvent.
    /// </summary>
    private enum EventId
    {
        ExposureChangedEvent,
        ContrastChangedEvent,
        BrightnessChangedEvent,
        SaturationChangedEvent,
        RgbCurveChangedEvent,
        LumaCurveChangedEvent,
        RedCurveChangedEvent,
        GreenCurveChangedEvent,
        BlueCurveChangedEvent,
        LevelsChangedEvent,
        PickerChangedEvent,
        WhiteBalanceGainChangedEvent,
        WhiteBalanceGainValueChangedEvent,
        TemperatureChangedEvent,
        TintChangedEvent,
        ShowBefore,
        ShadowRecoveryChangedEvent,
        HighlightRecoveryChangedEvent,
        LightFalloffChangedEvent,
        EnhanceChangedEvent,
        SharpeningAmountEvent,
        SharpeningThresholdEvent,
        SharpeningRadiusEvent,
        ColorNoiseReductionEvent,
        LuminanceNoiseReductionEvent,
        SinglePixelEvent,
        HaloSuppressionEvent,
        WhiteBalanceModeEvent,
        LinearPathEvent,
        GainEvent,
        DualExposureModeEvent,
        ChromaticAberrationEvent,
        ClarityEvent,
        ColorProfileFileChangedEvent,
        FilmCurveFileChangedEvent,
        UseGainMapChangedEvent,
    }

    #region variables

    /// <summary>
    /// Used for the import and export dialog filters and default extension. The sidecar path built
    /// while loading appends its own literal extension, so changing this property does not move
    /// where the sidecar is read or written.
    /// </summary>
    public string Extension { get; set; } = "ixp";

    /// <summary>
    /// Reads the current recorder's UndoStack, so the value follows whichever recorder the
    /// constructor or RestartUndoAndRedo last created. Count() is the LINQ extension and walks the
    /// collection on each read.
    /// </summary>
    public bool UndoEnabled => _recorderUndo.UndoStack.Count() > 0;
    /// <summary>
    /// Raised with the current UndoEnabled or RedoEnabled value after construction, after each
    /// handled data event, after each recorder change, after redo and after a history restart, for
    /// listeners that do not use property notification.
    /// </summary>
    public event Action<bool> OnUndoEnabledChanged;
    public event Action<bool> OnRedoEnabledChanged;

    /// <summary>
    /// Based on RedoStack, which OnUndo fills with one "Name: Data" line per undone log entry and
    /// which OnRedo, UpdateUndoEnabled and RestartUndoAndRedo shrink or clear.
    /// </summary>
    public bool RedoEnabled => RedoStack.Count() != 0;

    public ImageViewModel Image { get; set; }
    public SettingsCurvesViewModel CurvesSettings { get; set; }
    public SettingsLevelsViewModel LevelsSettings { get; set; }
    /// <summary>
    /// Replaced by the recorder's own collection whenever a recorder is created; RestartUndoAndRedo
    /// empties the previous collection first, so a view still holding the old instance shows an
    /// empty list.
    /// </summary>
    public BindableCollection<string> UndoStack { get; set; }
    /// <summary>
    /// Display text for the redo file, kept line for line in the same order as the entries written
    /// to that file so both can be rebuilt together in OnRedo.
    /// </summary>
    public BindableCollection<string> RedoStack { get; set; }
    /// <summary>
    /// Low-resolution preview taken from the ImageConverter on open; GetPreviewImageFormat sizes
    /// the navigation area from it, so it has to be assigned before that call.
    /// </summary>
    public BitmapSource Preview
    {
        get => _preview;
        private set
        {
            // Set raises PropertyChanged only through Caliburn's helper, which lets the bound
            // preview image update when a new image is opened.
            Set(ref _preview, value);
        }
    }

    /// <summary>
    /// Fallback size of the preview area in device-independent units. GetPreviewImageFormat
    /// replaces one side with a resource value and scales the other, and UpdatePreview multiplies
    /// the zoom rectangle fractions by these sizes.
    /// </summary>
    public double ActualHeightPreview { get; set; } = 240;
    public double ActualWidthPreview { get; set; } = 320;

    /// <summary>
    /// Reads and writes the shared configuration group instead of a field, so every window bound to
    /// that group sees the same before/after state.
    /// </summary>
    public bool ShowBeforeImage
    {
        get => _uiConfigurationEventGroup.ShowBeforeImage.Data;
        set => _uiConfigurationEventGroup.ShowBeforeImage.Data = value;
    }

    public SettingsViewModel SettingsViewModel { get; }

    private string _imageFilePath;
    /// <summary>
    /// Project entry for the image, or null when the image was opened without a project. Null
    /// switches loading and saving to the sidecar file at AdjustmentPath and skips thumbnail
    /// generation and the preview-set labels.
    /// </summary>
    private ImageData _imageData;
    private BitmapSource _preview;
    /// <summary>
    /// Opened once per image and disposed in Close and OpenNewImage; HandleDataEvent samples
    /// white-balance gain through its RawImage.
    /// </summary>
    public ImageConverter _imageConverter;
    /// <summary>
    /// Live configuration that HandleDataEvent edits and ImageViewModel renders. It is handed to
    /// ImageViewModel by ref at creation and again through UpdateConfig whenever SetConvertConfig
    /// or SetNewOriginalConfig replaces it.
    /// </summary>
    public ConvertConfig _config;
    /// <summary>
    /// Baseline from the last load, save or config switch: OnRestoreToSaved returns to it,
    /// SetToDefault reads single values from it while undoing, and ConfigsAreEqual compares against
    /// it.
    /// </summary>
    public ConvertConfig _originalConfig;
    /// <summary>
    /// Created anew in every SubscribeToEvents call; UnsubscribeToEvents must receive this same
    /// instance, so the two calls have to alternate.
    /// </summary>
    private DataEventDispatcher _dataEventDispatcher;

    /// <summary>
    /// Static, so every instance reads the group passed to the most recently constructed instance;
    /// subscriptions, SetToDefault and the settings panels all go through this field.
    /// </summary>
    private static UiImageInspectorEventGroup _uiImageInspectorEventGroup;
    private UiConfigurationEventGroup _uiConfigurationEventGroup;

    private readonly ProjectEventGroup _projectEventGroup;

    /// <summary>
    /// Sidecar path, built only when no ImageData is supplied and left empty otherwise; the
    /// file-writing branches of the save methods use it.
    /// </summary>
    public string AdjustmentPath { get; set; } = "";

    /// <summary>
    /// Arguments are x, y, width and height of the visible area in preview units, then whether the
    /// view is zoomed in, all computed by UpdatePreview.
    /// </summary>
    public event Action<double, double, double, double, bool> OnPreviewUpdated;
    public event Action<ImageData> OnSave;

    public bool ShowUndoRedo { get; set; }

    /// <summary>
    /// Backing field for OnlyGenerateThumbnail; the constructor and OpenImage read it to choose the
    /// output type of each new ImageViewModel.
    /// </summary>
    private bool _onlyGenerateThumbnail;
    /// <summary>
    /// Undo log file under the debug log folder. The recorder appends one JSON LogEntry per line,
    /// and OnUndo reads the same file back and restarts the recorder on it.
    /// </summary>
    private string _pathUndo;
    /// <summary>
    /// Redo log file; OnUndo appends the undone entries to it and OnRedo replays its last step,
    /// then rewrites it without that step.
    /// </summary>
    private string _pathRedo;
    private DataEventRecorder _recorderUndo;
    /// <summary>
    /// Players are recreated for each undo or redo because each replay is started, played and
    /// aborted; OnUndo also recreates the undo player between values replayed in a loop.
    /// </summary>
    private DataEventPlayer _playerUndo;
    private DataEventPlayer _playerRedo;
    /// <summary>
    /// Number of lines in the undo file at the start of the current undo, used as the end of the
    /// range copied to the redo file.
    /// </summary>
    private int _lineCountInUndo;
    /// <summary>
    /// Entries OnRedo has just replayed into the recorder. UpdateUndoEnabled counts it down once
    /// per recorder change and keeps the redo file while it is above zero.
    /// </summary>
    private int _numOfLinesInRedo;
    /// <summary>
    /// Writer for the redo file, or null when it could not be opened; every use goes through ?. so
    /// redo entries are then simply not written.
    /// </summary>
    private StreamWriter _redoFile;
    /// <summary>
    /// Every value and marker event the undo recorder logs. OnUndo also walks this list after a
    /// restore group to put each value back one by one.
    /// </summary>
    private List<DataEventBase> _recorderDataEvents = new List<DataEventBase>();
    /// <summary>
    /// Flag stack: OnRedo pushes true and UpdateUndoEnabled pops one flag per recorder change, so
    /// the change caused by a redo does not discard the rest of the redo file.
    /// </summary>
    private IList<bool> _addedByRedo = new List<bool>();
    /// <summary>
    /// Scratch list of per-point gains, refilled on every pick change and averaged into
    /// WhiteBalanceGainValue.
    /// </summary>
    private IList<(float R, float G, float B)> _wbGain = new List<(float R, float G, float B)>();


    /// <summary>
    /// Set by every handled data event except ShowBefore, and cleared after a successful save or on
    /// open; both save methods return early while it is false.
    /// </summary>
    public bool DirtyFlag { get; set; }
    /// <summary>
    /// Enable states for the reset buttons, computed in UpdateSelectedConvertConfig from the
    /// previews the project holds for this image; they raise no change notification.
    /// </summary>
    public bool IsResetToColorBalancingEnabled { get; set; }
    public bool IsResetToAdjustmentEnabled { get; set; }

    /// <summary>
    /// Rotation the image was opened with; UpdateSingleImageThumbnail turns it into the thumbnail
    /// rotation.
    /// </summary>
    private Rotation _rotation;

    /// <summary>
    /// The setter dereferences Image, so it may only be used after construction. The constructor
    /// and OpenImage apply the stored flag to each new ImageViewModel themselves.
    /// </summary>
    public bool OnlyGenerateThumbnail
    {
        get => _onlyGenerateThumbnail;
        set
        {
            _onlyGenerateThumbnail = value;
            if (value)
                Image.Output = ImageViewModel.OutputType.Thumbnail;
            else
                Image.Output = ImageViewModel.OutputType.Image;
        }
    }

    /// <summary>
    /// Image size as reported by the first ImageViewModel for this image, captured before any crop
    /// or zoom is applied.
    /// </summary>
    public int OriginalWidth { get; set; }
    public int OriginalHeight { get; set; }

    /// <summary>
    /// Drop-down entries: "None" followed by the file names found in the profile or film-curve
    /// folder. The Update*List methods append names that come from a loaded config but are not in
    /// the folder.
    /// </summary>
    public List<string> ColorProfileList { get; set; } = new List<string>();
    public List<string> FilmCurveList { get; set; } = new List<string>();
    /// <summary>
    /// Handed the profile list at construction; assigned only in the constructor.
    /// </summary>
    private readonly StringDataObject _colorProfileDataObject;
    private readonly StringDataObject _filmCurveDataObject;

    private readonly ProjectManager _projectManager;
    private readonly ConvertConfigProvider _convertConfigProvider;
    /// <summary>
    /// Label of the config source shown in the window; SetSelectedConvertConfig replaces this
    /// initial text when ImageData is present.
    /// </summary>
    public string SelectedConvertConfig { get; set; } = "The Selected ConvertConfig";

    /// <summary>
    /// Owner for message boxes. It is a plain property set by the caller after construction, so
    /// messages shown from inside the constructor get no owner.
    /// </summary>
    public Window Window { get; set; }
    #endregion variables
    #region functions
    public ImageAdjustments(ImageData imageData,
                            string imageFilePath,
                            UiConfigurationEventGroup uiConfigurationEventGroup,
                            ProjectEventGroup projectEventGroup,
                            UiImageInspectorEventGroup uiImageInspectorEventGroup,
                            ProjectManager projectManager,
                            ConvertConfigProvider convertConfigProvider,
                            Rotation rotation = Rotation.Rotate0)
    {
        // All collaborators are stored first because the config loading, ImageViewModel creation
        // and UpdateSelectedConvertConfig below read these fields.
        _imageFilePath = imageFilePath;
        _imageData = imageData;
        _rotation = rotation;
        _uiConfigurationEventGroup = uiConfigurationEventGroup;
        _projectEventGroup = projectEventGroup;
        _projectManager = projectManager;
        _convertConfigProvider = convertConfigProvider;
        _uiImageInspectorEventGroup = uiImageInspectorEventGroup;

        // With a project entry the config comes from ImageData, and the clone gives the baseline
        // its own object so later edits to _config do not alter it. A failure is only logged and
        // leaves _config null, so the default below is used.
        if (imageData != null)
        {
            try
            {
                _config = imageData.GetConvertConfig();
                _originalConfig = _config.Clone();
            }
            catch (Exception e)
            {
                Logger.LogWarning("Unable to deserialize convertConfig", e.Message);
            }
        }
        else
        {
            try
            {
                // The sidecar sits next to the image with the same base name, for example
                // C:\shots\a.raw gives C:\shots\a.ixp. The text is deserialized twice so the live
                // config and the baseline are separate objects.
                AdjustmentPath = Path.GetDirectoryName(_imageFilePath) + "\\" +
                                 Path.GetFileNameWithoutExtension(_imageFilePath) + ".ixp";
                if (File.Exists(AdjustmentPath))
                {
                    var buffer = File.ReadAllText(AdjustmentPath);
                    _config = ConvertConfig.Deserialize(buffer);
                    _originalConfig = ConvertConfig.Deserialize(buffer);
                }
            }
            catch (FileNotFoundException e)
            {
                // A file deleted between the Exists check and the read lands here; any other read
                // or parse failure lands in the next catch. Both leave _config null for the
                // default below.
                Logger.LogWarning("ImageAdjustments could not find convert config. " + e.Message);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Unable to deserialize .ixp file", e.Message);
            }
        }

        // Runs before the fallback because it only needs _imageData and the project manager, not a
        // config.
        UpdateSelectedConvertConfig();

        // Reached when neither source produced a config, including after a failed deserialize; the
        // provider is asked once for each field.
        if (_config == null)
        {
            _config = _convertConfigProvider.GetDefaultConvertConfig();
            _originalConfig = _convertConfigProvider.GetDefaultConvertConfig();
        }

        // Geometric correction is forced off on the live config every time an image is opened,
        // while the baseline keeps whatever was stored.
        _config.GeometricCorrectionEnabled = false;
        // Create returns null when the file cannot be opened, and the constructor then throws
        // before any subscription or file is set up, so no cleanup is needed by the caller.
        _imageConverter = ImageConverter.Create(_imageFilePath, rotation);
        if (_imageConverter == null)
        {
            Logger.LogWarning("Exception: Could not open image");
            throw new NotSupportedException("Could not open image");
        }

        Preview = _imageConverter.Preview;

        // Needs Preview assigned just above, because it reads its width and height.
        GetPreviewImageFormat();

        // Missing metadata is reported but does not stop loading; the message names zoom as the
        // feature affected.
        if (!_imageConverter.Metadata.HasValue)
        {
            Logger.LogWarning("Unable to get metadata from file");
            MessageBox.Show(18, "Image Adjustments", "Unable to get metadata for IIQ file - we cannot zoom", Window);
        }

        // The view model receives the live config by ref and the baseline, and raises the preview,
        // thumbnail, histogram and picker callbacks wired below. OpenNewImage detaches these same
        // handlers before a new view model is created.
        Image = new ImageViewModel(ref _config,
                                   _originalConfig,
                                   _imageConverter,
                                   _uiConfigurationEventGroup,
                                   _uiImageInspectorEventGroup,
                                   _projectEventGroup,
                                   rotation);
        Image.OnUpdatePreview += UpdatePreview;
        Image.OnGenerateThumbnail += UpdateThumbnailAsync;
        Image.OnChangedHistogram += UpdateHistogram;
        Image.OnPickerPressed += UpdatePicker;
        Image.OnPickerRemove += RemovePicker;
        // Re-applied here because OnlyGenerateThumbnail may have been set on an earlier view model
        // and the setter only touches the current one.
        Image.Output = OnlyGenerateThumbnail ? ImageViewModel.OutputType.Thumbnail : ImageViewModel.OutputType.Image;

        OriginalWidth = Image.ImageWidth;
        OriginalHeight = Image.ImageHeight;

        // Pushes the loaded values into the shared event group before SubscribeToEvents and before
        // the recorder starts, so these assignments neither reach HandleDataEvent nor appear in
        // the undo log.
        SetDataEvents(_config, true);

        // The panel is built from sections, each holding groups of settings bound to event-group
        // data objects; sections are added in this order, with Profiles ahead of Levels and
        // Curves.
        SettingsViewModel = new SettingsViewModel("Settings");
        var exposureSection = new SettingsSectionViewModel("Exposure", null);
        var sharpeningSection = new SettingsSectionViewModel("Sharpening", null);
        var noiseReductionSection = new SettingsSectionViewModel("Noise Reduction", null);
        var recoverySection = new SettingsSectionViewModel("Recovery", null);
        var enhancementsSection = new SettingsSectionViewModel("Enhancements", null);
        var whiteBalanceSection = new SettingsSectionViewModel("White Balance", null);
        var miscellaneousSection = new SettingsSectionViewModel("Miscellaneous", null);
        var levelsSection = new SettingsSectionViewModel("Levels", null);
        var curvesSection = new SettingsSectionViewModel("Curves", null);
        var profilesSection = new SettingsSectionViewModel("Profiles", null);
        SettingsViewModel.AddSection(exposureSection);
        SettingsViewModel.AddSection(sharpeningSection);
        SettingsViewModel.AddSection(noiseReductionSection);
        SettingsViewModel.AddSection(recoverySection);
        SettingsViewModel.AddSection(enhancementsSection);
        SettingsViewModel.AddSection(whiteBalanceSection);
        SettingsViewModel.AddSection(miscellaneousSection);
        SettingsViewModel.AddSection(profilesSection);
        SettingsViewModel.AddSection(levelsSection);
        SettingsViewModel.AddSection(curvesSection);

        // Exposure
        var exposureGroup = new SettingsGroupViewModel(null);
        // Each section holds a single group; the groups pass null where a parent or label might
        // go, mirroring the sections.
        exposureSection.AddGroup(exposureGroup);

        var exposureSetting = new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Exposure", _uiImageInspectorEventGroup.Exposure) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = false
        };
        // Drag start and stop on these sliders signal SliderDragged and SliderDraggedStop, which
        // the recorder logs around the value changes so undo removes a whole drag at once. Sliders
        // without these handlers, such as sharpening, are undone one logged value at a time.
        exposureSetting.DragInProgress += DragStarted;
        exposureSetting.DragStopped += DragStopped;
        exposureGroup.AddSetting(exposureSetting);

        var contrastSetting = new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Contrast", _uiImageInspectorEventGroup.Contrast) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = false
        };
        contrastSetting.DragInProgress += DragStarted;
        contrastSetting.DragStopped += DragStopped;
        exposureGroup.AddSetting(contrastSetting);

        var brightnessSetting = new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Brightness", _uiImageInspectorEventGroup.Brightness) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = false
        };
        brightnessSetting.DragInProgress += DragStarted;
        brightnessSetting.DragStopped += DragStopped;
        exposureGroup.AddSetting(brightnessSetting);

        var saturationSetting = new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Saturation", _uiImageInspectorEventGroup.Saturation) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = false
        };
        saturationSetting.DragInProgress += DragStarted;
        saturationSetting.DragStopped += DragStopped;
        exposureGroup.AddSetting(saturationSetting);

        // Sharpening
        var sharpeningGroup = new SettingsGroupViewModel(null);
        sharpeningSection.AddGroup(sharpeningGroup);
        // Step size 0.1 applies to every numeric setting here; only the range and default held by
        // the event group's data objects differ.
        sharpeningGroup.AddSetting(new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Sharpening Amount", _uiImageInspectorEventGroup.SharpeningAmount) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = false
        });
        sharpeningGroup.AddSetting(new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Sharpening Radius", _uiImageInspectorEventGroup.SharpeningRadius) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = false
        });
        sharpeningGroup.AddSetting(new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Sharpening Threshold", _uiImageInspectorEventGroup.SharpeningThreshold) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = false
        });

        // Noise reduction
        var noiseReductionGroup = new SettingsGroupViewModel(null);
        noiseReductionSection.AddGroup(noiseReductionGroup);
        noiseReductionGroup.AddSetting(new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Color Noise Reduction", _uiImageInspectorEventGroup.ColorNoiseReduction) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = false
        });
        noiseReductionGroup.AddSetting(new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Luminance Noise Reduction", _uiImageInspectorEventGroup.LuminanceNoiseReduction) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = false
        });
        // Advanced settings are shown only when ShowAdvancedSettings is set, which happens once
        // below from the debug-mode flag.
        noiseReductionGroup.AddSetting(new SettingsBoolViewModel(
            new BoolDataObject("Single Pixel", _uiImageInspectorEventGroup.SinglePixel))
        {
            IsAdvancedSetting = true
        });
        noiseReductionGroup.AddSetting(new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Halo Suppression", _uiImageInspectorEventGroup.HaloSuppression) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = true
        });

        // Recovery
        var recoveryGroup = new SettingsGroupViewModel(null);
        recoverySection.AddGroup(recoveryGroup);

        var highlightSetting = new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Highlight", _uiImageInspectorEventGroup.HighlightRecovery) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = false
        };
        highlightSetting.DragInProgress += DragStarted;
        highlightSetting.DragStopped += DragStopped;
        recoveryGroup.AddSetting(highlightSetting);

        var shadowSetting = new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Shadow", _uiImageInspectorEventGroup.ShadowRecovery) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = false
        };
        shadowSetting.DragInProgress += DragStarted;
        shadowSetting.DragStopped += DragStopped;
        recoveryGroup.AddSetting(shadowSetting);

        // Enhancements
        var enhancementsGroup = new SettingsGroupViewModel(null);
        enhancementsSection.AddGroup(enhancementsGroup);
        enhancementsGroup.AddSetting(new SettingsBoolViewModel(
            new BoolDataObject("Light Falloff", _uiImageInspectorEventGroup.LightFalloff))
        {
            IsAdvancedSetting = false
        });
        enhancementsGroup.AddSetting(new SettingsBoolViewModel(
            new BoolDataObject("Chromatic Aberration Correction", _uiImageInspectorEventGroup.ChromaticAberration))
        {
            IsAdvancedSetting = false
        });

        // Profiles
        var profilesGroup = new SettingsGroupViewModel(null);
        profilesSection.AddGroup(profilesGroup);
        // Assigned in the constructor because the field is readonly; the data object drives the
        // film-curve drop-down through FilmCurveFile.
        _filmCurveDataObject = new StringDataObject("Film Curve", _uiImageInspectorEventGroup.FilmCurveFile)
        {
            ValueAsStringList = FilmCurveList
        };
        profilesGroup.AddSetting(new SettingsDropDownViewModel(_filmCurveDataObject) { FixedWidth = true });
        // The colour profile drop-down mirrors the film curve one and is driven by
        // ColorProfileFile.
        _colorProfileDataObject = new StringDataObject("Color Profile", _uiImageInspectorEventGroup.ColorProfileFile)
        {
            ValueAsStringList = ColorProfileList
        };
        profilesGroup.AddSetting(new SettingsDropDownViewModel(_colorProfileDataObject) { FixedWidth = true });

        // White balance
        var whiteBalanceGroup = new SettingsGroupViewModel(null);
        whiteBalanceSection.AddGroup(whiteBalanceGroup);
        whiteBalanceGroup.AddSetting(new SettingsDropDownViewModel(
            new EnumListDataObject<P1.ImageSdk.WhiteBalanceMode>("Presets", _uiImageInspectorEventGroup.WhiteBalanceMode))
        {
            IsAdvancedSetting = true
        });
        var pickWhiteBalanceSetting = new SettingsBoolViewModel(
            new BoolDataObject("Pick White Balance", _uiImageInspectorEventGroup.Picker))
        {
            ShowButton = true,
            ButtonContent = "Pick",
            IsAdvancedSetting = false
        };
        // Resetting the pick setting clears the picked points and gain through RestoreWhiteBalance
        // rather than only toggling the picker flag.
        pickWhiteBalanceSetting.SetToDefault += RestoreWhiteBalance;
        whiteBalanceGroup.AddSetting(pickWhiteBalanceSetting);

        // Miscellaneous
        var miscellaneousGroup = new SettingsGroupViewModel(null);
        miscellaneousSection.AddGroup(miscellaneousGroup);
        miscellaneousGroup.AddSetting(new SettingsBoolViewModel(
            new BoolDataObject("Linear Path", _uiImageInspectorEventGroup.LinearPath))
        {
            IsAdvancedSetting = true
        });
        miscellaneousGroup.AddSetting(new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Gain", _uiImageInspectorEventGroup.Gain) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = true
        });
        miscellaneousGroup.AddSetting(new SettingsBoolViewModel(
            new BoolDataObject("Use GainMap", _uiImageInspectorEventGroup.UseGainMap))
        {
            IsAdvancedSetting = true
        });
        miscellaneousGroup.AddSetting(new SettingsDropDownViewModel(
            new EnumListDataObject<P1.ImageSdk.DualExposureOutput>("Dual Exposure Mode", _uiImageInspectorEventGroup.DualExposureMode))
        {
            IsAdvancedSetting = true
        });
        miscellaneousGroup.AddSetting(new SettingsNumericViewModel<float>(
            new NumericDataObject<float>("Clarity Factor", _uiImageInspectorEventGroup.ClarityFactor) { StepValue = 0.1f })
        {
            ShowSlider = true,
            IsAdvancedSetting = true
        });
        miscellaneousGroup.AddSetting(new SettingsDropDownViewModel(
            new EnumListDataObject<ClarityMethod>("Clarity Method", _uiImageInspectorEventGroup.ClarityMethod))
        {
            IsAdvancedSetting = true
        });

        // Levels
        var levelsGroup = new SettingsGroupViewModel(null);
        levelsSection.AddGroup(levelsGroup);
        // Levels and curves view models are built on the same event group so their handles write
        // the level and point values this class subscribes to.
        LevelsSettings = new SettingsLevelsViewModel(_uiImageInspectorEventGroup);
        levelsGroup.AddSetting(LevelsSettings);

        // Curves
        var curvesGroup = new SettingsGroupViewModel(null);
        curvesSection.AddGroup(curvesGroup);
        CurvesSettings = new SettingsCurvesViewModel(_uiImageInspectorEventGroup);
        curvesGroup.AddSetting(CurvesSettings);

        // Read once; later changes to the debug flag do not show or hide advanced settings in this
        // window.
        SettingsViewModel.ShowAdvancedSettings = _uiConfigurationEventGroup.IsDebugMode.Data;

        // Histograms have not arrived yet, so InitializePoints uses its 512-bin fallback for the
        // level handles.
        InitializePoints(_config);
        // Runs after SetDataEvents and before SubscribeToEvents, so resetting ColorProfileFile and
        // FilmCurveFile to "None" here changes only the drop-downs and does not reach _config.
        InitializeColorProfiles();
        InitializeFilmCurves();
        // Subscribing after all initial assignments means only later changes reach
        // HandleDataEvent.
        SubscribeToEvents();

        // The set of events the undo recorder logs. It includes the start and stop markers used to
        // group drags, auto levels and restores; the picker flag, computed white-balance gain,
        // temperature and tint are not recorded, so undo restores white balance through the gain
        // points.
        _recorderDataEvents.AddRange(new DataEventBase[]
        {
            _uiImageInspectorEventGroup.Exposure,
            _uiImageInspectorEventGroup.Contrast,
            _uiImageInspectorEventGroup.Brightness,
            _uiImageInspectorEventGroup.Saturation,
            _uiImageInspectorEventGroup.HighlightRecovery,
            _uiImageInspectorEventGroup.ShadowRecovery,
            _uiImageInspectorEventGroup.LightFalloff,
            _uiImageInspectorEventGroup.RGBPoints,
            _uiImageInspectorEventGroup.LumaPoints,
            _uiImageInspectorEventGroup.RedPoints,
            _uiImageInspectorEventGroup.GreenPoints,
            _uiImageInspectorEventGroup.BluePoints,
            _uiImageInspectorEventGroup.CurveDragged,
            _uiImageInspectorEventGroup.CurveDraggedStop,
            _uiImageInspectorEventGroup.AutoClickedStart,
            _uiImageInspectorEventGroup.BlackLevelRed,
            _uiImageInspectorEventGroup.BlackLevelGreen,
            _uiImageInspectorEventGroup.BlackLevelBlue,
            _uiImageInspectorEventGroup.MidtoneLevelRed,
            _uiImageInspectorEventGroup.MidtoneLevelGreen,
            _uiImageInspectorEventGroup.MidtoneLevelBlue,
            _uiImageInspectorEventGroup.WhiteLevelRed,
            _uiImageInspectorEventGroup.WhiteLevelGreen,
            _uiImageInspectorEventGroup.WhiteLevelBlue,
            _uiImageInspectorEventGroup.AutoClickedEnd,
            _uiImageInspectorEventGroup.LevelsDragged,
            _uiImageInspectorEventGroup.LevelsDraggedStop,
            _uiImageInspectorEventGroup.WhiteBalanceGainPoints,
            _uiImageInspectorEventGroup.WbDragged,
            _uiImageInspectorEventGroup.WbDraggedStop,
            _uiImageInspectorEventGroup.RestoreClickedStart,
            _uiImageInspectorEventGroup.RestoreClickedEnd,
            _uiImageInspectorEventGroup.SliderDragged,
            _uiImageInspectorEventGroup.SliderDraggedStop,
            _uiImageInspectorEventGroup.SharpeningRadius,
            _uiImageInspectorEventGroup.SharpeningAmount,
            _uiImageInspectorEventGroup.SharpeningThreshold,
            _uiImageInspectorEventGroup.ColorNoiseReduction,
            _uiImageInspectorEventGroup.LuminanceNoiseReduction,
            _uiImageInspectorEventGroup.HaloSuppression,
            _uiImageInspectorEventGroup.SinglePixel,
            _uiImageInspectorEventGroup.DualExposureMode,
            _uiImageInspectorEventGroup.WhiteBalanceMode,
            _uiImageInspectorEventGroup.Gain,
            _uiImageInspectorEventGroup.LinearPath,
            _uiImageInspectorEventGroup.ChromaticAberration,
            _uiImageInspectorEventGroup.ClarityFactor,
            _uiImageInspectorEventGroup.ClarityMethod,
            _uiImageInspectorEventGroup.FilmCurveFile,
            _uiImageInspectorEventGroup.ColorProfileFile,
            _uiImageInspectorEventGroup.UseGainMap,
        });

        // open file for recording actions to undo
        try
        {
            // The undo file is emptied for each new window so old entries from another image
            // cannot be replayed; a failure is logged and the recorder is still created on the
            // path.
            _pathUndo = GetPath("UndoStack.txt");
            File.WriteAllText(_pathUndo, string.Empty);
        }
        catch (Exception e)
        {
            Logger.LogWarning("Could not clear Undo file. " + e.Message);
        }

        // Each recorder change calls UpdateUndoEnabled, which decides whether the redo file
        // survives that change.
        _recorderUndo = new DataEventRecorder(_pathUndo);
        _recorderUndo.OnChanged += UpdateUndoEnabled;
        foreach (var item in _recorderDataEvents)
            _recorderUndo.AddDataEvent(item);
        // Started after every event is added so the first recorded change already covers all of
        // them.
        _recorderUndo.Start();
        UndoStack = _recorderUndo.UndoStack;
        NotifyOfPropertyChange(() => UndoEnabled);
        OnUndoEnabledChanged?.Invoke(UndoEnabled);

        // open file for recording actions to redo
        _pathRedo = GetPath("RedoStack.txt");
        // The redo file is emptied and reopened in append mode; OnUndo appends undone entries
        // through this writer.
        try
        {
            File.WriteAllText(_pathRedo, string.Empty);
            _redoFile = new StreamWriter(_pathRedo, true);
        }
        catch (Exception e)
        {
            Logger.LogWarning("Unable to open redo file. " + e.Message);
            _redoFile = null;
        }

        RedoStack = new BindableCollection<string>();
        // Undo and redo panels start hidden; the property raises no notification.
        ShowUndoRedo = false;
    }

    /// <summary>
    /// Builds a dispatcher on the calling thread's Dispatcher, so it must be called on the UI
    /// thread; HandleDataEvent then runs there at Normal priority. Calling it twice without
    /// UnsubscribeToEvents would leave the first dispatcher subscribed.
    /// </summary>
    private void SubscribeToEvents()
    {
        _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher,
            DispatcherPriority.Normal);

        _uiImageInspectorEventGroup.Exposure.Subscribe(_dataEventDispatcher, (int)EventId.ExposureChangedEvent);
        _uiImageInspectorEventGroup.Contrast.Subscribe(_dataEventDispatcher, (int)EventId.ContrastChangedEvent);
        _uiImageInspectorEventGroup.Brightness.Subscribe(_dataEventDispatcher, (int)EventId.BrightnessChangedEvent);
        _uiImageInspectorEventGroup.Saturation.Subscribe(_dataEventDispatcher, (int)EventId.SaturationChangedEvent);
        _uiImageInspectorEventGroup.HighlightRecovery.Subscribe(_dataEventDispatcher,
            (int)EventId.HighlightRecoveryChangedEvent);
        _uiImageInspectorEventGroup.ShadowRecovery.Subscribe(_dataEventDispatcher,
            (int)EventId.ShadowRecoveryChangedEvent);
        _uiImageInspectorEventGroup.LightFalloff.Subscribe(_dataEventDispatcher, (int)EventId.LightFalloffChangedEvent);
        _uiImageInspectorEventGroup.RGBPoints.Subscribe(_dataEventDispatcher, (int)EventId.RgbCurveChangedEvent);
        _uiImageInspectorEventGroup.LumaPoints.Subscribe(_dataEventDispatcher, (int)EventId.LumaCurveChangedEvent);
        _uiImageInspectorEventGroup.RedPoints.Subscribe(_dataEventDispatcher, (int)EventId.RedCurveChangedEvent);
        _uiImageInspectorEventGroup.GreenPoints.Subscribe(_dataEventDispatcher, (int)EventId.GreenCurveChangedEvent);
        _uiImageInspectorEventGroup.BluePoints.Subscribe(_dataEventDispatcher, (int)EventId.BlueCurveChangedEvent);
        _uiImageInspectorEventGroup.BlackLevelRed.Subscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.BlackLevelGreen.Subscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.BlackLevelBlue.Subscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.MidtoneLevelRed.Subscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.MidtoneLevelGreen.Subscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.MidtoneLevelBlue.Subscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.WhiteLevelRed.Subscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.WhiteLevelGreen.Subscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.WhiteLevelBlue.Subscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.Picker.Subscribe(_dataEventDispatcher, (int)EventId.PickerChangedEvent);
        _uiImageInspectorEventGroup.WhiteBalanceGainPoints.Subscribe(_dataEventDispatcher,
            (int)EventId.WhiteBalanceGainChangedEvent);
        _uiImageInspectorEventGroup.WhiteBalanceGainValue.Subscribe(_dataEventDispatcher,
            (int)EventId.WhiteBalanceGainValueChangedEvent);
        _uiImageInspectorEventGroup.ColorTemperature.Subscribe(_dataEventDispatcher,
            (int)EventId.TemperatureChangedEvent);
        _uiImageInspectorEventGroup.Tint.Subscribe(_dataEventDispatcher, (int)EventId.TintChangedEvent);
        // The before/after toggle lives in the configuration group, unlike every other source
        // here.
        _uiConfigurationEventGroup.ShowBeforeImage.Subscribe(_dataEventDispatcher, (int)EventId.ShowBefore);
        _uiImageInspectorEventGroup.SharpeningAmount.Subscribe(_dataEventDispatcher,
            (int)EventId.SharpeningAmountEvent);
        _uiImageInspectorEventGroup.SharpeningRadius.Subscribe(_dataEventDispatcher,
            (int)EventId.SharpeningRadiusEvent);
        _uiImageInspectorEventGroup.SharpeningThreshold.Subscribe(_dataEventDispatcher,
            (int)EventId.SharpeningThresholdEvent);
        _uiImageInspectorEventGroup.ColorNoiseReduction.Subscribe(_dataEventDispatcher,
            (int)EventId.ColorNoiseReductionEvent);
        _uiImageInspectorEventGroup.LuminanceNoiseReduction.Subscribe(_dataEventDispatcher,
            (int)EventId.LuminanceNoiseReductionEvent);
        _uiImageInspectorEventGroup.SinglePixel.Subscribe(_dataEventDispatcher, (int)EventId.SinglePixelEvent);
        _uiImageInspectorEventGroup.HaloSuppression.Subscribe(_dataEventDispatcher,
            (int)EventId.HaloSuppressionEvent);
        _uiImageInspectorEventGroup.WhiteBalanceMode.Subscribe(_dataEventDispatcher,
            (int)EventId.WhiteBalanceModeEvent);
        _uiImageInspectorEventGroup.LinearPath.Subscribe(_dataEventDispatcher, (int)EventId.LinearPathEvent);
        _uiImageInspectorEventGroup.Gain.Subscribe(_dataEventDispatcher, (int)EventId.GainEvent);
        _uiImageInspectorEventGroup.DualExposureMode.Subscribe(_dataEventDispatcher,
            (int)EventId.DualExposureModeEvent);
        _uiImageInspectorEventGroup.ChromaticAberration.Subscribe(_dataEventDispatcher,
            (int)EventId.ChromaticAberrationEvent);
        _uiImageInspectorEventGroup.ClarityFactor.Subscribe(_dataEventDispatcher, (int)EventId.ClarityEvent);
        _uiImageInspectorEventGroup.ClarityMethod.Subscribe(_dataEventDispatcher, (int)EventId.ClarityEvent);
        _uiImageInspectorEventGroup.FilmCurveFile.Subscribe(_dataEventDispatcher, (int)EventId.FilmCurveFileChangedEvent);
        _uiImageInspectorEventGroup.ColorProfileFile.Subscribe(_dataEventDispatcher, (int)EventId.ColorProfileFileChangedEvent);
        _uiImageInspectorEventGroup.UseGainMap.Subscribe(_dataEventDispatcher, (int)EventId.UseGainMapChangedEvent);
    }

    /// <summary>
    /// Mirrors SubscribeToEvents source for source with the same ids and the current dispatcher;
    /// Close and OpenNewImage call it before the converter is disposed.
    /// </summary>
    public void UnsubscribeToEvents()
    {
        _uiImageInspectorEventGroup.Exposure.Unsubscribe(_dataEventDispatcher, (int)EventId.ExposureChangedEvent);
        _uiImageInspectorEventGroup.Contrast.Unsubscribe(_dataEventDispatcher, (int)EventId.ContrastChangedEvent);
        _uiImageInspectorEventGroup.Brightness.Unsubscribe(_dataEventDispatcher, (int)EventId.BrightnessChangedEvent);
        _uiImageInspectorEventGroup.Saturation.Unsubscribe(_dataEventDispatcher, (int)EventId.SaturationChangedEvent);
        _uiImageInspectorEventGroup.HighlightRecovery.Unsubscribe(_dataEventDispatcher,
            (int)EventId.HighlightRecoveryChangedEvent);
        _uiImageInspectorEventGroup.ShadowRecovery.Unsubscribe(_dataEventDispatcher,
            (int)EventId.ShadowRecoveryChangedEvent);
        _uiImageInspectorEventGroup.LightFalloff.Unsubscribe(_dataEventDispatcher,
            (int)EventId.LightFalloffChangedEvent);
        _uiImageInspectorEventGroup.RGBPoints.Unsubscribe(_dataEventDispatcher, (int)EventId.RgbCurveChangedEvent);
        _uiImageInspectorEventGroup.LumaPoints.Unsubscribe(_dataEventDispatcher, (int)EventId.LumaCurveChangedEvent);
        _uiImageInspectorEventGroup.RedPoints.Unsubscribe(_dataEventDispatcher, (int)EventId.RedCurveChangedEvent);
        _uiImageInspectorEventGroup.GreenPoints.Unsubscribe(_dataEventDispatcher, (int)EventId.GreenCurveChangedEvent);
        _uiImageInspectorEventGroup.BluePoints.Unsubscribe(_dataEventDispatcher, (int)EventId.BlueCurveChangedEvent);
        _uiImageInspectorEventGroup.BlackLevelRed.Unsubscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.BlackLevelGreen.Unsubscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.BlackLevelBlue.Unsubscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.MidtoneLevelRed.Unsubscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.MidtoneLevelGreen.Unsubscribe(_dataEventDispatcher,
            (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.MidtoneLevelBlue.Unsubscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.WhiteLevelRed.Unsubscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.WhiteLevelGreen.Unsubscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.WhiteLevelBlue.Unsubscribe(_dataEventDispatcher, (int)EventId.LevelsChangedEvent);
        _uiImageInspectorEventGroup.Picker.Unsubscribe(_dataEventDispatcher, (int)EventId.PickerChangedEvent);
        _uiImageInspectorEventGroup.WhiteBalanceGainPoints.Unsubscribe(_dataEventDispatcher,
            (int)EventId.WhiteBalanceGainChangedEvent);
        _uiImageInspectorEventGroup.WhiteBalanceGainValue.Unsubscribe(_dataEventDispatcher,
            (int)EventId.WhiteBalanceGainValueChangedEvent);
        _uiImageInspectorEventGroup.ColorTemperature.Unsubscribe(_dataEventDispatcher,
            (int)EventId.TemperatureChangedEvent);
        _uiImageInspectorEventGroup.Tint.Unsubscribe(_dataEventDispatcher, (int)EventId.TintChangedEvent);
        _uiConfigurationEventGroup.ShowBeforeImage.Unsubscribe(_dataEventDispatcher, (int)EventId.ShowBefore);
        _uiImageInspectorEventGroup.SharpeningAmount.Unsubscribe(_dataEventDispatcher,
            (int)EventId.SharpeningAmountEvent);
        _uiImageInspectorEventGroup.SharpeningRadius.Unsubscribe(_dataEventDispatcher,
            (int)EventId.SharpeningRadiusEvent);
        _uiImageInspectorEventGroup.SharpeningThreshold.Unsubscribe(_dataEventDispatcher,
            (int)EventId.SharpeningThresholdEvent);
        _uiImageInspectorEventGroup.ColorNoiseReduction.Unsubscribe(_dataEventDispatcher,
            (int)EventId.ColorNoiseReductionEvent);
        _uiImageInspectorEventGroup.LuminanceNoiseReduction.Unsubscribe(_dataEventDispatcher,
            (int)EventId.LuminanceNoiseReductionEvent);
        _uiImageInspectorEventGroup.SinglePixel.Unsubscribe(_dataEventDispatcher, (int)EventId.SinglePixelEvent);
        _uiImageInspectorEventGroup.HaloSuppression.Unsubscribe(_dataEventDispatcher,
            (int)EventId.HaloSuppressionEvent);
        _uiImageInspectorEventGroup.WhiteBalanceMode.Unsubscribe(_dataEventDispatcher,
            (int)EventId.WhiteBalanceModeEvent);
        _uiImageInspectorEventGroup.LinearPath.Unsubscribe(_dataEventDispatcher, (int)EventId.LinearPathEvent);
        _uiImageInspectorEventGroup.Gain.Unsubscribe(_dataEventDispatcher, (int)EventId.GainEvent);
        _uiImageInspectorEventGroup.DualExposureMode.Unsubscribe(_dataEventDispatcher,
            (int)EventId.DualExposureModeEvent);
        _uiImageInspectorEventGroup.ChromaticAberration.Unsubscribe(_dataEventDispatcher,
            (int)EventId.ChromaticAberrationEvent);
        _uiImageInspectorEventGroup.ClarityFactor.Unsubscribe(_dataEventDispatcher, (int)EventId.ClarityEvent);
        _uiImageInspectorEventGroup.ClarityMethod.Unsubscribe(_dataEventDispatcher, (int)EventId.ClarityEvent);
        _uiImageInspectorEventGroup.UseGainMap.Unsubscribe(_dataEventDispatcher, (int)EventId.UseGainMapChangedEvent);
        _uiImageInspectorEventGroup.FilmCurveFile.Unsubscribe(_dataEventDispatcher, (int)EventId.FilmCurveFileChangedEvent);
        _uiImageInspectorEventGroup.ColorProfileFile.Unsubscribe(_dataEventDispatcher, (int)EventId.ColorProfileFileChangedEvent);
    }

    /// <summary>
    /// Copies the changed event-group value into _config, then re-renders. Values arrive through
    /// the dispatcher after the data object changed, so the switch reads the current Data rather
    /// than the dataEvent argument.
    /// </summary>
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        switch (clientId)
        {
            case (int)EventId.ExposureChangedEvent:
                _config.Exposure = _uiImageInspectorEventGroup.Exposure.Data;
                break;
            case (int)EventId.ContrastChangedEvent:
                _config.Contrast = _uiImageInspectorEventGroup.Contrast.Data;
                break;
            case (int)EventId.BrightnessChangedEvent:
                _config.Brightness = _uiImageInspectorEventGroup.Brightness.Data;
                break;
            case (int)EventId.SaturationChangedEvent:
                _config.Saturation = _uiImageInspectorEventGroup.Saturation.Data;
                break;
            case (int)EventId.HighlightRecoveryChangedEvent:
                _config.HighlightRecovery = _uiImageInspectorEventGroup.HighlightRecovery.Data;
                break;
            case (int)EventId.ShadowRecoveryChangedEvent:
                _config.ShadowRecovery = _uiImageInspectorEventGroup.ShadowRecovery.Data;
                break;
            case (int)EventId.LightFalloffChangedEvent:
                _config.LightFalloffCorrectionEnabled = _uiImageInspectorEventGroup.LightFalloff.Data;
                break;
            case (int)EventId.RgbCurveChangedEvent:
                // SetCurveHistogram turns the UI points into the curve stored in the config; the
                // channel name selects which curve view is updated.
                _config.RGBCurve = CurvesSettings.SetCurveHistogram(_uiImageInspectorEventGroup.RGBPoints.Data, "RGB");
                break;
            case (int)EventId.LumaCurveChangedEvent:
                _config.LumaCurve =
                    CurvesSettings.SetCurveHistogram(_uiImageInspectorEventGroup.LumaPoints.Data, "Luma");
                break;
            case (int)EventId.RedCurveChangedEvent:
                _config.RedCurve = CurvesSettings.SetCurveHistogram(_uiImageInspectorEventGroup.RedPoints.Data, "Red");
                break;
            case (int)EventId.GreenCurveChangedEvent:
                _config.GreenCurve =
                    CurvesSettings.SetCurveHistogram(_uiImageInspectorEventGroup.GreenPoints.Data, "Green");
                break;
            case (int)EventId.BlueCurveChangedEvent:
                _config.BlueCurve = CurvesSettings.SetCurveHistogram(_uiImageInspectorEventGroup.BluePoints.Data, "Blue");
                break;
            case (int)EventId.LevelsChangedEvent:
                // Any of the nine level values rebuilds all three Colors from current data, so a
                // single red change still writes the green and blue channels unchanged.
                _config.BlackLevel = new Color(_uiImageInspectorEventGroup.BlackLevelRed.Data,
                    _uiImageInspectorEventGroup.BlackLevelGreen.Data, _uiImageInspectorEventGroup.BlackLevelBlue.Data);

                _config.MidtoneLevel = new Color(_uiImageInspectorEventGroup.MidtoneLevelRed.Data,
                    _uiImageInspectorEventGroup.MidtoneLevelGreen.Data,
                    _uiImageInspectorEventGroup.MidtoneLevelBlue.Data);
                _config.WhiteLevel = new Color(_uiImageInspectorEventGroup.WhiteLevelRed.Data,
                    _uiImageInspectorEventGroup.WhiteLevelGreen.Data, _uiImageInspectorEventGroup.WhiteLevelBlue.Data);
                break;
            case (int)EventId.WhiteBalanceGainChangedEvent:
                // Recomputed from scratch each time: one gain per picked point, then the mean. For
                // picks giving (2.0, 1.0, 1.5) and (2.2, 1.0, 1.3) the result is (2.1, 1.0, 1.4).
                _wbGain.Clear();
                if (_uiImageInspectorEventGroup.WhiteBalanceGainPoints.Data.Count > 0)
                {
                    foreach (var item in _uiImageInspectorEventGroup.WhiteBalanceGainPoints.Data)
                    {
                        Point2D point = new()
                        {
                            x = item.X,
                            y = item.Y,
                        };

                        // Sampling radius around each picked point, passed to PickWhiteBalanceGain
                        // unchanged.
                        int radius = 4;

                        // Sampling uses a copy with crop, output scaling and orientation
                        // neutralised, so the picked coordinates are measured against the full
                        // unrotated raw frame and the live config is left untouched.
                        var config = _config.Clone();
                        config.ResetCrop();
                        config.ResetOutputScaling();
                        config.SetOrientation(OrientationMode.Ignore);
                        var cfg = _imageConverter.RawImage.CreateConvertConfigurator(config);

                        _wbGain.Add(_imageConverter.RawImage.PickWhiteBalanceGain(cfg, point, radius));
                    }

                    float tempR = 0;
                    float tempG = 0;
                    float tempB = 0;
                    foreach ((float R, float G, float B) in _wbGain)
                    {
                        tempR += R;
                        tempG += G;
                        tempB += B;
                    }

                    // The count is at least one here because the empty case is handled in the else
                    // branch, so the division cannot be by zero.
                    tempR = tempR / _wbGain.Count;
                    tempG = tempG / _wbGain.Count;
                    tempB = tempB / _wbGain.Count;

                    // Writing the value raises WhiteBalanceGainValueChangedEvent, which stores the
                    // gain in _config on a later dispatch; until then this pass renders with the
                    // previous gain.
                    _uiImageInspectorEventGroup.WhiteBalanceGainValue.Data = (tempR, tempG, tempB);
                }
                else
                {
                    // With no picks the value becomes zero for all three channels, which is then
                    // written into the config gain.
                    _uiImageInspectorEventGroup.WhiteBalanceGainValue.Data = (0, 0, 0);
                }

                break;
            case (int)EventId.WhiteBalanceGainValueChangedEvent:
                _config.WhiteBalanceGain = new Color(_uiImageInspectorEventGroup.WhiteBalanceGainValue.Data.Red,
                    _uiImageInspectorEventGroup.WhiteBalanceGainValue.Data.Green,
                    _uiImageInspectorEventGroup.WhiteBalanceGainValue.Data.Blue);
                break;
            case (int)EventId.ShowBefore:
                // The property writes back into the same configuration data object; the notify
                // refreshes bindings on this class.
                ShowBeforeImage = _uiConfigurationEventGroup.ShowBeforeImage.Data;
                NotifyOfPropertyChange(() => ShowBeforeImage);
                break;
            case (int)EventId.SharpeningAmountEvent:
                _config.SharpeningAmount = _uiImageInspectorEventGroup.SharpeningAmount.Data;
                break;
            case (int)EventId.SharpeningRadiusEvent:
                _config.SharpeningRadius = _uiImageInspectorEventGroup.SharpeningRadius.Data;
                break;
            case (int)EventId.SharpeningThresholdEvent:
                _config.SharpeningThreshold = _uiImageInspectorEventGroup.SharpeningThreshold.Data;
                break;
            case (int)EventId.ColorNoiseReductionEvent:
                _config.ColorNoiseReductionAmount = _uiImageInspectorEventGroup.ColorNoiseReduction.Data;
                break;
            case (int)EventId.LuminanceNoiseReductionEvent:
                _config.LuminanceNoiseReductionAmount = _uiImageInspectorEventGroup.LuminanceNoiseReduction.Data;
                break;
            case (int)EventId.SinglePixelEvent:
                _config.NoiseReductionSinglePixel = _uiImageInspectorEventGroup.SinglePixel.Data;
                break;
            case (int)EventId.HaloSuppressionEvent:
                _config.HaloSuppressionAmount = _uiImageInspectorEventGroup.HaloSuppression.Data;
                break;
            case (int)EventId.WhiteBalanceModeEvent:
                _config.WhiteBalanceMode = _uiImageInspectorEventGroup.WhiteBalanceMode.Data;
                break;
            case (int)EventId.LinearPathEvent:
                _config.EnableLinearPath = _uiImageInspectorEventGroup.LinearPath.Data;
                break;
            case (int)EventId.GainEvent:
                _config.Gain = _uiImageInspectorEventGroup.Gain.Data;
                break;
            case (int)EventId.DualExposureModeEvent:
                _config.DualExposureOutput = _uiImageInspectorEventGroup.DualExposureMode.Data;
                break;
            case (int)EventId.ChromaticAberrationEvent:
                _config.ChromaticAberrationCorrectionEnabled = _uiImageInspectorEventGroup.ChromaticAberration.Data;
                break;
            case (int)EventId.ClarityEvent:
                // One id serves both clarity sources, so every change re-sends the method and
                // factor together.
                _config.SetClarity((int)_uiImageInspectorEventGroup.ClarityMethod.Data,
                    _uiImageInspectorEventGroup.ClarityFactor.Data);
                break;
            case (int)EventId.ColorProfileFileChangedEvent:
                string profileName = _uiImageInspectorEventGroup.ColorProfileFile.Data;
                // "None" and an empty name both clear the profile. A name from the drop-down is
                // joined to the profile folder; Path.Combine returns the second argument when it
                // is rooted, so a full path from a loaded config passes through unchanged.
                if (profileName != "None" && profileName != "")
                {
                    string profilePath = Path.Combine(((App)Application.Current).ColorProfileFolder, _uiImageInspectorEventGroup.ColorProfileFile.Data);
                    _config.SetIccProfile(profilePath);
                }
                else
                {
                    _config.SetIccProfile(string.Empty);
                }
                // Normalises the drop-down: a full path is reduced to its file name, which is
                // either appended to the list or written back as the selected value, raising this
                // event again with the short name.
                UpdateColorProfileList();
                break;
            case (int)EventId.FilmCurveFileChangedEvent:
                string filmCurveName = _uiImageInspectorEventGroup.FilmCurveFile.Data;
                // Same rule as the colour profile: "None" or empty clears the film curve,
                // otherwise the name is resolved against the film-curve folder.
                if (filmCurveName != "None" && filmCurveName != "")
                {
                    string filmCurvePath = Path.Combine(((App)Application.Current).FilmCurveFolder, _uiImageInspectorEventGroup.FilmCurveFile.Data);
                    _config.SetFilmCurve(filmCurvePath);
                }
                else
                {
                    _config.SetFilmCurve(string.Empty);
                }
                UpdateFilmCurveList();
                break;
            case (int)EventId.UseGainMapChangedEvent:
                // Turning the gain map on stores a fixed marker name and turning it off clears it;
                // SetDataEvents maps any non-empty name back to true.
                if (_uiImageInspectorEventGroup.UseGainMap.Data)
                {
                    _config.GainMaskFileName = "<serial>";
                }
                else
                {
                    _config.GainMaskFileName = string.Empty;
                }
                break;
        }

        // Histogram first, then image, for every event including ids without a case. Only the
        // before/after toggle leaves DirtyFlag untouched.
        Image.ConvertHistogram();
        Image.Convert();
        if (clientId != (int)EventId.ShowBefore)
            DirtyFlag = true;
        // Undo and redo states are re-announced after every event because a change may have been
        // recorded or may have cleared the redo file.
        NotifyOfPropertyChange(() => UndoEnabled);
        OnUndoEnabledChanged?.Invoke(UndoEnabled);
        NotifyOfPropertyChange(() => RedoEnabled);
        OnRedoEnabledChanged?.Invoke(RedoEnabled);
    }


    /// <summary>
    /// Writes 25000 random exposures in the range 0 to 10 from a thread-pool task, one every 25 ms,
    /// about 625 seconds in all. Each write goes through the data object, so delivery to
    /// HandleDataEvent still happens on the dispatcher thread.
    /// </summary>
    public void OnCrash()
    {
        Task.Run(() =>
        {
            Random rnd = new();
            for (int i = 0; i < 25000; i++)
            {
                float value = (float)rnd.NextDouble() * 10;

                _uiImageInspectorEventGroup.Exposure.Data = value;
                Task.Delay(25).Wait();
            }
        });
    }

    /// <summary>
    /// Loads a settings file and applies it through the event group instead of replacing _config,
    /// so each value flows through HandleDataEvent and the recorder. Parse and read failures are
    /// only logged.
    /// </summary>
    public void OnImport()
    {
        try
        {
            using (OpenFileDialog dialog = new())
            {
                dialog.FileName = "";
                dialog.InitialDirectory = Path.GetDirectoryName(_imageFilePath);
                dialog.Title = "Import Settings";
                dialog.Filter = $"Settings file (*.{Extension})|*.{Extension}|All files (*.*)|*.*";
                dialog.DefaultExt = Extension;
                if (dialog.ShowFileDialog() != DialogResult.OK)
                    return;
                var adjustments = ConvertConfig.Deserialize(File.ReadAllText(dialog.FileName));
                // The restore markers bracket the applied values so OnUndo treats the whole import
                // as one step.
                _uiImageInspectorEventGroup.RestoreClickedStart.Signal();
                SetDataEvents(adjustments, false);
                _uiImageInspectorEventGroup.RestoreClickedEnd.Signal();
                // Level and curve handles are redrawn from the imported config because their
                // widgets do not follow the point and level data by themselves.
                InitializePoints(adjustments);
            }
        }
        catch (Exception e)
        {
            Logger.LogWarning("Could not import convert config. " + e.Message);
        }
    }

    /// <summary>
    /// Writes the live config to a user-chosen file; cancelling leaves everything unchanged.
    /// </summary>
    public void OnExport()
    {
        try
        {
            using (SaveFileDialog dialog = new())
            {
                dialog.FileName = Path.GetFileNameWithoutExtension(_imageFilePath);
                dialog.InitialDirectory = Path.GetDirectoryName(_imageFilePath);
                dialog.Title = "Export Settings";
                dialog.Filter = $"Settings file (*.{Extension})|*.{Extension}|All files (*.*)|*.*";
                dialog.DefaultExt = Extension;
                if (dialog.ShowFileDialog() != DialogResult.OK)
                    return;

                // Crop and output scaling are reset on the live config itself, not on a copy,
                // before serializing; GetConvertConfig is the variant that works on a clone.
                _config.ResetCrop().ResetOutputScaling();

                string filename = dialog.FileName;
                string data = _config.Serialize();
                File.WriteAllText(filename, data);
            }
        }
        catch (Exception e)
        {
            Logger.LogError("Could not export convert config. " + e.Message);
        }
    }

    /// <summary>
    /// Applies the provider default as one bracketed, undoable step, clears the picked
    /// white-balance points, and resets the stored compound gains.
    /// </summary>
    public void OnRestoreToDefault()
    {
        ConvertConfig adjustments = _convertConfigProvider.GetDefaultConvertConfig();
        _uiImageInspectorEventGroup.RestoreClickedStart.Signal();
        SetDataEvents(adjustments, false);
        _uiImageInspectorEventGroup.RestoreClickedEnd.Signal();
        InitializePoints(adjustments);
        Image.WbItemsRaw.Clear();
        Image.UpdateWbPoints();
        if (_imageData != null)
        {
            // Zero gains make UpdateCompoundThumbnail measure the left and right luma again on the
            // next thumbnail.
            _imageData.CorrectedGainLeft = 0;
            _imageData.CorrectedGainRight = 0;
        }

        // A null set id matches none of the preview sets, so the label falls back to the selected
        // template name.
        SetSelectedConvertConfig(null);
    }

    /// <summary>
    /// Returns to the baseline as one bracketed, undoable step; unlike the default reset it keeps
    /// the picked white-balance points and stored gains.
    /// </summary>
    public void OnRestoreToSaved()
    {
        _uiImageInspectorEventGroup.RestoreClickedStart.Signal();
        SetDataEvents(_originalConfig, false);
        _uiImageInspectorEventGroup.RestoreClickedEnd.Signal();
        InitializePoints(_originalConfig);
        if (_imageData != null)
            SetSelectedConvertConfig(_imageData.LastPreviewSetId);
    }

    /// <summary>
    /// Requires ImageData, which is dereferenced without a check. The colour-balanced config is
    /// taken from the preview-analysis set, falling back to the proof-read set; SetConvertConfig
    /// then replaces both configs and restarts undo history.
    /// </summary>
    public void ResetToColorBalancing()
    {
        Logger.LogDebug("ResetToColorBalancing");
        var setId = _projectManager.PreviewAnalysisPreviewSetId;
        var convConfig = _projectManager.PreviewsManager.GetConvertConfig(_imageData.UniqueID, setId);
        if (convConfig == null)
        {
            setId = _projectManager.ProofReadPreviewSetId;
            convConfig = _projectManager.PreviewsManager.GetConvertConfig(_imageData.UniqueID, setId);
        }

        if (convConfig == null)
        {
            MessageBox.Show(18, "Adjustment", "Unable to Get Color Balanced Data");
            return;
        }

        SetSelectedConvertConfig(setId);
        SetConvertConfig(convConfig);
    }

    /// <summary>
    /// Same flow as ResetToColorBalancing with the adjustments preview set only, and the same
    /// ImageData requirement.
    /// </summary>
    public void ResetToAdjustment()
    {
        Logger.LogDebug("ResetToAdjustment");
        var setId = _projectManager.AdjustmentsPreviewSetId;
        var convConfig = _projectManager.PreviewsManager.GetConvertConfig(_imageData.UniqueID, setId);
        if (convConfig == null)
        {
            MessageBox.Show(18, "Adjustment", "Unable to Get Adjustment Data");
            return;
        }

        SetSelectedConvertConfig(setId);
        SetConvertConfig(convConfig);
    }

    /// <summary>
    /// Puts a single event-group value back to its baseline value, used by undo when no earlier log
    /// entry exists for that name. Numbers are written as ToString text, bools, enums, points and
    /// colours as JSON, each parsed by the data object's Deserialize; names without a case, such as
    /// the markers, use the data object's own default.
    /// </summary>
    private void SetToDefault(string name)
    {
        var list = DataEventBase.DataEventList;
        // DataEventList is a global lookup by event name, so the name must match a registered data
        // event or the indexer fails and the caller's catch handles it.
        DataEventBase data = list[name];

        switch (data.Name)
        {
            case "Exposure":
                data.Deserialize(_originalConfig.Exposure.ToString());
                break;
            case "Saturation":
                data.Deserialize(_originalConfig.Saturation.ToString());
                break;
            case "Brightness":
                data.Deserialize(_originalConfig.Brightness.ToString());
                break;
            case "Contrast":
                data.Deserialize(_originalConfig.Contrast.ToString());
                break;
            case "HighlightRecovery":
                data.Deserialize(_originalConfig.HighlightRecovery.ToString());
                break;
            case "ShadowRecovery":
                data.Deserialize(_originalConfig.ShadowRecovery.ToString());
                break;
            case "LightFalloff":
                var jsonLightFalloff = JsonSerializer.Serialize(_originalConfig.LightFalloffCorrectionEnabled);
                data.Deserialize(jsonLightFalloff);
                break;
            case "Enhance":
                // A positive sharpening amount in the baseline maps to true and anything else to
                // false.
                if (_originalConfig.SharpeningAmount > 0)
                {
                    var jsonEnhance = JsonSerializer.Serialize(true);
                    data.Deserialize(jsonEnhance);
                }
                else
                {
                    var jsonEnhance = JsonSerializer.Serialize(false);
                    data.Deserialize(jsonEnhance);
                }

                break;
            case "BlackLevelRed":
                data.Deserialize(_originalConfig.BlackLevel.Red.ToString());
                break;
            case "BlackLevelGreen":
                data.Deserialize(_originalConfig.BlackLevel.Green.ToString());
                break;
            case "BlackLevelBlue":
                data.Deserialize(_originalConfig.BlackLevel.Blue.ToString());
                break;
            case "WhiteLevelRed":
                data.Deserialize(_originalConfig.WhiteLevel.Red.ToString());
                break;
            case "WhiteLevelGreen":
                data.Deserialize(_originalConfig.WhiteLevel.Green.ToString());
                break;
            case "WhiteLevelBlue":
                data.Deserialize(_originalConfig.WhiteLevel.Blue.ToString());
                break;
            case "MidtoneLevelRed":
                data.Deserialize(_originalConfig.MidtoneLevel.Red.ToString());
                break;
            case "MidtoneLevelGreen":
                data.Deserialize(_originalConfig.MidtoneLevel.Green.ToString());
                break;
            case "MidtoneLevelBlue":
                data.Deserialize(_originalConfig.MidtoneLevel.Blue.ToString());
                break;
            case "RGBPoints":
                // Curves are stored as Point2D arrays, so they are converted to the WPF point list
                // the data objects hold before serializing.
                var jsonPointsRGB = JsonSerializer.Serialize(ConvertPoint2DToList(_originalConfig.RGBCurve));
                data.Deserialize(jsonPointsRGB);
                break;
            case "LumaPoints":
                var jsonPointsLuma = JsonSerializer.Serialize(ConvertPoint2DToList(_originalConfig.LumaCurve));
                data.Deserialize(jsonPointsLuma);
                break;
            case "RedPoints":
                var jsonPointsRed = JsonSerializer.Serialize(ConvertPoint2DToList(_originalConfig.RedCurve));
                data.Deserialize(jsonPointsRed);
                break;
            case "GreenPoints":
                var jsonPointsGreen = JsonSerializer.Serialize(ConvertPoint2DToList(_originalConfig.GreenCurve));
                data.Deserialize(jsonPointsGreen);
                break;
            case "BluePoints":
                var jsonPointsBlue = JsonSerializer.Serialize(ConvertPoint2DToList(_originalConfig.BlueCurve));
                data.Deserialize(jsonPointsBlue);
                break;
            case "WhiteBalanceGainValue":
                var r = _originalConfig.WhiteBalanceGain.Red;
                var g = _originalConfig.WhiteBalanceGain.Green;
                var b = _originalConfig.WhiteBalanceGain.Blue;
                var json = JsonSerializer.Serialize(new Color(r, g, b));
                data.Deserialize(json);
                break;
            case "SharpeningAmount":
                data.Deserialize(_originalConfig.SharpeningAmount.ToString());
                break;
            case "SharpeningRadius":
                data.Deserialize(_originalConfig.SharpeningRadius.ToString());
                break;
            case "SharpeningThreshold":
                data.Deserialize(_originalConfig.SharpeningThreshold.ToString());
                break;
            case "ColorNoiseReduction":
                data.Deserialize(_originalConfig.ColorNoiseReductionAmount.ToString());
                break;
            case "LuminanceNoiseReduction":
                data.Deserialize(_originalConfig.LuminanceNoiseReductionAmount.ToString());
                break;
            case "SinglePixel":
                var jsonSinglePixel = JsonSerializer.Serialize(_originalConfig.NoiseReductionSinglePixel);
                data.Deserialize(jsonSinglePixel);
                break;
            case "HaloSuppression":
                data.Deserialize(_originalConfig.HaloSuppressionAmount.ToString());
                break;
            case "Gain":
                data.Deserialize(_originalConfig.Gain.ToString());
                break;
            case "WhiteBalanceMode":
                var jsonWhiteBalanceMode = JsonSerializer.Serialize(_originalConfig.WhiteBalanceMode);
                data.Deserialize(jsonWhiteBalanceMode);
                break;
            case "DualExposureMode":
                var jsonDualExposure = JsonSerializer.Serialize(_originalConfig.DualExposureOutput);
                data.Deserialize(jsonDualExposure);
                break;
            case "ChromaticAberration":
                var jsonChromaticAberration = JsonSerializer.Serialize(_originalConfig.ChromaticAberrationCorrectionEnabled);
                data.Deserialize(jsonChromaticAberration);
                break;
            case "LinearPath":
                var jsonLinearPath = JsonSerializer.Serialize(_originalConfig.EnableLinearPath);
                data.Deserialize(jsonLinearPath);
                break;
            case "ClarityFactor":
                data.Deserialize(_originalConfig.Clarity.Factor.ToString());
                break;
            case "ClarityMethod":
                data.Deserialize(_originalConfig.Clarity.Method.ToString());
                break;
            case "ColorProfileFile":
                var jsonIccProfile = JsonSerializer.Serialize(_originalConfig.IccProfileFileName);
                data.Deserialize(jsonIccProfile);
                break;
            case "FilmCurveFile":
                var jsonFilmCurve = JsonSerializer.Serialize(_originalConfig.FilmCurveFileName);
                data.Deserialize(jsonFilmCurve);
                break;
            default:
                data.SetToDefault();
                break;
        }
    }

    /// <summary>
    /// Undoes the last step by replaying earlier log entries. The recorder is stopped first so the
    /// replayed values are not logged; the step's entries are then moved to the redo file and the
    /// recorder resumes on the shortened log. Any exception is logged, and a failure part way
    /// through leaves the recorder stopped.
    /// </summary>
    public void OnUndo()
    {
        try
        {
            _recorderUndo.Stop();
            _recorderUndo.Close();
            _playerUndo = new DataEventPlayer(_pathUndo);

            // Both reads see the same file, so the count equals lines.Length; the count is kept as
            // the end of the range moved to redo.
            _lineCountInUndo = File.ReadLines(_pathUndo).Count();
            var lines = File.ReadAllLines(_pathUndo);

            int timesToUndoAtLastStop = 0;

            // Starts at the last entry. For a step made of one value it stays there; for a group
            // it is moved back to the group's start marker.
            int? start = _lineCountInUndo - 1;
            LogEntry
                line = JsonSerializer.Deserialize<LogEntry>(lines[start
                    .Value]); //Last logEntry added to undo. CurveDraggedStop, SliderDraggedStop or RestoreClickedEnd
            LogEntry previousLine = new();
            // A stop marker means the last step was a group. previousLine is the entry just before
            // the stop, the last value changed inside the group.
            if (line.Name == "CurveDraggedStop" ||
                line.Name == "SliderDraggedStop" ||
                line.Name == "RestoreClickedEnd" ||
                line.Name == "AutoClickedEnd" ||
                line.Name == "WbDraggedStop" ||
                line.Name == "LevelsDraggedStop")
            {
                previousLine = JsonSerializer.Deserialize<LogEntry>(lines[start.Value - 1]);
                var tempStart = start;
                LogEntry tempLog = JsonSerializer.Deserialize<LogEntry>(lines[start.Value]);
                timesToUndoAtLastStop = 0;
                // Counts entries backwards from the stop up to and including the nearest start
                // marker. For a drag logged at indices 6 to 9 the loop reads 9, 8, 7 and 6, giving
                // 4, and start becomes 9 - 3 = 6.
                do
                {
                    tempLog = JsonSerializer.Deserialize<LogEntry>(lines[tempStart.Value]);
                    timesToUndoAtLastStop++;
                    tempStart--;
                } while (
                    tempLog.Name != "CurveDragged" &&
                    tempLog.Name != "SliderDragged" &&
                    tempLog.Name != "RestoreClickedStart" &&
                    tempLog.Name != "AutoClickedStart" &&
                    tempLog.Name != "WbDragged" &&
                    tempLog.Name != "LevelsDragged"
                ); //timesToUndoAtLastStop takes the length of the Drag or Restore
                start -= timesToUndoAtLastStop - 1;
            }
            else
            {
                timesToUndoAtLastStop = 1;
            }

            // Entries before the undone step, the history that still stands; the last entry of a
            // name here is that value's state before the step.
            var newLines = new List<LogEntry>();
            for (var i = 0; i < start; i++)
            {
                newLines.Add(JsonSerializer.Deserialize<LogEntry>(lines[i]));
            }

            if (line.Name == "CurveDraggedStop" || 
                line.Name == "SliderDraggedStop" || 
                line.Name == "WbDraggedStop" || 
                line.Name == "LevelsDraggedStop")
            {
                // For a drag only the value named by previousLine is restored: its last earlier
                // entry is replayed, found at index temp and passed to Play as temp + 1, the
                // index-plus-one form every Play call here uses. With no earlier entry the
                // baseline value is used.
                if (newLines.Count((i => i.Name == previousLine.Name)) != 0)
                {
                    var item = newLines.Last(l => l.Name == previousLine.Name);
                    int temp = newLines.IndexOf(item);

                    _playerUndo.Start(1);
                    _playerUndo.Play(temp + 1);
                }
                else
                {
                    SetToDefault(previousLine.Name);
                }
            }
            else if (line.Name == "AutoClickedEnd")
            {
                // Undoing an auto-levels group restores the previous auto-levels group when one
                // exists. With an earlier AutoClickedStart at 3 and AutoClickedEnd at 10, Start
                // gets 10 - 3 - 1 = 6 entries and Play gets 5, the index-plus-one of entry 4, the
                // first after the start marker.
                if (newLines.Count((i => i.Name == line.Name)) != 0)
                {
                    var item = newLines.Last(l => l.Name == line.Name);
                    int temp = newLines.IndexOf(item);

                    var item2 = newLines.Last(l => l.Name == "AutoClickedStart");
                    int temp2 = newLines.IndexOf(item2);

                    _playerUndo.Start(temp - temp2 - 1);
                    _playerUndo.Play(temp2 + 2);
                }
                else
                {
                    // Without an earlier auto group, each black and white level is restored
                    // separately from its last earlier entry or from the baseline.
                    List<string> levelsList = new() { "WhiteLevelRed", "BlackLevelRed", "WhiteLevelGreen", "BlackLevelGreen", "WhiteLevelBlue", "BlackLevelBlue" };
                    foreach (var level in levelsList)
                    {
                        if (newLines.Count(i => i.Name == level) != 0)
                        {
                            // The player is aborted and recreated before each replay because each
                            // replay starts and plays once.
                            _playerUndo.Abort();
                            _playerUndo = new DataEventPlayer(_pathUndo);

                            var item = newLines.Last(l => l.Name == level);
                            int temp = newLines.IndexOf(item);

                            _playerUndo.Start(1);
                            _playerUndo.Play(temp + 1);
                        }
                        else
                        {
                            SetToDefault(level);
                        }
                    }
                }
            }
            else if (line.Name == "RestoreClickedEnd")
            {
                // After a restore group, every recorded event, markers included, is put back from
                // its last earlier entry or reset to the baseline, because a restore can change
                // any value.
                foreach (var data in _recorderDataEvents)
                {
                    if (newLines.Count((i => i.Name == data.Name)) != 0)
                    {
                        _playerUndo.Abort();
                        _playerUndo = new DataEventPlayer(_pathUndo);

                        var item = newLines.Last(l => l.Name == data.Name);
                        int temp = newLines.IndexOf(item);

                        _playerUndo.Start(1);
                        _playerUndo.Play(temp + 1);
                    }
                    else
                    {
                        SetToDefault(data.Name);
                    }
                }
            }
            else if (timesToUndoAtLastStop == 1)
            {
                // A single value is restored from its last earlier entry, or from the baseline
                // when the undone entry was its first.
                if (newLines.Count((i => i.Name == line.Name)) != 0)
                {
                    var item = newLines.Last(l => l.Name == line.Name);
                    int temp = newLines.IndexOf(item);

                    _playerUndo.Start(timesToUndoAtLastStop);
                    _playerUndo.Play(temp + 1);
                }
                else
                {
                    SetToDefault(line.Name);
                }
            }
            else
            {
                if (newLines.Count((i => i.Name == line.Name)) != 0)
                {
                    var item = newLines.Last(l => l.Name == line.Name);
                    int temp = newLines.IndexOf(item);

                    _playerUndo.Start(timesToUndoAtLastStop);
                    _playerUndo.Play(temp);
                }
                else
                {
                    for (int i = start.Value; i < start.Value + timesToUndoAtLastStop; i++)
                    {
                        LogEntry logEntry = JsonSerializer.Deserialize<LogEntry>(lines[i]);
                        SetToDefault(logEntry.Name); //We need to do this if there is no changes in the first LogEntry of undoStack to know which is the first LogEntry                                                                            
                    }
                }
            }

            // Replayed values change only the data objects, so the curve, level and white-balance
            // widgets for the undone step are re-initialised from the current data.
            if (line.Name == "CurveDraggedStop")
            {
                CurvesSettings.RgbCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.RGBPoints.Data));
                CurvesSettings.LumaCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.LumaPoints.Data));
                CurvesSettings.RedCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.RedPoints.Data));
                CurvesSettings.GreenCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.GreenPoints.Data));
                CurvesSettings.BlueCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.BluePoints.Data));
            }
            else if (line.Name == "RGBPoints")
            {
                CurvesSettings.RgbCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.RGBPoints.Data));
            }
            else if (line.Name == "LumaPoints")
            {
                CurvesSettings.LumaCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.LumaPoints.Data));
            }
            else if (line.Name == "RedPoints")
            {
                CurvesSettings.RedCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.RedPoints.Data));
            }
            else if (line.Name == "GreenPoints")
            {
                CurvesSettings.GreenCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.GreenPoints.Data));
            }
            else if (line.Name == "BluePoints")
            {
                CurvesSettings.BlueCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.BluePoints.Data));
            }
            else if (line.Name == "AutoClickedEnd" ||
              line.Name == "BlackLevelRed" ||
              line.Name == "BlackLevelGreen" ||
              line.Name == "BlackLevelBlue" ||
              line.Name == "WhiteLevelRed" ||
              line.Name == "WhiteLevelGreen" ||
              line.Name == "WhiteLevelBlue" ||
              line.Name == "MidtoneLevelRed" ||
              line.Name == "MidtoneLevelGreen" ||
              line.Name == "MidtoneLevelBlue" ||
              line.Name == "LevelsDraggedStop")
            {
                // Black and white levels are stored as fractions and placed as bin positions: with
                // 256 bins a black level of 0.05 sits at 12.8. Without a histogram 512 bins are
                // assumed.
                var bins = LevelsSettings.RedHistogram != null ? LevelsSettings.RedHistogram.Length : 512;
                LevelsSettings.RedLevelsHistogram.Initialize(_uiImageInspectorEventGroup.BlackLevelRed.Data * bins,
                    _uiImageInspectorEventGroup.WhiteLevelRed.Data * bins,
                    _uiImageInspectorEventGroup.MidtoneLevelRed.Data, bins);
                LevelsSettings.GreenLevelsHistogram.Initialize(_uiImageInspectorEventGroup.BlackLevelGreen.Data * bins,
                    _uiImageInspectorEventGroup.WhiteLevelGreen.Data * bins,
                    _uiImageInspectorEventGroup.MidtoneLevelGreen.Data, bins);
                LevelsSettings.BlueLevelsHistogram.Initialize(_uiImageInspectorEventGroup.BlackLevelBlue.Data * bins,
                    _uiImageInspectorEventGroup.WhiteLevelBlue.Data * bins,
                    _uiImageInspectorEventGroup.MidtoneLevelBlue.Data, bins);
            }
            else if (line.Name == "WbDraggedStop" || line.Name == "WhiteBalanceGainPoints")
            {
                Image.InitializeWhiteBalance(_uiImageInspectorEventGroup.WhiteBalanceGainPoints.Data);
            }
            else if (line.Name == "RestoreClickedEnd")
            {
                var bins = LevelsSettings.RedHistogram != null ? LevelsSettings.RedHistogram.Length : 512;
                LevelsSettings.RedLevelsHistogram.Initialize((_uiImageInspectorEventGroup.BlackLevelRed.Data * bins),
                    (_uiImageInspectorEventGroup.WhiteLevelRed.Data * bins),
                    (_uiImageInspectorEventGroup.MidtoneLevelRed.Data), bins);
                LevelsSettings.GreenLevelsHistogram.Initialize((_uiImageInspectorEventGroup.BlackLevelGreen.Data * bins),
                    (_uiImageInspectorEventGroup.WhiteLevelGreen.Data * bins),
                    (_uiImageInspectorEventGroup.MidtoneLevelGreen.Data), bins);
                LevelsSettings.BlueLevelsHistogram.Initialize((_uiImageInspectorEventGroup.BlackLevelBlue.Data * bins),
                    (_uiImageInspectorEventGroup.WhiteLevelBlue.Data * bins),
                    (_uiImageInspectorEventGroup.MidtoneLevelBlue.Data), bins);

                CurvesSettings.RgbCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.RGBPoints.Data));
                CurvesSettings.LumaCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.LumaPoints.Data));
                CurvesSettings.RedCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.RedPoints.Data));
                CurvesSettings.GreenCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.GreenPoints.Data));
                CurvesSettings.BlueCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.BluePoints.Data));

                Image.InitializeWhiteBalance(_uiImageInspectorEventGroup.WhiteBalanceGainPoints.Data);
            }

            // The undone entries, from the step's first index to the end, are appended to the redo
            // file and listed in RedoStack in their original order.
            _playerUndo.Abort();
            for (int i = start.Value; i < _lineCountInUndo; ++i)
            {
                _redoFile?.WriteLine(lines[i]);
                LogEntry temp = JsonSerializer.Deserialize<LogEntry>(lines[i]);
                RedoStack.Add((temp.Name + ": " + temp.Data));
            }

            // The recorder is restarted on the same file with start, the index of the first undone
            // entry, and re-armed with every event before it starts again.
            _recorderUndo.Restart(_pathUndo, start.Value);
            foreach (var item in _recorderDataEvents)
                _recorderUndo.AddDataEvent(item);
            _recorderUndo.Start();
        }
        catch (Exception e)
        {
            Logger.LogWarning("Exception in undo. " + e.Message);
        }
    }

    /// <summary>
    /// Redoes the most recently undone step, which is the last group in the redo file because
    /// OnUndo appends each undone step after the earlier ones. The replay runs with the recorder
    /// active, so the entries are logged as new undo history.
    /// </summary>
    public void OnRedo()
    {
        try
        {
            // The writer is flushed and closed so the file read below holds every appended line.
            _redoFile?.Flush();
            _redoFile?.Close();
            _playerRedo = new DataEventPlayer(_pathRedo);
            var c = File.ReadLines(_pathRedo).Count();
            var lines = File.ReadAllLines(_pathRedo);
            _numOfLinesInRedo = 0;

            // Group detection matches OnUndo: from a stop marker the loop counts back to the start
            // marker. For an 8-line file whose last group occupies 5 to 7, the count is 3, start
            // becomes 5, and Play receives 6.
            int start = c - 1;
            LogEntry line =
                JsonSerializer.Deserialize<LogEntry>(lines[start]); //Last logEntry added. CurveDraggedStop

            if (line.Name == "CurveDraggedStop" || 
                line.Name == "SliderDraggedStop" || 
                line.Name == "RestoreClickedEnd" ||
                line.Name == "AutoClickedEnd" ||
                line.Name == "WbDraggedStop" || 
                line.Name == "LevelsDraggedStop")
            {
                var tempStart = start;
                LogEntry tempLine = JsonSerializer.Deserialize<LogEntry>(lines[start]); //Last logEntry added. CurveDraggedStop
                _numOfLinesInRedo = 0;
                do
                {
                    tempLine = JsonSerializer.Deserialize<LogEntry>(lines[tempStart]);
                    _numOfLinesInRedo++;
                    tempStart--;
                } while (
                    tempLine.Name != "CurveDragged" &&
                    tempLine.Name != "SliderDragged" &&
                    tempLine.Name != "RestoreClickedStart" &&
                    tempLine.Name != "AutoClickedStart" &&
                    tempLine.Name != "WbDragged" &&
                    tempLine.Name != "LevelsDragged"
                ); //_numOfLinesInRedo takes the length of the Drag or Restore
                start = start - _numOfLinesInRedo + 1;
            }
            else
            {
                _numOfLinesInRedo = 1;
            }


            // Marks the coming recorder changes as redo replay, so UpdateUndoEnabled keeps the
            // rest of the redo file.
            _addedByRedo.Add(true);
            _playerRedo.Start(_numOfLinesInRedo);
            _playerRedo.Play(start + 1);

            if (line.Name == "CurveDraggedStop")
            {
                CurvesSettings.RgbCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.RGBPoints.Data));
                CurvesSettings.LumaCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.LumaPoints.Data));
                CurvesSettings.RedCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.RedPoints.Data));
                CurvesSettings.GreenCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.GreenPoints.Data));
                CurvesSettings.BlueCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.BluePoints.Data));
            }
            else if (line.Name == "RGBPoints")
            {
                CurvesSettings.RgbCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.RGBPoints.Data));
            }
            else if (line.Name == "LumaPoints")
            {
                CurvesSettings.LumaCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.LumaPoints.Data));
            }
            else if (line.Name == "RedPoints")
            {
                CurvesSettings.RedCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.RedPoints.Data));
            }
            else if (line.Name == "GreenPoints")
            {
                CurvesSettings.GreenCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.GreenPoints.Data));
            }
            else if (line.Name == "BluePoints")
            {
                CurvesSettings.BlueCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.BluePoints.Data));
            }
            else if (line.Name == "AutoClickedEnd" ||
               line.Name == "BlackLevelRed" ||
               line.Name == "BlackLevelGreen" ||
               line.Name == "BlackLevelBlue" ||
               line.Name == "WhiteLevelRed" ||
               line.Name == "WhiteLevelGreen" ||
               line.Name == "WhiteLevelBlue" ||
               line.Name == "MidtoneLevelRed" ||
               line.Name == "MidtoneLevelGreen" ||
               line.Name == "MidtoneLevelBlue" ||
               line.Name == "LevelsDraggedStop")
            {
                var bins = LevelsSettings.RedHistogram != null ? LevelsSettings.RedHistogram.Length : 512;
                LevelsSettings.RedLevelsHistogram.Initialize(_uiImageInspectorEventGroup.BlackLevelRed.Data * bins,
                    _uiImageInspectorEventGroup.WhiteLevelRed.Data * bins,
                    _uiImageInspectorEventGroup.MidtoneLevelRed.Data, bins);
                LevelsSettings.GreenLevelsHistogram.Initialize(_uiImageInspectorEventGroup.BlackLevelGreen.Data * bins,
                    _uiImageInspectorEventGroup.WhiteLevelGreen.Data * bins,
                    _uiImageInspectorEventGroup.MidtoneLevelGreen.Data, bins);
                LevelsSettings.BlueLevelsHistogram.Initialize(_uiImageInspectorEventGroup.BlackLevelBlue.Data * bins,
                    _uiImageInspectorEventGroup.WhiteLevelBlue.Data * bins,
                    _uiImageInspectorEventGroup.MidtoneLevelBlue.Data, bins);
            }
            else if (line.Name == "WbDraggedStop" || line.Name == "WhiteBalanceGainPoints")
            {
                Image.InitializeWhiteBalance(_uiImageInspectorEventGroup.WhiteBalanceGainPoints.Data);
            }
            else if (line.Name == "RestoreClickedEnd")
            {
                var bins = LevelsSettings.RedHistogram != null ? LevelsSettings.RedHistogram.Length : 512;
                LevelsSettings.RedLevelsHistogram.Initialize((_uiImageInspectorEventGroup.BlackLevelRed.Data * bins),
                    (_uiImageInspectorEventGroup.WhiteLevelRed.Data * bins),
                    (_uiImageInspectorEventGroup.MidtoneLevelRed.Data), bins);
                LevelsSettings.GreenLevelsHistogram.Initialize((_uiImageInspectorEventGroup.BlackLevelGreen.Data * bins),
                    (_uiImageInspectorEventGroup.WhiteLevelGreen.Data * bins),
                    (_uiImageInspectorEventGroup.MidtoneLevelGreen.Data), bins);
                LevelsSettings.BlueLevelsHistogram.Initialize((_uiImageInspectorEventGroup.BlackLevelBlue.Data * bins),
                    (_uiImageInspectorEventGroup.WhiteLevelBlue.Data * bins),
                    (_uiImageInspectorEventGroup.MidtoneLevelBlue.Data), bins);

                CurvesSettings.RgbCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.RGBPoints.Data));
                CurvesSettings.LumaCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.LumaPoints.Data));
                CurvesSettings.RedCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.RedPoints.Data));
                CurvesSettings.GreenCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.GreenPoints.Data));
                CurvesSettings.BlueCurvesViewModel.Initialize(ConvertListToPoint2D(_uiImageInspectorEventGroup.BluePoints.Data));
                Image.InitializeWhiteBalance(_uiImageInspectorEventGroup.WhiteBalanceGainPoints.Data);
            }

            _playerRedo.Abort();
            try
            {
                // The file is reopened without append and refilled below with everything before
                // the redone step, so it stays in step with RedoStack.
                _redoFile = new StreamWriter(_pathRedo, false);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Unable to open redo file. " + e.Message);
                _redoFile = null;
            }

            RedoStack.Clear();
            for (int i = 0; i < start; ++i)
            {
                _redoFile?.WriteLine(lines[i]);
                LogEntry temp = JsonSerializer.Deserialize<LogEntry>(lines[i]);
                RedoStack.Add((temp.Name + ": " + temp.Data));
            }

            NotifyOfPropertyChange(() => RedoEnabled);
            OnRedoEnabledChanged?.Invoke(RedoEnabled);
        }
        catch (Exception e)
        {
            Logger.LogWarning("Exception in Redo. " + e.Message);
        }
    }

    /// <summary>
    /// Called on every recorder change. A change made by the user, with no redo flag and no
    /// replayed entries pending, empties the redo file and RedoStack, because a new edit
    /// invalidates the undone steps.
    /// </summary>
    public void UpdateUndoEnabled()
    {
        if (_addedByRedo.Count is 0 || !_addedByRedo.Last())
        {
            if (_numOfLinesInRedo == 0)
            {
                _redoFile?.Flush();
                _redoFile?.Close();
                try
                {
                    _redoFile = new StreamWriter(_pathRedo, false);
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Unable to open redo file. " + e.Message);
                    _redoFile = null;
                }

                RedoStack.Clear();
            }
        }

        // Pops one redo flag per change, keeping a single false entry as the floor. After OnRedo
        // replays 3 entries the flags are false, true and the count is 3: the first change pops
        // true, and the next two are protected by the count going 2, 1, 0.
        if (_addedByRedo.Count > 1)
            _addedByRedo.RemoveAt(_addedByRedo.Count - 1);
        else
        {
            _addedByRedo.Clear();
            _addedByRedo.Add(false);
        }


        if (_numOfLinesInRedo > 0)
            _numOfLinesInRedo--;

        NotifyOfPropertyChange(() => UndoEnabled);
        OnUndoEnabledChanged?.Invoke(UndoEnabled);
        NotifyOfPropertyChange(() => RedoEnabled);
        OnRedoEnabledChanged?.Invoke(RedoEnabled);
    }

    /// <summary>
    /// Adopts the current config as the new baseline even when nothing changed, then writes it to
    /// the project entry or the sidecar file only when DirtyFlag is set.
    /// </summary>
    public void OnMenuItemSave()
    {
        // The baseline is cloned before crop and output scaling are reset, so it keeps the current
        // crop while the saved text does not.
        _originalConfig = _config.Clone();
        _config.ResetCrop().ResetOutputScaling();
        Logger.LogInformation($"Save: {_imageFilePath}");

        if (!DirtyFlag)
            return;

        if (_imageData != null)
        {
            _imageData.SetConvertConfig(_config.Serialize());
            DirtyFlag = false;
            OnSave?.Invoke(_imageData);
        }
        else
        {
            // Without a project the user is told where the file goes before it is written;
            // DirtyFlag stays set when the write fails.
            string convertConfigBuffer = _config.Serialize();
            MessageBox.Show(18,
                "Saving image adjustments",
                "No project to store adjustments.\n Saving adjustments in file "
                + AdjustmentPath,
                Window);
            try
            {
                File.WriteAllText(AdjustmentPath, convertConfigBuffer);
                DirtyFlag = false;
            }
            catch (Exception e)
            {
                MessageBox.Show(18,
                    "Error when saving image adjustments",
                    "Something went wrong. Adjustments are not saved\n"
                    + e.Message, Window);
                Logger.LogWarning($"Could not save image adjustments to file " + e.Message);
            }
        }

        // Gives the view model the new baseline and re-renders, which is what the before view
        // compares against.
        Image.UpdateOriginal(ref _originalConfig);
        Image.Convert();
    }

    public void OnMenuItemZoomToFit()
    {
        Image.ImageCropCalculator.ZoomToFit();
        Image.Convert();
    }

    /// <summary>
    /// Writes pending changes without updating the baseline or clearing DirtyFlag, and shows a
    /// message only on failure. OnSave is raised only when another image is about to be opened.
    /// </summary>
    public void SaveBeforeClosing(bool openNew = false)
    {
        _config.ResetCrop().ResetOutputScaling();
        Logger.LogInformation($"Save: {_imageFilePath}");

        if (!DirtyFlag)
            return;

        if (_imageData != null)
        {
            _imageData.SetConvertConfig(_config.Serialize());
            if (openNew)
                OnSave?.Invoke(_imageData);
        }
        else
        {
            string convertConfigBuffer = _config.Serialize();
            try
            {
                File.WriteAllText(AdjustmentPath, convertConfigBuffer);
            }
            catch (Exception e)
            {
                MessageBox.Show(18,
                    "Error when saving image adjustments",
                    "Something went wrong. Adjustments are not saved", Window);
                Logger.LogWarning($"Could not save image adjustments to file " + e.Message);
            }
        }
    }

    /// <summary>
    /// Clears the considered memory that the ImageAdjustment window is using
    /// </summary>
    public void Close()
    {
        // Releases the thumbnail bitmap held on the project entry, closes the undo and redo files,
        // unsubscribes, clears the level and curve widgets and disposes the converter. The
        // ImageViewModel handlers stay attached.
        if (_imageData != null)
        {
            _imageData.PreviewBitmap = null;
        }

        try
        {
            _recorderUndo.Stop();
            _recorderUndo.Close();
            _redoFile?.Flush();
            _redoFile?.Close();
        }
        catch (Exception e)
        {
            Logger.LogWarning("Could not close undo/redo files. " + e.Message);
        }

        // Unsubscribing after closing the recorder keeps the files closed even when event delivery
        // fails.
        UnsubscribeToEvents();
        ClearPoints();

        if (_imageConverter != null)
        {
            _imageConverter.Dispose();
            _imageConverter = null;
        }
    }

    /// <summary>
    /// Tears down the current image in the order that OpenImage needs: files closed, subscriptions
    /// removed, converter disposed and ImageViewModel handlers detached, since OpenImage creates a
    /// new view model.
    /// </summary>
    public void OpenNewImage(ImageData imageData, string imageFilePath, Rotation rotation)
    {
        _recorderUndo.Stop();
        _recorderUndo.Close();
        _redoFile?.Flush();
        _redoFile?.Close();
        UnsubscribeToEvents();
        if (_imageConverter != null)
        {
            _imageConverter.Dispose();
            _imageConverter = null;
        }

        Image.OnUpdatePreview -= UpdatePreview;
        Image.OnGenerateThumbnail -= UpdateThumbnailAsync;
        Image.OnChangedHistogram -= UpdateHistogram;
        Image.OnPickerPressed -= UpdatePicker;
        Image.OnPickerRemove -= RemovePicker;

        OpenImage(imageData, imageFilePath, rotation);
    }

    /// <summary>
    /// Repeats the constructor's loading for another image but keeps the existing settings panels
    /// and profile lists. It expects subscriptions to be removed already, as OpenNewImage does,
    /// because it subscribes again.
    /// </summary>
    public void OpenImage(ImageData imageData, string imageFilePath, Rotation rotation)
    {
        _imageFilePath = imageFilePath;
        _imageData = imageData;
        _rotation = rotation;
        // Both configs are cleared first so a failed load reaches the default fallback instead of
        // keeping the previous image's values.
        _config = null;
        _originalConfig = null;
        if (imageData != null)
        {
            try
            {
                _config = imageData.GetConvertConfig();
                _originalConfig = _config.Clone();
            }
            catch (Exception e)
            {
                Logger.LogWarning("Unable to deserialize convertConfig", e.Message);
            }
        }
        else
        {
            try
            {
                AdjustmentPath = Path.GetDirectoryName(_imageFilePath) + "\\" +
                                 Path.GetFileNameWithoutExtension(_imageFilePath) + ".ixp";
                if (File.Exists(AdjustmentPath))
                {
                    var buffer = File.ReadAllText(AdjustmentPath);
                    _config = ConvertConfig.Deserialize(buffer);
                    _originalConfig = ConvertConfig.Deserialize(buffer);
                }
            }
            catch (FileNotFoundException e)
            {
                Logger.LogWarning("ImageAdjustments could not find convert config. " + e.Message);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Unable to deserialize .ixp file", e.Message);
            }
        }

        if (_config == null)
        {
            _config = _convertConfigProvider.GetDefaultConvertConfig();
            _originalConfig = _convertConfigProvider.GetDefaultConvertConfig();
        }

        _config.GeometricCorrectionEnabled = false;
        _imageConverter = ImageConverter.Create(_imageFilePath, rotation);
        if (_imageConverter == null)
        {
            Logger.LogWarning("Exception: Could not open image");
            throw new NotSupportedException("Could not open image");
        }

        Preview = _imageConverter.Preview;

        GetPreviewImageFormat();

        Image = new ImageViewModel(ref _config,
                                   _originalConfig,
                                   _imageConverter,
                                   _uiConfigurationEventGroup,
                                   _uiImageInspectorEventGroup,
                                   _projectEventGroup,
                                   rotation);
        Image.OnUpdatePreview += UpdatePreview;
        Image.OnGenerateThumbnail += UpdateThumbnailAsync;
        Image.OnChangedHistogram += UpdateHistogram;
        Image.OnPickerPressed += UpdatePicker;
        Image.OnPickerRemove += RemovePicker;
        // Unlike the constructor, the histogram and image are converted right away, since the
        // window is already showing.
        Image.Output = OnlyGenerateThumbnail ? ImageViewModel.OutputType.Thumbnail : ImageViewModel.OutputType.Image;
        Image.ConvertHistogram();
        Image.Convert();
        UpdateSelectedConvertConfig();

        // Bindings to Image are refreshed because the property was replaced with a new view model.
        NotifyOfPropertyChange(() => Image);

        OriginalWidth = Image.ImageWidth;
        OriginalHeight = Image.ImageHeight;

        // Values are pushed before SubscribeToEvents and before the new recorder exists, so they
        // neither reach HandleDataEvent nor enter undo history.
        SetDataEvents(_config, true);
        InitializePoints(_config);
        CurvesSettings.SetUpCurves();
        DirtyFlag = false;
        SubscribeToEvents();
        RestartUndoAndRedo();
    }

    /// <summary>
    /// Starts a fresh history: a new recorder on the undo path, an emptied redo file and an empty
    /// RedoStack. The undo file is not emptied here, unlike in the constructor.
    /// </summary>
    private void RestartUndoAndRedo()
    {
        // open file for recording actions to undo
        _recorderUndo?.Close();
        // Each new recorder needs the change callback and the full event list before Start.
        _recorderUndo = new DataEventRecorder(_pathUndo);
        _recorderUndo.OnChanged += UpdateUndoEnabled;
        foreach (var item in _recorderDataEvents) 
            _recorderUndo.AddDataEvent(item);
        // The old collection is emptied before it is replaced so views still bound to it do not
        // show stale entries.
        UndoStack.Clear();
        _recorderUndo.Start();
        UndoStack = _recorderUndo.UndoStack;
        NotifyOfPropertyChange(() => UndoEnabled);
        OnUndoEnabledChanged?.Invoke(UndoEnabled);
        NotifyOfPropertyChange(() => UndoStack);

        // open file for recording actions to redo
        try
        {
            // The old writer is closed before the file is truncated, and the new one appends for
            // OnUndo.
            _redoFile?.Close();
            File.WriteAllText(_pathRedo, string.Empty);
            _redoFile = new StreamWriter(_pathRedo, true);
        }
        catch (Exception e)
        {
            Logger.LogWarning("Unable to open redo file. " + e.Message);
            _redoFile = null;
        }

        RedoStack.Clear();
        NotifyOfPropertyChange(() => RedoEnabled);
        OnRedoEnabledChanged?.Invoke(RedoEnabled);
    }

    /// <summary>
    /// Fills the profile list with "None" followed by each .icm file name in the application's
    /// profile folder, then selects "None". A failure shows a message and logs it; the list may
    /// then be partly filled.
    /// </summary>
    private void InitializeColorProfiles()
    {
        try
        {
            List<FileInfo> files = new DirectoryInfo(((App)Application.Current).ColorProfileFolder).GetFiles("*.icm").ToList();
            ColorProfileList.Clear();
            ColorProfileList.Add("None");

            foreach (FileInfo f in files)
            {
                ColorProfileList.Add($"{f.Name}");
            }

            _uiImageInspectorEventGroup.ColorProfileFile.Data = ColorProfileList[0];
        }
        catch (Exception e)
        {
            MessageBox.Show(-1, "Color Profiles", "Unable to read color profiles");
            Logger.LogWarning("Unable to read color profiles: " + e.Message);
        }
    }

    /// <summary>
    /// Keeps the drop-down consistent with the selected profile. Empty selects "None"; a full path
    /// is reduced to its file name. An unknown name is appended to the list, while a known name is
    /// written back as the selection.
    /// </summary>
    private void UpdateColorProfileList()
    {
        string t = _uiImageInspectorEventGroup.ColorProfileFile.Data;
        if (string.IsNullOrEmpty(t))
        {
            _uiImageInspectorEventGroup.ColorProfileFile.Data = ColorProfileList[0];
        }
        else
        {
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(t)))
            {
                t = Path.GetFileName(t);
            }
            if (!ColorProfileList.Contains(t))
            {
                ColorProfileList.Add(t);
            }
            else
            {
                _uiImageInspectorEventGroup.ColorProfileFile.Data = t;
            }
        }
    }

    /// <summary>
    /// Same as InitializeColorProfiles for .fcrv film-curve files.
    /// </summary>
    private void InitializeFilmCurves()
    {
        try
        {
            List<FileInfo> files = new DirectoryInfo(((App)Application.Current).FilmCurveFolder).GetFiles("*.fcrv").ToList();
            FilmCurveList.Clear();

            FilmCurveList.Add("None");
            foreach (FileInfo f in files)
            {
                FilmCurveList.Add($"{f.Name}");
            }

            _uiImageInspectorEventGroup.FilmCurveFile.Data = FilmCurveList[0];
        }
        catch (Exception e)
        {
            MessageBox.Show(-1, "Film Curves", "Unable to read film curves");
            Logger.LogWarning("Unable to read film curves: " + e.Message);
        }
    }

    /// <summary>
    /// Same rule as UpdateColorProfileList for film curves.
    /// </summary>
    private void UpdateFilmCurveList()
    {
        string t = _uiImageInspectorEventGroup.FilmCurveFile.Data;
        if (string.IsNullOrEmpty(t))
        {
            _uiImageInspectorEventGroup.FilmCurveFile.Data = FilmCurveList[0];
        }
        else
        {
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(t)))
            {
                t = Path.GetFileName(t);
            }
            if (!FilmCurveList.Contains(t))
            {
                FilmCurveList.Add(t);
            }
            else
            {
                _uiImageInspectorEventGroup.FilmCurveFile.Data = t;
            }
        }
    }

    /// <summary>
    /// Signals the start marker the recorder logs, so OnUndo can find where a slider drag began.
    /// </summary>
    public void DragStarted()
    {
        _uiImageInspectorEventGroup.SliderDragged.Signal();
    }

    public void DragStopped()
    {
        _uiImageInspectorEventGroup.SliderDraggedStop.Signal();
    }

    /// <summary>
    /// Resets both the picked points and the gain to their data objects' defaults and clears the
    /// picker rectangles drawn on the image.
    /// </summary>
    public void RestoreWhiteBalance()
    {
        _uiImageInspectorEventGroup.WhiteBalanceGainPoints.SetToDefault();
        _uiImageInspectorEventGroup.WhiteBalanceGainValue.SetToDefault();
        Image.WbItemsRaw.Clear();
        Image.UpdateWbPoints();
    }

    /// <summary>
    /// Converts the picker rectangles to plain points; writing them starts the gain recomputation
    /// in HandleDataEvent.
    /// </summary>
    public void UpdatePicker(ObservableCollection<ImageViewModel.RectItem> points)
    {
        List<Point> temp = new();

        foreach (var p in points)
        {
            temp.Add(new Point(p.X, p.Y));
        }

        _uiImageInspectorEventGroup.WhiteBalanceGainPoints.Data = temp;
    }

    public void RemovePicker(ObservableCollection<ImageViewModel.RectItem> points)
    {
        // Removing the last picker resets the points to their default instead of writing an empty
        // list.
        if (points.Count == 0)
        {
            _uiImageInspectorEventGroup.WhiteBalanceGainPoints.SetToDefault();
            return;
        }

        List<Point> temp = new();

        foreach (var p in points)
        {
            temp.Add(new Point(p.X, p.Y));
        }

        _uiImageInspectorEventGroup.WhiteBalanceGainPoints.Data = temp;
    }

    /// <summary>
    /// Converts WPF points into the Point2D array the curve widgets and config use; an empty list
    /// gives an empty array.
    /// </summary>
    private Point2D[] ConvertListToPoint2D(List<Point> points)
    {
        Point2D[] result = new Point2D[points.Count];

        for (var i = 0; i < points.Count; i++)
        {
            result[i] = new Point2D();

            result[i].x = points[i].X;
            result[i].y = points[i].Y;
        }

        return result;
    }

    private List<Point> ConvertPoint2DToList(Point2D[] point2D)
    {
        List<Point> result = new();

        for (var i = 0; i < point2D.Length; i++)
        {
            result.Add(new Point(point2D[i].x, point2D[i].y));
        }

        return result;
    }

    /// <summary>
    /// Empties every level and curve widget and their containers; used only by Close.
    /// </summary>
    private void ClearPoints()
    {
        LevelsSettings.RedLevelsHistogram.Clear();
        LevelsSettings.GreenLevelsHistogram.Clear();
        LevelsSettings.BlueLevelsHistogram.Clear();
        LevelsSettings.RgbLevelsHistogram.Clear();
        LevelsSettings.Clear();
        CurvesSettings.RedCurvesViewModel.Clear();
        CurvesSettings.GreenCurvesViewModel.Clear();
        CurvesSettings.BlueCurvesViewModel.Clear();
        CurvesSettings.RgbCurvesViewModel.Clear();
        CurvesSettings.LumaCurvesViewModel.Clear();
        CurvesSettings.Clear();
    }

    /// <summary>
    /// Places level and curve handles from a config. Black and white levels are fractions scaled to
    /// bin positions, midtones are passed unscaled, and the red histogram length sets the bin count
    /// for all three channels.
    /// </summary>
    private void InitializePoints(ConvertConfig data)
    {
        var bins = LevelsSettings.RedHistogram != null ? LevelsSettings.RedHistogram.Length : 512;
        LevelsSettings.RedLevelsHistogram.Initialize(data.BlackLevel.Red * bins, data.WhiteLevel.Red * bins,
            data.MidtoneLevel.Red, bins);
        LevelsSettings.GreenLevelsHistogram.Initialize(data.BlackLevel.Green * bins, data.WhiteLevel.Green * bins,
            data.MidtoneLevel.Green, bins);
        LevelsSettings.BlueLevelsHistogram.Initialize(data.BlackLevel.Blue * bins, data.WhiteLevel.Blue * bins,
            data.MidtoneLevel.Blue, bins);

        CurvesSettings.RgbCurvesViewModel.Initialize(data.RGBCurve);
        CurvesSettings.LumaCurvesViewModel.Initialize(data.LumaCurve);
        CurvesSettings.RedCurvesViewModel.Initialize(data.RedCurve);
        CurvesSettings.GreenCurvesViewModel.Initialize(data.GreenCurve);
        CurvesSettings.BlueCurvesViewModel.Initialize(data.BlueCurve);
    }

    /// <summary>
    /// Feeds channels 0, 1 and 2 to every curve and level histogram view. If any channel is missing
    /// nothing is updated, and the stored arrays later provide the bin count for the level handles.
    /// </summary>
    public void UpdateHistogram(Histogram rawHistogramData)
    {
        var red = rawHistogramData.GetDataChannel(0);
        var green = rawHistogramData.GetDataChannel(1);
        var blue = rawHistogramData.GetDataChannel(2);

        if (red == null || green == null || blue == null)
            return;

        CurvesSettings.RgbCurvesViewModel.HistogramView.Update(red, green, blue);
        CurvesSettings.LumaCurvesViewModel.HistogramView.UpdateLuma(red, green, blue);
        CurvesSettings.RedCurvesViewModel.HistogramView.UpdateRed(red);
        CurvesSettings.GreenCurvesViewModel.HistogramView.UpdateGreen(green);
        CurvesSettings.BlueCurvesViewModel.HistogramView.UpdateBlue(blue);
        LevelsSettings.RgbLevelsHistogram.HistogramView.Update(red, green, blue);
        LevelsSettings.RedLevelsHistogram.HistogramView.UpdateRed(red);
        LevelsSettings.GreenLevelsHistogram.HistogramView.UpdateGreen(green);
        LevelsSettings.BlueLevelsHistogram.HistogramView.UpdateBlue(blue);

        LevelsSettings.RedHistogram = red;
        LevelsSettings.GreenHistogram = green;
        LevelsSettings.BlueHistogram = blue;
    }

    /// <summary>
    /// Fixes the long side of the preview area to a resource value and scales the other. A 600 by
    /// 400 preview with a maximum width of 300 gives 300 by 200; a square preview takes the height
    /// branch. FindResource throws when the key is absent, and a non-double value leaves the
    /// previous size.
    /// </summary>
    private void GetPreviewImageFormat()
    {
        if (Preview.Width > Preview.Height)
        {
            object tempObject = Application.Current.FindResource("PreviewMaxWidth");
            if (tempObject is double width)
            {
                ActualWidthPreview = width;
                ActualHeightPreview = Preview.Height / (Preview.Width / width);
            }
        }
        else
        {
            object tempObject = Application.Current.FindResource("PreviewMaxHeight");
            if (tempObject is double height)
            {
                ActualWidthPreview = Preview.Width / (Preview.Height / height);
                ActualHeightPreview = height;
            }
        }
    }

    /// <summary>
    /// Writes every config value into the event group, one data object at a time. Once subscribed,
    /// each write reaches HandleDataEvent and the recorder, so callers bracket it with restore
    /// markers or call it before subscribing.
    /// </summary>
    private void SetDataEvents(ConvertConfig config, bool isTemplate)
    {
        _uiImageInspectorEventGroup.Exposure.Data = config.Exposure;
        _uiImageInspectorEventGroup.Contrast.Data = config.Contrast;
        _uiImageInspectorEventGroup.Brightness.Data = config.Brightness;
        _uiImageInspectorEventGroup.Saturation.Data = config.Saturation;
        _uiImageInspectorEventGroup.HighlightRecovery.Data = config.HighlightRecovery;
        _uiImageInspectorEventGroup.ShadowRecovery.Data = config.ShadowRecovery;
        _uiImageInspectorEventGroup.LightFalloff.Data = config.LightFalloffCorrectionEnabled;
        // Picked points are reset while the gain is copied from the config, so a loaded gain is
        // kept without its pick positions.
        _uiImageInspectorEventGroup.WhiteBalanceGainPoints.SetToDefault();
        _uiImageInspectorEventGroup.WhiteBalanceGainValue.Data = (config.WhiteBalanceGain.Red,
            config.WhiteBalanceGain.Green, config.WhiteBalanceGain.Blue);
        _uiImageInspectorEventGroup.WhiteLevelRed.Data = config.WhiteLevel.Red;
        _uiImageInspectorEventGroup.BlackLevelRed.Data = config.BlackLevel.Red;
        _uiImageInspectorEventGroup.WhiteLevelGreen.Data = config.WhiteLevel.Green;
        _uiImageInspectorEventGroup.BlackLevelGreen.Data = config.BlackLevel.Green;
        _uiImageInspectorEventGroup.WhiteLevelBlue.Data = config.WhiteLevel.Blue;
        _uiImageInspectorEventGroup.BlackLevelBlue.Data = config.BlackLevel.Blue;
        _uiImageInspectorEventGroup.MidtoneLevelRed.Data = config.MidtoneLevel.Red;
        _uiImageInspectorEventGroup.MidtoneLevelGreen.Data = config.MidtoneLevel.Green;
        _uiImageInspectorEventGroup.MidtoneLevelBlue.Data = config.MidtoneLevel.Blue;
        _uiImageInspectorEventGroup.RGBPoints.Data = ConvertPoint2DToList(config.RGBCurve);
        _uiImageInspectorEventGroup.LumaPoints.Data = ConvertPoint2DToList(config.LumaCurve);
        _uiImageInspectorEventGroup.RedPoints.Data = ConvertPoint2DToList(config.RedCurve);
        _uiImageInspectorEventGroup.GreenPoints.Data = ConvertPoint2DToList(config.GreenCurve);
        _uiImageInspectorEventGroup.BluePoints.Data = ConvertPoint2DToList(config.BlueCurve);
        _uiImageInspectorEventGroup.SharpeningAmount.Data = config.SharpeningAmount;
        _uiImageInspectorEventGroup.SharpeningRadius.Data = config.SharpeningRadius;
        _uiImageInspectorEventGroup.SharpeningThreshold.Data = config.SharpeningThreshold;
        _uiImageInspectorEventGroup.ColorNoiseReduction.Data = config.ColorNoiseReductionAmount;
        _uiImageInspectorEventGroup.LuminanceNoiseReduction.Data = config.LuminanceNoiseReductionAmount;
        _uiImageInspectorEventGroup.SinglePixel.Data = config.NoiseReductionSinglePixel;
        _uiImageInspectorEventGroup.HaloSuppression.Data = config.HaloSuppressionAmount;
        _uiImageInspectorEventGroup.WhiteBalanceMode.Data = config.WhiteBalanceMode;
        _uiImageInspectorEventGroup.LinearPath.Data = config.EnableLinearPath;
        _uiImageInspectorEventGroup.Gain.Data = config.Gain;
        _uiImageInspectorEventGroup.ChromaticAberration.Data = config.ChromaticAberrationCorrectionEnabled;
        _uiImageInspectorEventGroup.DualExposureMode.Data = config.DualExposureOutput;
        _uiImageInspectorEventGroup.ClarityFactor.Data = config.Clarity.Factor;
        _uiImageInspectorEventGroup.ClarityMethod.Data = (ClarityMethod)config.Clarity.Method;
        // The profile is skipped only when the config has none and the drop-down already shows
        // "None", so an empty name does not replace "None"; in every other case the config value
        // is written.
        if (config.IccProfileFileName != "" || _uiImageInspectorEventGroup.ColorProfileFile.Data != "None")
        {
            _uiImageInspectorEventGroup.ColorProfileFile.Data = config.IccProfileFileName;
        }

        if (config.FilmCurveFileName != "" || _uiImageInspectorEventGroup.FilmCurveFile.Data != "None") 
        {
            _uiImageInspectorEventGroup.FilmCurveFile.Data = config.FilmCurveFileName;
        }
        _uiImageInspectorEventGroup.UseGainMap.Data = !string.IsNullOrEmpty(config.GainMaskFileName);
    }

    /// <summary>
    /// Sets the data objects' defaults, used by their SetToDefault, from a config without changing
    /// current values. Picked white-balance points are reset to their existing default.
    /// </summary>
    public void SetDefaultValues(ConvertConfig config)
    {
        _uiImageInspectorEventGroup.Exposure.DefaultValue = config.Exposure;
        _uiImageInspectorEventGroup.Contrast.DefaultValue = config.Contrast;
        _uiImageInspectorEventGroup.Brightness.DefaultValue = config.Brightness;
        _uiImageInspectorEventGroup.Saturation.DefaultValue = config.Saturation;
        _uiImageInspectorEventGroup.HighlightRecovery.DefaultValue = config.HighlightRecovery;
        _uiImageInspectorEventGroup.ShadowRecovery.DefaultValue = config.ShadowRecovery;
        _uiImageInspectorEventGroup.LightFalloff.DefaultValue = config.LightFalloffCorrectionEnabled;
        _uiImageInspectorEventGroup.WhiteBalanceGainPoints.SetToDefault();
        _uiImageInspectorEventGroup.WhiteBalanceGainValue.DefaultValue = (config.WhiteBalanceGain.Red,
            config.WhiteBalanceGain.Green, config.WhiteBalanceGain.Blue);
        _uiImageInspectorEventGroup.WhiteLevelRed.DefaultValue = config.WhiteLevel.Red;
        _uiImageInspectorEventGroup.BlackLevelRed.DefaultValue = config.BlackLevel.Red;
        _uiImageInspectorEventGroup.WhiteLevelGreen.DefaultValue = config.WhiteLevel.Green;
        _uiImageInspectorEventGroup.BlackLevelGreen.DefaultValue = config.BlackLevel.Green;
        _uiImageInspectorEventGroup.WhiteLevelBlue.DefaultValue = config.WhiteLevel.Blue;
        _uiImageInspectorEventGroup.BlackLevelBlue.DefaultValue = config.BlackLevel.Blue;
        _uiImageInspectorEventGroup.MidtoneLevelRed.DefaultValue = config.MidtoneLevel.Red;
        _uiImageInspectorEventGroup.MidtoneLevelGreen.DefaultValue = config.MidtoneLevel.Green;
        _uiImageInspectorEventGroup.MidtoneLevelBlue.DefaultValue = config.MidtoneLevel.Blue;
        _uiImageInspectorEventGroup.RGBPoints.DefaultValue = ConvertPoint2DToList(config.RGBCurve);
        _uiImageInspectorEventGroup.LumaPoints.DefaultValue = ConvertPoint2DToList(config.LumaCurve);
        _uiImageInspectorEventGroup.RedPoints.DefaultValue = ConvertPoint2DToList(config.RedCurve);
        _uiImageInspectorEventGroup.GreenPoints.DefaultValue = ConvertPoint2DToList(config.GreenCurve);
        _uiImageInspectorEventGroup.BluePoints.DefaultValue = ConvertPoint2DToList(config.BlueCurve);
        _uiImageInspectorEventGroup.SharpeningAmount.DefaultValue = config.SharpeningAmount;
        _uiImageInspectorEventGroup.SharpeningRadius.DefaultValue = config.SharpeningRadius;
        _uiImageInspectorEventGroup.SharpeningThreshold.DefaultValue = config.SharpeningThreshold;
        _uiImageInspectorEventGroup.ColorNoiseReduction.DefaultValue = config.ColorNoiseReductionAmount;
        _uiImageInspectorEventGroup.LuminanceNoiseReduction.DefaultValue = config.LuminanceNoiseReductionAmount;
        _uiImageInspectorEventGroup.SinglePixel.DefaultValue = config.NoiseReductionSinglePixel;
        _uiImageInspectorEventGroup.HaloSuppression.DefaultValue = config.HaloSuppressionAmount;
        _uiImageInspectorEventGroup.WhiteBalanceMode.DefaultValue = config.WhiteBalanceMode;
        _uiImageInspectorEventGroup.LinearPath.DefaultValue = config.EnableLinearPath;
        _uiImageInspectorEventGroup.Gain.DefaultValue = config.Gain;
        _uiImageInspectorEventGroup.ChromaticAberration.DefaultValue = config.ChromaticAberrationCorrectionEnabled;
        _uiImageInspectorEventGroup.DualExposureMode.DefaultValue = config.DualExposureOutput;
        _uiImageInspectorEventGroup.ClarityFactor.DefaultValue = config.Clarity.Factor;
        _uiImageInspectorEventGroup.ClarityMethod.DefaultValue = (ClarityMethod)config.Clarity.Method;
        _uiImageInspectorEventGroup.ColorProfileFile.DefaultValue = config.IccProfileFileName;
        _uiImageInspectorEventGroup.FilmCurveFile.DefaultValue = config.FilmCurveFileName;
        _uiImageInspectorEventGroup.UseGainMap.DefaultValue = !string.IsNullOrEmpty(config.GainMaskFileName);
    }

    /// <summary>
    /// A name containing a backslash is used as given; otherwise it is placed in the application's
    /// debug log folder. If the application object is not App or the folder lookup fails, the bare
    /// name is returned and resolved against the working directory.
    /// </summary>
    private string GetPath(string fileName)
    {
        try
        {
            if (fileName.Contains("\\"))
                return fileName;

            return Path.Combine((Application.Current as App).DebugLogFolder, fileName);
        }
        catch (Exception e)
        {
            Logger.LogWarning("Could not get path " + fileName + ". " + e.Message);
            return fileName;
        }
    }

    /// <summary>
    /// Converts the view model's fractional visible rectangle into preview units. The view counts
    /// as zoomed when the rounded width or height is smaller than the preview area: a width
    /// fraction of 0.5 on a 320 area gives 160, so zoomed is true.
    /// </summary>
    public void UpdatePreview()
    {
        double x = Image.PreviewX * ActualWidthPreview;
        double y = Image.PreviewY * ActualHeightPreview;
        double width = Image.PreviewWidth * ActualWidthPreview;
        double height = Image.PreviewHeight * ActualHeightPreview;
        var zoomed = !(Math.Round(width, 0) >= Math.Round(ActualWidthPreview, 0) &&
                       Math.Round(height, 0) >= Math.Round(ActualHeightPreview, 0));

        OnPreviewUpdated?.Invoke(x, y, width, height, zoomed);
    }

    /// <summary>
    /// Builds the thumbnail on a thread-pool task and hands only the final bitmap back to the UI
    /// thread. StartNew wraps the async lambda, so the returned task completes at the first await,
    /// not when the thumbnail is done. Nothing is produced without a rendered image or project
    /// entry.
    /// </summary>
    public void UpdateThumbnailAsync()
    {
        Task.Factory.StartNew(async () =>
        {
            if (Image.Image != null && (_imageData != null))
            {
                BitmapSource bitmapSource = null;
                // Compound images are converted again from both raw files; single images reuse the
                // rendered image.
                if (_projectManager.PathAnalyzer.IsCompoundImage(_imageData.UniqueID))
                {
                    bitmapSource = await UpdateCompoundThumbnail(bitmapSource);
                }
                else
                {
                    bitmapSource = UpdateSingleImageThumbnail();
                }

                if (bitmapSource != null)
                {
                    // The bitmap is reloaded into a raw buffer and its channel order swapped into
                    // the System.Drawing bitmap stored on the project entry.
                    GenerateThumbnail.Load(GenerateThumbnail.ConvertBitmapSourceToBitmapImage(bitmapSource),
                        out var resultBuffer, out var resultWidth, out var resultHeight);
                    System.Drawing.Bitmap resultBitmap =
                            GenerateThumbnail.SwapRgb(resultBuffer, resultWidth, resultHeight);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _imageData.PreviewBitmap = resultBitmap;
                    });
                }
            }
        });
    }

    /// <summary>
    /// Rotates the rendered image the opposite way to _rotation: 90 and 270 are exchanged, 0 and
    /// 180 stay. The angle is the enum's integer value times 90.
    /// </summary>
    private BitmapSource UpdateSingleImageThumbnail()
    {
        Rotation rotation = _rotation;

        switch(_rotation)
        {
            case Rotation.Rotate0:
                rotation = Rotation.Rotate0;
                break;
            case Rotation.Rotate90:
                rotation = Rotation.Rotate270;
                break;
            case Rotation.Rotate180:
                rotation = Rotation.Rotate180;
                break;
            case Rotation.Rotate270:
                rotation = Rotation.Rotate90;
                break;
        }

        var bitmap = new System.Windows.Media.Imaging.TransformedBitmap();
        bitmap.BeginInit();
        bitmap.Source = Image.Image;
        bitmap.Transform = new RotateTransform((int)rotation * 90);
        bitmap.EndInit();

        return bitmap;
    }

    /// <summary>
    /// Converts both raw files of a compound image into one thumbnail. Left and right gains are
    /// computed once from the average luma of each file's overlap and stored on the project entry,
    /// and the zero left gain marks them as not yet computed.
    /// </summary>
    private async Task<BitmapSource> UpdateCompoundThumbnail(BitmapSource bitmapSource)
    {
        string masterPath = _projectManager.PathAnalyzer.PathToLeftRawFile(_imageData.UniqueID);
        string slavePath = _projectManager.PathAnalyzer.PathToRightRawFile(_imageData.UniqueID);

        if (_imageData.CorrectedGainLeft == 0f)
        {
            using (Stitching stitcher = new())
            using (RawImage leftIiq = new(masterPath))
            using (RawImage rightIiq = new(slavePath))
            {
                int leftLuma = await stitcher.EnqueueCalculateAverageLumaForOverlapAsync(leftIiq, ImageEngine.ConversionPriority.Low);
                int rightLuma = await stitcher.EnqueueCalculateAverageLumaForOverlapAsync(rightIiq, ImageEngine.ConversionPriority.Low);

                (_imageData.CorrectedGainLeft, _imageData.CorrectedGainRight) =
                    ImageEngine.Contract.Utils.CalculateGain(leftLuma, rightLuma);
            }
        }

        // A null image means the compound path could not be opened; the user is told and no
        // thumbnail is set.
        var image = ImageEngine.Contract.EntryPoint.CreateImage(
            ImageEngine.Contract.EntryPoint.CreateCompoundImagePath(masterPath, slavePath));

        if (image == null)
        {
            string messageContent = PopupErrorMessage(_imageData, masterPath, slavePath);
            await MessageBox.Show(
                18,
                "Error Converting Image",
                messageContent);

            Logger.LogWarning($"Unable to generate compound thumbnail for multi-headed " +
                $"camera {_imageData.NiceName}");

            return null;
        }

        var metadata = image.Metadata;

        // The crop for a 640x480 thumbnail is written into a copy of _config.
        ConvertConfig thumbnailConfig = _config.Clone();
        // The crop for a 640 by 480 thumbnail is written into a copy, so the live config keeps its
        // own crop.
        var calculator = new ImageCropCalculator(metadata.Width, metadata.Height, 640, 480);
        calculator.ZoomToFit();
        calculator.CalculateCrop(ref thumbnailConfig, 640, 480);

        ImageEngine.Contract.IBitmapImage bitmap = null;
        try
        {
            var cfg = image.CreateConvertConfigurator(thumbnailConfig);
            // Converted with the stored gains at medium-high priority; any failure is reported on
            // the status line and in a message, and the method returns null.
            bitmap = await image.ConvertAsync(cfg,
                ImageEngine.ConversionPriority.MediumHigh,
                _imageData.CorrectedGainLeft,
                _imageData.CorrectedGainRight);
        }
        catch (Exception ex)
        {
            ActivityMonitor.Status($"Failed to generate thumbnail: {ex.Message}");

            string messageContent = PopupErrorMessage(_imageData, masterPath, slavePath);

            await MessageBox.Show(
                18,
                "Error Converting Image",
                messageContent);

            return null;
        }

        // The pixel data is copied into an Rgb24 BitmapSource at 96 DPI with the converter's
        // stride, so the native bitmap can be disposed right after.
        bitmapSource = BitmapSource.Create(
            bitmap.Width,
            bitmap.Height,
            96.0,
            96.0,
            System.Windows.Media.PixelFormats.Rgb24,
            null,
            bitmap.Data.ToArray(),
            bitmap.Stride);

        bitmap.Dispose();
        return bitmapSource;
    }

    /// <summary>
    /// Builds the text of the conversion error message: the header, the image name with one or two
    /// file paths, then the restart advice. The header is appended without a line break, so the
    /// name line continues it.
    /// </summary>
    private string PopupErrorMessage(ImageData imageData, string masterPath, string slavePath = null)
    {
        StringBuilder messageContent = new StringBuilder();
        messageContent.Append($"An unrecoverable error occurred while converting the image:");
        if (slavePath != null)
        {
            messageContent.AppendLine($"  {imageData.NiceName} with two IIQ files at:");

            messageContent.AppendLine($"  {masterPath}");
            messageContent.AppendLine($"  {slavePath}");
        }
        else
        {
            messageContent.AppendLine($"  {imageData.NiceName} with IIQ file at:");

            messageContent.AppendLine($"  {masterPath}");
        }

        messageContent.AppendLine("iX Process needs to be restarted in order to continue.");
        messageContent.AppendLine("Please save the project and restart iX Process");
        messageContent.AppendLine("Consider excluding the failing image.");
        return messageContent.ToString();
    }

    /// <summary>
    /// Replaces both the live config and the baseline, pushes values and handles to the widgets,
    /// and re-renders. A template also becomes the set of defaults and keeps the undo history; any
    /// other config restarts the history so undo cannot step back into the previous config.
    /// </summary>
    public void SetConvertConfig(ConvertConfig config, bool isTemplate = false)
    {
        _config = config;
        _originalConfig = config.Clone();
        SetDataEvents(_config, isTemplate);
        InitializePoints(_config);
        CurvesSettings.SetUpCurves();
        if (isTemplate)
        {
            SetDefaultValues(_config);
        }

        Image.UpdateOriginal(ref _originalConfig);
        Image.UpdateConfig(ref _config);
        Image.ConvertHistogram();
        Image.Convert();

        if (!isTemplate)
            RestartUndoAndRedo();

        NotifyOfPropertyChange("Image");
    }

    /// <summary>
    /// Makes a config the new baseline and defaults and re-renders with it, without pushing its
    /// values into the event group or touching undo history.
    /// </summary>
    public void SetNewOriginalConfig(ConvertConfig config)
    {
        _config = config;
        _originalConfig = config.Clone();
        SetDefaultValues(_config);

        Image.UpdateOriginal(ref _originalConfig);
        Image.UpdateConfig(ref _config);
        Image.ConvertHistogram();
        Image.Convert();

        NotifyOfPropertyChange("Image");
    }

    /// <summary>
    /// Hands out a copy with crop and output scaling reset, leaving the live config as it is.
    /// </summary>
    public ConvertConfig GetConvertConfig()
    {
        ConvertConfig config = _config.Clone();
        config.ResetCrop().ResetOutputScaling();
        return config;
    }

    /// <summary>
    /// Labels the config source and enables the reset buttons from the previews the project holds
    /// for this image. Without a project entry nothing changes and both buttons stay disabled.
    /// </summary>
    private void UpdateSelectedConvertConfig()
    {
        if (_imageData == null)
            return;

        var setId = _imageData.LastPreviewSetId;

        SetSelectedConvertConfig(setId);

        IsResetToAdjustmentEnabled = _projectManager.PreviewsManager.HasPreview(
            _imageData.UniqueID, _projectManager.AdjustmentsPreviewSetId);

        // Colour balancing is offered when either the preview-analysis set or the proof-read set
        // has a preview.
        IsResetToColorBalancingEnabled = _projectManager.PreviewsManager.HasPreview(
            _imageData.UniqueID, _projectManager.PreviewAnalysisPreviewSetId);
        IsResetToColorBalancingEnabled |= _projectManager.PreviewsManager.HasPreview(
            _imageData.UniqueID, _projectManager.ProofReadPreviewSetId);
    }

    /// <summary>
    /// Maps a preview-set id to its label; both the analysis and proof-read sets read "Color
    /// Balanced". Any other id, including null, shows the selected template name with a template
    /// suffix.
    /// </summary>
    private void SetSelectedConvertConfig(string setId)
    {
        if (!string.IsNullOrEmpty(setId))
        {
            string name = _projectManager.PreviewsManager.GetNameOfSet(setId);
        }

        if (setId == _projectManager.AdjustmentsPreviewSetId)
        {
            SelectedConvertConfig = "Adjusted";
            return;
        }

        if (setId == _projectManager.PreviewAnalysisPreviewSetId)
        {
            SelectedConvertConfig = "Color Balanced";
            return;
        }

        if (setId == _projectManager.ProofReadPreviewSetId)
        {
            SelectedConvertConfig = "Color Balanced";
            return;
        }

        string tempSelectedAdjustmentTemplate = _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Data;
        SelectedConvertConfig = $"{tempSelectedAdjustmentTemplate} (template)";
    }

    /// <summary>
    /// Compares copies with crop and output scaling reset, so a difference only in crop or zoom
    /// does not count as a change.
    /// </summary>
    public bool ConfigsAreEqual()
    {
        var cfg1 = _config.Clone();
        cfg1.ResetCrop().ResetOutputScaling();
        var cfg2 = _originalConfig.Clone();
        cfg2.ResetCrop().ResetOutputScaling();
        return cfg1.Compare(cfg2);
    }
    #endregion functions
}
