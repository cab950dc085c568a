/*
 * Wraps an ImageAdjustments instance for one image at a time and exposes its state and commands
 * for binding. The constructor builds ImageAdjustments, wires its undo, redo and save events, then
 * converts the histogram and the image. Each command forwards to Adjustments and then raises
 * change notifications, because the derived properties are pass-throughs that do not notify by
 * themselves. ShowImage is stored in the shared UI configuration event group, and changes to it
 * that arrive while adjustments are open are relayed through OnShowMap. Going back hides the map
 * first and then raises OnGoBack with the current image.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using iXProcess.Project;
using DalveRix;
using System.Windows.Media.Imaging;

using iXProcess.EventGroups;
using iXProcess.UiImageInspector;
using DalveRix.DataEvents;

using P1WindowsFoundation;
using P1WindowsFoundation.UiMessageBox;
using System.Windows.Input;
using P1License;
using iXProcess.UiSettings;
using System.Text.Json;
using System.Windows.Threading;
using System.Reflection.Metadata;
using System.Drawing;
using iXProcess.ImageAdjustment;
using iXProcess.PreviewsManagement;

namespace iXProcess.UiInfo.UiImageAdjustments;

class UiAdjustmentViewerViewModel : PropertyChangedBase, IDataEventHandler
{

    #region Constructor
    public UiAdjustmentViewerViewModel(ImageData imageData, string imageFilePath,
        UiConfigurationEventGroup uiConfigurationEventGroup,
        ProjectEventGroup projectEventGroup, UiImageInspectorEventGroup uiImageInspectorEventGroup, ProjectManager projectManager, ConvertConfigProvider convertConfigProvider, Rotation rotation = Rotation.Rotate0)
    {

        _uiConfigurationEventGroup = uiConfigurationEventGroup;
        _projectEventGroup = projectEventGroup;

        _imageData = imageData;
        // The dispatcher is given the dispatcher of the constructing thread, and both
        // subscriptions below are routed through it by their EventId.
        _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);

        _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kOnProjectLoaded);

        _uiConfigurationEventGroup.ShowImage.Subscribe(_dataEventDispatcher, (int)EventId.kShowImage);

        Adjustments = new ImageAdjustments(imageData, imageFilePath, 
            uiConfigurationEventGroup, projectEventGroup, uiImageInspectorEventGroup, projectManager,convertConfigProvider, rotation);

        Adjustments.OnUndoEnabledChanged += UpdateUndoEnabled;
        Adjustments.OnRedoEnabledChanged += UpdateRedoEnabled;

        // Each save leads through UpdateThumbnail to OnUpdateThumbnail.
        Adjustments.OnSave += UpdateThumbnail;

        // Thumbnail-only mode is the inverse of ShowImage; the ShowImage setter keeps the two in
        // step afterwards.
        Adjustments.OnlyGenerateThumbnail = !ShowImage;
        // Captured once here. The property is get-only, so it is not refreshed by OpenNewImage.
        SettingsViewModel = Adjustments.SettingsViewModel;

        //Caliburn Bindings
        NotifyOfPropertyChange(() => SelectedImage);

        // The histogram is converted before the image itself.
        Image.ConvertHistogram();
        Image.Convert();

    }

    #endregion

    #region External Destination
    public event Action<bool> OnShowMap;
    #endregion

    #region Events callback

    /// <summary>
    /// A public delegate field rather than an event, so outside code can also overwrite or invoke
    /// it.
    /// </summary>
    public Action<ImageData> OnGoBack;

    #region Event groups
    private readonly ProjectEventGroup _projectEventGroup;

    private DataEventDispatcher _dataEventDispatcher;


    private enum EventId
    {
        kOnProjectLoaded,
        kShowImage
    }

    #endregion

    #region Events

    private void Subscribe()
    {
    }

    private void Unsubscribe()
    {
    }

    #endregion


    private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;

    #region Interface

    /// <summary>
    /// The client id is mapped back to EventId to pick the case.
    /// </summary>
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {

        switch ((EventId)clientId)
        {

            case EventId.kOnProjectLoaded:
                if (_projectEventGroup.IsProjectLoaded.Data)
                {
                    Subscribe();
                    return;
                }

                Unsubscribe();
                return;
            case EventId.kShowImage:
            
                // Map changes are ignored unless the adjustments view is open. Assigning ShowImage
                // its own shared value runs the setter's side effects (zoom to fit when hidden,
                // thumbnail-only sync) before the change is relayed.
                if (_projectEventGroup.AdjustmentsOpen.Data)
                {
                    ShowImage = _uiConfigurationEventGroup.ShowImage.Data;
                    OnShowMap?.Invoke(ShowImage);
                    NotifyOfPropertyChange(() => ShowImage);

                    _projectEventGroup.EnableShowFocusedImageFrame.Data = true;
                }

                return;
        }
    }

    #endregion

    #endregion

    #region Methods

    /// <summary>
    /// Hides the map before handing the current image to OnGoBack; in UiAdjustmentInfoViewModel
    /// that leads to save, close and thumbnail refresh.
    /// </summary>
    public void GoBack()
    {
       
        OnShowMap?.Invoke(false);


        OnGoBack?.Invoke(_imageData);
    }


    public void OnCrash()
    {
        Adjustments.OnCrash();
    }


    public void OpenNewImage(ImageData imageData, string imageFilePath, Rotation rotation)
    {
        // Replacing _imageData makes SelectedImage, GoBack and later thumbnail updates use the new
        // image.
        _imageData = imageData;
        Adjustments.OpenImage(imageData, imageFilePath, rotation);
        // Adjustments stays the same object, so the view is told explicitly that the image-derived
        // values changed.
        NotifyOfPropertyChange(() => Image);
        NotifyOfPropertyChange(() => SelectedImage);
        NotifyOfPropertyChange(nameof(IsResetToAdjustmentEnabled));
        NotifyOfPropertyChange(nameof(IsResetToColorBalancingEnabled));

        NotifyOfPropertyChange(nameof(SelectedConvertConfig));



        OnShowMap?.Invoke(ShowImage);
    }


    public void OnImport()
    {
        Adjustments.OnImport();
    }

    public void OnExport()
    {
        Adjustments.OnExport();
    }

    public void OnRestoreToDefault()
    {
        Adjustments.OnRestoreToDefault();

        NotifyOfPropertyChange(nameof(IsResetToAdjustmentEnabled));
        NotifyOfPropertyChange(nameof(IsResetToColorBalancingEnabled));

        NotifyOfPropertyChange(nameof(SelectedConvertConfig));
    }

    public void OnRestoreToSaved()
    {
        Adjustments.OnRestoreToSaved();

        NotifyOfPropertyChange(nameof(IsResetToAdjustmentEnabled));
        NotifyOfPropertyChange(nameof(IsResetToColorBalancingEnabled));
        NotifyOfPropertyChange(nameof(SelectedConvertConfig));
    }

    public void UpdateUndoEnabled(bool enabled)
    {
        UndoEnabled = enabled;
        NotifyOfPropertyChange(() => UndoEnabled);
    }

    public void UpdateRedoEnabled(bool enabled)
    {
        RedoEnabled = enabled;
        NotifyOfPropertyChange(() => RedoEnabled);
    }

    public void OnUndo()
    {
        Adjustments.OnUndo();
    }

    public void OnRedo()
    {
        Adjustments.OnRedo();
    }

    public void OnSaveSettings() 
    {
        Adjustments.OnMenuItemSave();
    }

    public void OnZoomToFit() 
    {
        Adjustments.OnMenuItemZoomToFit();
    }

    public void OnResetToColorBalancing()
    {

        Adjustments.ResetToColorBalancing();

        NotifyOfPropertyChange(nameof(IsResetToAdjustmentEnabled));
        NotifyOfPropertyChange(nameof(IsResetToColorBalancingEnabled));
        NotifyOfPropertyChange(nameof(SelectedConvertConfig));
    }

    public void OnResetToAdjustment()
    {
        Adjustments.ResetToAdjustment();

        NotifyOfPropertyChange(nameof(IsResetToAdjustmentEnabled));
        NotifyOfPropertyChange(nameof(IsResetToColorBalancingEnabled));
        NotifyOfPropertyChange(nameof(SelectedConvertConfig));
    }


    /// <summary>
    /// Does the same as OnRestoreToDefault.
    /// </summary>
    public void OnResetToDefault()
    {
        Adjustments.OnRestoreToDefault();

        NotifyOfPropertyChange(nameof(IsResetToAdjustmentEnabled));
        NotifyOfPropertyChange(nameof(IsResetToColorBalancingEnabled));
        NotifyOfPropertyChange(nameof(SelectedConvertConfig));
    }

    public void OnKeyDown(object sender, RoutedEventArgs e)
    {

        var keyEventArgs = e as KeyEventArgs;
        // Ignores events already handled elsewhere and any routed event that is not a key event.
        if (e.Handled) return;
        if (keyEventArgs == null) return;
        OnKeyDown(keyEventArgs);

    }



    public void OnKeyDown(KeyEventArgs args)
    {

        // Auto-repeat is ignored, so holding Ctrl+Z undoes only one step.
        if (args.IsRepeat) return;

        var key = args.Key;

        switch (key)
        {
            case Key.Y:
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (RedoEnabled)
                    {
                        OnRedo();
                    }
                    
                    // The key is marked handled even when redo is disabled, so Ctrl+Y goes no
                    // further.
                    args.Handled = true;

                }
                break;
            
            case Key.Escape:
                // Escape is consumed only when the picker is active; otherwise it passes on.
                if (Adjustments.Image.Picker)
                {
                    Adjustments.Image.Picker = false;
                    args.Handled = true;
                }
                break;
            
            case Key.Z:
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (UndoEnabled)
                    {
                        OnUndo();
                    }

                    // As with Ctrl+Y, Ctrl+Z is consumed even when there is nothing to undo.
                    args.Handled = true;
                }
                
                break;
        }

    }

    #endregion

    #region Properties

    public BitmapSource Preview => Adjustments.Preview;

    public ImageViewModel Image => Adjustments.Image;
    public ImageAdjustments Adjustments { get; set; }

    public SettingsViewModel SettingsViewModel { get; }


    public string SelectedImage
    {
        // A null name shows as an empty string.
        get { return _imageData.GeographicNiceName ?? ""; }
    }

    public string SelectedConvertConfig => Adjustments.SelectedConvertConfig;

    public bool IsResetToColorBalancingEnabled => Adjustments.IsResetToColorBalancingEnabled;
    public bool IsResetToAdjustmentEnabled => Adjustments.IsResetToAdjustmentEnabled;


    public bool UndoEnabled { get; set; }
    public bool RedoEnabled { get; set; }


    private ImageData _imageData;

    public bool ShowImage
    {
        get => _uiConfigurationEventGroup.ShowImage.Data;
        
        set
        {
            // The value lives in the shared event group, so the getter reflects changes made by
            // any owner of that group.
            _uiConfigurationEventGroup.ShowImage.Data = value;

            if (!ShowImage)
            {
                // Hiding the image also zooms to fit.
                OnZoomToFit();
            }
            Adjustments.OnlyGenerateThumbnail = !ShowImage;

        }
    }

    public bool ShowBeforeImage
    {
        get => Adjustments.ShowBeforeImage;
        set => Adjustments.ShowBeforeImage = value;
    }

    public event Action<ImageData> OnUpdateThumbnail;

    public void UpdateThumbnail(ImageData imageData)
    {
        // The preview bitmap is cleared before listeners are told to rebuild the thumbnail.
        imageData.PreviewBitmap = null;
        OnUpdateThumbnail?.Invoke(imageData);
    }


    #endregion

    #region Constants
    /// <summary>
    /// Tooltip texts exposed as get-only properties so the view can bind to them.
    /// </summary>
    public string ToolTipRestore { get; } = "Restore all settings to default";
    public string ToolTipImport { get; } = "Import a set of settings";
    public string ToolTipExport { get; } = "Export a set of settings";
    public string ToolTipSaveSettings { get; } = "Apply settings in image";
    public string ToolTipRestoreSave { get; } = "Restore to last saved";

    public string ToolTipClose { get; } = "Close Adjustments and go back to filters";

    #endregion

}
