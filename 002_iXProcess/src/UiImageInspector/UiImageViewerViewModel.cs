/*
 * Drives the adjustment template editor window. It shows one image with its adjustments, lists the
 * saved templates, and lets the user pick, save, delete, import and export them. Editing itself is
 * handed to an ImageAdjustments instance, whose undo, redo and preview callbacks update this view
 * model's bindable properties. Selecting a template writes its name to the shared
 * SelectedAdjustmentTemplate source, and the kTemplateListChanged subscription reloads the
 * adjustments from the selected template. Saving goes through a SaveTemplateViewModel dialog whose
 * OnClose callback runs SaveTemplate, where the _close and _openNew flags decide whether the
 * window then closes or a pending image opens.
 */
using Caliburn.Micro;
using DalveRix;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1.ImageSdk;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiTitleBar;
using RestoreWindowPlace;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using iXProcess.ImageAdjustment;
using iXProcess.Project;
using iXProcess.UiSettings;
using iXProcess.EventGroups;

namespace iXProcess.UiImageInspector
{
    class UiImageViewerViewModel : UiWindow, IDataEventHandler
    {
        /// <summary>
        /// Set by SaveAndExit, so that SaveTemplate closes the window once the save dialog reports
        /// a save.
        /// </summary>
        private bool _close = false;
        /// <summary>
        /// Set when the user chose to save before switching images. SaveTemplate then opens the
        /// image held in _imageData, _imageFilePath and _rotation, and clears the flag.
        /// </summary>
        private bool _openNew = false;

        /// <summary>
        /// Callback used by PreviousImage and NextImage. The bool is true for the next image and
        /// false for the previous one, and the current window is passed along.
        /// </summary>
        public Action<ImageData, bool, string, Window> OnGotoNextImage = null;
        private IWindowManager _windowManager = null;
        private IPreviewKeyboardHandler _keyboardHandler;

        private string _imageFilePath;
        private int _templateIndex = 0;
        /// <summary>
        /// _previewMouseDown tracks a held button over the preview. _movePreview records that the
        /// mouse moved while the button was held, so the release can tell a drag from a click.
        /// </summary>
        private bool _previewMouseDown = false;
        private bool _movePreview = false;
        private Point _previewMouseDownPosition = new Point();
        private ImageData _imageData;
        private Rotation _rotation = Rotation.Rotate0;
        readonly ProjectEventGroup _projectEventGroup;
        readonly UiConfigurationEventGroup _uiConfigurationEventGroup;
        readonly ProjectManager _projectManager;
        private readonly AdjustmentTemplateManager _adjustmentTemplateManager;

        readonly System.Windows.Threading.Dispatcher _currentDispatcher;
        readonly DataEventDispatcher _dispatcher;

        bool _isPreviousEnabled;
        bool _isNextEnabled;

        private AdjustmentTemplateItem _selectedRecipeItem;
        public string ToolTipRestore { get; } = "Restore all settings to default";
        public string ToolTipImport { get; } = "Import a set of settings";
        public string ToolTipExport { get; } = "Export a set of settings";
        public string ToolTipSaveSettings { get; } = "Apply settings in image";
        public string ToolTipRestoreSave { get; } = "Restore to last saved";
        /// <summary>
        /// TemplatesList holds the names and RecipeList the matching items. The two are filled side
        /// by side, so one index selects the same template in both.
        /// </summary>
        public BindableCollection<String> TemplatesList { get; set; } = new BindableCollection<String>();
        public BindableCollection<AdjustmentTemplateItem> RecipeList { get; } = new BindableCollection<AdjustmentTemplateItem>();
        /// <summary>
        /// Name of the template just saved. Initialize uses it once as the preferred selection and
        /// then clears it.
        /// </summary>
        private string _selectorName = string.Empty;

        public UiImageViewerViewModel(IPreviewKeyboardHandler keyboardHandler, IWindowManager windowManager, ImageData imageData, string imageFilePath,
          UiConfigurationEventGroup uiConfigurationEventGroup, ProjectEventGroup projectEventGroup, UiImageInspectorEventGroup uiImageInspectorEventGroup,
          ProjectManager projectManager, ConvertConfigProvider convertConfigProvider, AdjustmentTemplateManager adjustmentTemplateManager, Rotation rotation = 0)
          : base("TemplateEditor", "Adjustment Template Editor", keyboardHandler)
        {
            _keyboardHandler = keyboardHandler;
            _windowManager = windowManager;
            _imageFilePath = imageFilePath;
            _imageData = imageData;
            _projectEventGroup = projectEventGroup;
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _projectManager = projectManager;
            _adjustmentTemplateManager = adjustmentTemplateManager;
            // Captures the dispatcher of the constructing thread, and data events are delivered
            // through it.
            _currentDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            _dispatcher = new DataEventDispatcher(this, _currentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);
            _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Subscribe(_dispatcher, (int)EventId.kTemplateListChanged);

            // Initialize fills the template lists and the selection before Adjustments exists. The
            // matching config is applied later by the queued HandleDataEvent call below.
            Initialize();
            Adjustments = new ImageAdjustments(imageData, _imageFilePath, uiConfigurationEventGroup, projectEventGroup, uiImageInspectorEventGroup, projectManager, convertConfigProvider, rotation);
            // These handlers keep undo and redo availability and the preview rectangle in step
            // with the adjustment engine.
            Adjustments.OnUndoEnabledChanged += UpdateUndoEnabled;
            Adjustments.OnRedoEnabledChanged += UpdateRedoEnabled;
            Adjustments.OnPreviewUpdated += UpdatePreview;

            // The dialog is created once and reused. Its OnClose callback is SaveTemplate, so
            // pressing Save there stores the current adjustments.
            SaveTemplateViewModel = new SaveTemplateViewModel("SaveTemplate", "Save Adjustments Template", _keyboardHandler);
            SaveTemplateViewModel.OnClose += SaveTemplate;

            SettingsViewModel = Adjustments.SettingsViewModel;
            ShowUndoRedo = Adjustments.ShowUndoRedo;
            UndoStack = Adjustments.UndoStack;
            RedoStack = Adjustments.RedoStack;
            EnableImageViewerButtons(imageData);

            // Queued on the UI thread, so the selected template is applied after construction
            // finishes, with the Adjustments instance created above.
            Execute.BeginOnUIThread(() =>
            {
                HandleDataEvent((int)EventId.kTemplateListChanged, null);
            });
        }

        /// <summary>
        /// Reacts to a template selection change by loading the selected template's serialized
        /// adjustments and applying them. With nothing selected it logs a warning and applies a
        /// default ConvertConfig. Other client ids are ignored.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if (clientId == (int)EventId.kTemplateListChanged)
            {
                ConvertConfig config;
                if (this.SelectedRecipeItem != null)
                {
                    config = ConvertConfig.Deserialize(this.SelectedRecipeItem.Adjustments);
                }
                else
                {
                    Logger.LogWarning("Cannot find a selected recipe (null)");
                    config = new ConvertConfig();
                }

                Adjustments.SetConvertConfig(config, true);
            }
        }

        protected override void OnViewLoaded(object view)
        {
            // The title bar's close action checks for unsaved edits. Yes saves and then exits
            // through SaveAndExit, No closes at once, and Cancel does nothing.
            TitleBar = new TitleBarViewModel(this, () =>
            {
                if (!this.Adjustments.ConfigsAreEqual())
                {
                    PopupMessage.ShowYesNoCancel(18, "Exit", "Do you want to save the template before exiting?", this.SaveAndExit, this.Close, null, this.Window);
                }
                else
                {
                    this.Close();
                }

            }, true, "");
            // Path.GetFileName may throw on a malformed path. In that case the title keeps its
            // value and only a warning is logged.
            try
            {
                TitleBar.OpenProject = Path.GetFileName(_imageFilePath);
            }
            catch (Exception)
            {
                Logger.LogWarning("Could not get file name for Titlebar");
            }
            NotifyOfPropertyChange(() => this.TitleBar);


            // The window exists only once the view is loaded, so it is handed to Adjustments and
            // the image here.
            Adjustments.Window = Window;
            Adjustments.Image.Window = Window;

            base.OnViewLoaded(view);
            // The histogram is computed after the base load handling, with the window already
            // assigned.
            this.Image.ConvertHistogram();
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            UiImageViewerView uiImageViewerView = view as UiImageViewerView;
            if (uiImageViewerView != null)
            {
                // Caps the window at the maximized primary screen size, so it cannot grow past the
                // usable desktop area.
                uiImageViewerView.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                uiImageViewerView.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
            }
        }

        // -- COMMANDS --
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
        }

        public void OnRestoreToSaved()
        {
            Adjustments.OnRestoreToSaved();
        }

        /// <summary>
        /// Called through Adjustments.OnUndoEnabledChanged. UndoEnabled is a plain auto property,
        /// so the change is announced here explicitly, as is RedoEnabled below.
        /// </summary>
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

        public void OnMenuItemZoomToFit()
        {
            Adjustments.OnMenuItemZoomToFit();
        }

        public ImageAdjustments Adjustments { get; set; }

        public bool UndoEnabled { get; set; }

        public bool RedoEnabled { get; set; }

        public ImageViewModel Image { get { return Adjustments.Image; } }

        public TitleBarViewModel TitleBar { get; private set; }

        public BindableCollection<string> UndoStack { get; set; }

        public BindableCollection<string> RedoStack { get; set; }

        public BitmapSource Preview { get { return Adjustments.Preview; } }

        public bool ShowBeforeImage { get { return Adjustments.ShowBeforeImage; } set { Adjustments.ShowBeforeImage = value; } }

        public SettingsViewModel SettingsViewModel { get; }

        public double PreviewX { get; set; }
        public double PreviewY { get; set; }
        public double PreviewWidth { get; set; }
        public double PreviewHeight { get; set; }
        public bool ShowPreview { get; set; }

        public bool ShowUndoRedo { get; set; }

        /// <summary>
        /// Only opens the save dialog and marks the window for closing. The actual close happens in
        /// SaveTemplate after the user confirms a name.
        /// </summary>
        public void SaveAndExit()
        {
            OnSaveTemplate();
            _close = true;
        }
        /// <summary>
        /// Shows the dialog without waiting. The save itself runs later through the dialog's
        /// OnClose callback.
        /// </summary>
        public void OnSaveTemplate()
        {
            _windowManager.ShowWindowAsync(SaveTemplateViewModel);
        }
        /// <summary>
        /// Stores the current adjustments as a new template named from the dialog, then adds it to
        /// both lists and selects it. When the window stays open, the saved config becomes the new
        /// baseline for unsaved-change checks. After that, a pending image switch or close is
        /// carried out.
        /// </summary>
        private void SaveTemplate()
        {
            ConvertConfig config = Adjustments.GetConvertConfig();
            AdjustmentTemplate template = new AdjustmentTemplate();
            template.ConvertConfigSerialized = config.Serialize();
            template.Name = SaveTemplateViewModel.TemplateName;
            // AddRecipe takes the template by ref, so its Name is read back afterwards instead of
            // being taken from the dialog.
            _adjustmentTemplateManager.AddRecipe(ref template);
            _selectorName = template.Name;

            if (!_close)
            {
                Adjustments.SetNewOriginalConfig(config);
            }


            TemplatesList.Add(_selectorName);
            RecipeList.Add(new AdjustmentTemplateItem(template, ValidateName));
            // Setting the index also sets SelectedRecipeItem, which publishes the new name as the
            // selected template.
            TemplatesIndex = TemplatesList.IndexOf(_selectorName);
            NotifyOfPropertyChange(() => TemplatesList);

            if (_openNew)
            {
                OpenNewImage(_imageData, _imageFilePath, _rotation);
                _openNew = false;
            }

            if (_close)
                Close();
        }

        /// <summary>
        /// Tears down in order. It releases the adjustment engine, stops receiving template events,
        /// clears the shared viewer-open flag, and then closes the window.
        /// </summary>
        public void Close()
        {
            Adjustments.Close();
            _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Unsubscribe(_dispatcher, (int)EventId.kTemplateListChanged);
            _projectEventGroup.ImageViewerOpen.Data = false;
            TryCloseAsync();
        }

        /// <summary>
        /// Switches to another image, first offering to save when the adjustments differ from the
        /// saved ones. Yes opens the save dialog and leaves the switch to SaveTemplate through
        /// _openNew; No switches at once. A failure on either path logs a warning and shows a
        /// message whose confirmation closes the viewer.
        /// </summary>
        public void AskToClose(ImageData imageData, string imageFilePath, Rotation rotation = 0)
        {
            if (!Adjustments.ConfigsAreEqual())
            {
                PopupMessage.ShowYesNo(18, "Save", "Do you want to save the template?",
                    () => {
                        try
                        {
                            _windowManager.ShowWindowAsync(SaveTemplateViewModel);
                            _openNew = true;
                        }
                        catch (Exception)
                        {
                            Logger.LogWarning("could not open new image");
                            PopupMessage.ShowOK(18, "Open Image", "Could not open image.\n Image viewer will close now", 
                              () => {  TryCloseAsync(); }, this.Window);
                        }
                    },
                    () =>
                    {
                       
                        try
                        {
                            OpenNewImage(imageData, imageFilePath, rotation);
                            
                        }
                        catch (Exception)
                        {
                            Logger.LogWarning("could not open new image");
                            PopupMessage.ShowOK(18, "Open Image", "Could not open image.\n Image viewer will close now", 
                              () => { TryCloseAsync(); }, this.Window);
                        }
                    }, 
                    this.Window);
            }
            else
            {
                OpenNewImage(imageData, imageFilePath, rotation);
            }

            // These fields are updated in every branch. SaveTemplate reads them when _openNew is
            // set, in order to open the requested image.
            _imageFilePath = imageFilePath;
            _imageData = imageData;
            _rotation = rotation;
        }
        /// <summary>
        /// Loads another image into the same editor. It updates the title, swaps the image in
        /// Adjustments, and reapplies the selected template, or a default config when none is
        /// selected. It then refreshes the bound image, the preview and the navigation state.
        /// </summary>
        public void OpenNewImage(ImageData imageData, string imageFilePath, Rotation rotation)
        {
            try
            {
                TitleBar.OpenProject = Path.GetFileName(imageFilePath);
            }
            catch (Exception)
            {
                Logger.LogWarning("Could not get file name for Titlebar");
            }
            NotifyOfPropertyChange(() => TitleBar);

            Adjustments.OpenNewImage(imageData, imageFilePath, rotation);

            ConvertConfig config = SelectedRecipeItem != null ? ConvertConfig.Deserialize(SelectedRecipeItem.Adjustments) : new ConvertConfig();
            Adjustments.SetConvertConfig(config, true);

            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => Preview);
            NotifyOfPropertyChange(() => this.ShowPreviousNext);
            EnableImageViewerButtons(imageData);

        }

        /// <summary>
        /// Enables navigation among the working-set images whose corrected orientation matches the
        /// selected camera. For example, with three matching images and the current one at index 0,
        /// Previous is off and Next is on. An image not in the list gives index -1, so Previous is
        /// off and Next is on whenever the list is non-empty. A null image leaves both flags
        /// unchanged.
        /// </summary>
        private void EnableImageViewerButtons(ImageData image)
        {
            if (image != null)
            {
                int activeOrientation = _projectEventGroup.SelectedCamera.Data;
                List<ImageData> imageList = _projectManager.WorkingSet.Images.Values.Where(i => i.GetCorrectedCameraOrientation() == activeOrientation).ToList();
                int currentImageIndex = imageList.IndexOf(image);
                IsPreviousEnabled = currentImageIndex > 0;
                IsNextEnabled = currentImageIndex < imageList.Count - 1;
            }
        }

        /// <summary>
        /// Hands navigation to the owner through OnGotoNextImage, passing the current image, path
        /// and window.
        /// </summary>
        public void PreviousImage()
        {
            OnGotoNextImage.Invoke(_imageData, false, _imageFilePath, Window);
        }

        public void NextImage()
        {
            OnGotoNextImage.Invoke(_imageData, true, _imageFilePath, Window);
        }

        /// <summary>
        /// Receives the preview rectangle from Adjustments.OnPreviewUpdated. The properties are
        /// plain, so each change is announced explicitly.
        /// </summary>
        public void UpdatePreview(double previewX, double previewY, double previewWidth, double previewHeight, bool showPreview)
        {
            PreviewX = previewX;
            PreviewY = previewY;
            PreviewWidth = previewWidth;
            PreviewHeight = previewHeight;
            ShowPreview = showPreview;

            NotifyOfPropertyChange(() => PreviewX);
            NotifyOfPropertyChange(() => PreviewY);
            NotifyOfPropertyChange(() => PreviewWidth);
            NotifyOfPropertyChange(() => PreviewHeight);
            NotifyOfPropertyChange(() => ShowPreview);
        }

        /// <summary>
        /// Entry point for key events from the view. Already-handled events and keys typed into a
        /// TextBox are ignored, so shortcuts do not fire while text is being edited.
        /// </summary>
        public void OnKeyDown(object sender, RoutedEventArgs e)
        {
            KeyEventArgs keyEventArgs = e as KeyEventArgs;
            if (keyEventArgs.Handled)
                return;

            if (e.OriginalSource is TextBox)
                return;

            if (keyEventArgs == null)
                return;

            OnKeyDown(keyEventArgs);
        }

        /// <summary>
        /// A held-down key's repeats trigger nothing. Ctrl+Z and Ctrl+Y run undo and redo when
        /// enabled, and mark the event handled even when disabled. Escape only turns off an active
        /// picker.
        /// </summary>
        public void OnKeyDown(KeyEventArgs args)
        {
            if (args.IsRepeat)
                return;

            bool ctrl = (Keyboard.IsKeyDown((Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)));
            bool shift = ((Keyboard.IsKeyDown(Key.LeftShift)) || Keyboard.IsKeyDown((Key.RightShift)));
            switch (args.Key)
            {
                case Key.Y:
                    if (ctrl)
                    {
                        if (RedoEnabled)
                            this.OnRedo();

                        args.Handled = true;
                    }
                    break;
                case Key.Z:
                    if (ctrl)
                    {
                        if (UndoEnabled)
                            this.OnUndo();

                        args.Handled = true;
                    }
                    break;

                case Key.Escape:
                    if (Image.Picker)
                    {
                        Image.Picker = false;
                        args.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts a possible drag on the preview and captures the mouse, so move and release events
        /// keep arriving even when the pointer leaves the element.
        /// </summary>
        public void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            UIElement previewElement = sender as UIElement;
            _previewMouseDown = true;
            if (previewElement == null)
                return;

            previewElement.CaptureMouse();
        }

        /// <summary>
        /// A release without movement counts as a click. The point is converted to fractions of the
        /// preview size and the view jumps there; for example, a click at (150, 50) on a 300 by 200
        /// preview gives (0.5, 0.25). A result of exactly (0, 0) is skipped.
        /// </summary>
        public void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _previewMouseDown = false;
            UIElement previewElement = sender as UIElement;
            _previewMouseDownPosition = e.GetPosition(previewElement);
            previewElement?.ReleaseMouseCapture();
            if (!_movePreview)
            {
                Point pos = _previewMouseDownPosition;
                Point point = new Point(pos.X/ Adjustments.ActualWidthPreview, pos.Y/Adjustments.ActualHeightPreview);
                if (point.X != 0 || point.Y != 0)
                {
                    Image.ImageCropCalculator.MoveToPoint(point);
                    Image.Convert();
                }
            }
            // Reset so that the next press starts out as a click again.
            _movePreview = false;
        }

        /// <summary>
        /// While the button is held, each move pans the view to the pointer, using the same
        /// fractional coordinates as a click, and marks the gesture as a drag.
        /// </summary>
        public void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            UIElement previewElement = sender as UIElement;
            if (_previewMouseDown && (previewElement != null))
            {
                Point pos = e.GetPosition(previewElement);
                Point point = new Point(pos.X/ Adjustments.ActualWidthPreview, pos.Y / Adjustments.ActualHeightPreview);
                if (point.X != 0 || point.Y != 0)
                {
                    Image.ImageCropCalculator.MoveToPoint(point);
                    Image.Convert();
                }
                _movePreview = true;
            }
        }

        /// <summary>
        /// Rebuilds the name list and the item list from AdjustmentTemplateList and selects the
        /// preferred template. That is the one just saved if there is one, otherwise the current
        /// shared selection. Entries that fail to load are logged and skipped, but index still
        /// counts every source entry.
        /// </summary>
        private void Initialize()
        {
            TemplatesList.Clear();
            RecipeList.Clear();

            int index = 0;
            string defaultName = _selectorName;
            if (string.IsNullOrEmpty(_selectorName))
            {
                defaultName = _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Data;
            }
            // Cleared so that the just-saved name is preferred for this one rebuild only.
            _selectorName = string.Empty;

            foreach (var recipe in _uiConfigurationEventGroup.AdjustmentTemplateList)
            {
                try
                {
                    RecipeList.Add(new AdjustmentTemplateItem(recipe, ValidateName));
                    TemplatesList.Add(recipe.Name);
                    if (recipe.Name == defaultName)
                    {
                        TemplatesIndex = index;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Could not read saved recipe. " + e.Message);
                }
                index++;
            }

            NotifyOfPropertyChange(() => TemplatesList);

        }
        /// <summary>
        /// Passed to each AdjustmentTemplateItem as its name check. The template manager decides
        /// whether the name is unique.
        /// </summary>
        private bool ValidateName(AdjustmentTemplate recipe)
        {
            return _adjustmentTemplateManager.IsRecipeNameUnique(recipe);
        }

        /// <summary>
        /// Deletes the selected template unless it is a factory template. After a successful
        /// delete, the lists are rebuilt and the old index is reapplied. The TemplatesIndex setter
        /// clamps it, so with three templates left an old index of 3 becomes 2.
        /// </summary>
        public void OnDelete()
        {
            AdjustmentTemplateItem item = this.SelectedRecipeItem;
            if (item == null)
                return;
            if (!item.IsFactoryTemplate)
            {
                if (_adjustmentTemplateManager.DeleteRecipe(item.Template))
                {
                    Initialize();
                    TemplatesIndex = _templateIndex;
                }
            }
            else
            {
                PopupMessage.Show(18, "Delete Template", "You cannot delete a factory template", Window);
            }
        }

        /// <summary>
        /// The navigation buttons are shown only while an image is loaded.
        /// </summary>
        public bool ShowPreviousNext { get { return _imageData != null; } }

        public bool IsPreviousEnabled
        {
            get { return _isPreviousEnabled; }
            set { base.Set(ref _isPreviousEnabled, value); }
        }

        public bool IsNextEnabled
        {
            get { return _isNextEnabled; }
            set { base.Set(ref _isNextEnabled, value); }
        }
        /// <summary>
        /// Stores the requested index, clamps it into the range of RecipeList, and selects that
        /// item, or null when the list is empty. For example, 5 with three items becomes 2, and -1
        /// becomes 0. With an empty list any value ends at 0 with no selection.
        /// </summary>
        public int TemplatesIndex
        {
            get => _templateIndex; set
            {
                base.Set(ref _templateIndex, value);
                if (value >= RecipeList.Count)
                {
                    _templateIndex = RecipeList.Count - 1;
                }
                if (_templateIndex < 0)
                {
                    _templateIndex = 0;
                }

                if (RecipeList.Count > 0)
                {
                    SelectedRecipeItem = RecipeList[_templateIndex];
                }
                else
                {
                    SelectedRecipeItem = null;
                }

            }
        }

        /// <summary>
        /// Besides storing the item, writes its name into SelectedAdjustmentTemplate, the event
        /// source this view model subscribes to for kTemplateListChanged. A null item leaves the
        /// shared name unchanged.
        /// </summary>
        public AdjustmentTemplateItem SelectedRecipeItem
        {
            get => _selectedRecipeItem; set
            {
                base.Set(ref _selectedRecipeItem, value);
                if (_selectedRecipeItem != null)
                {
                    _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Data = _selectedRecipeItem.Name;
                }
            }
        }

        public SaveTemplateViewModel SaveTemplateViewModel { get; set; }

        /// <summary>
        /// Client id used both when subscribing to the selected-template event and when
        /// HandleDataEvent is called directly.
        /// </summary>
        private enum EventId : int
        {
            kTemplateListChanged = 0,
        }
    }
}
