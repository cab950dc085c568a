/*
 * A tab view model that hosts the filter list and opens an adjustment viewer for an image chosen
 * there. Events from the filter view model are either passed straight outward (open image, open
 * filters) or handled here (go to adjustments). The adjustment viewer is created on first use and
 * reused after that. When it raises OnGoBack, ShowFilters sets ShowAdjustments to false, which
 * saves and closes the adjustments, and then the thumbnail is refreshed. The shared
 * AdjustmentsOpen flag in the project event group records whether the viewer is active.
 */
using System;
using Caliburn.Micro;
using iXProcess.EventGroups;
using DalveRix;
using System.Threading.Tasks;
using DalveRix.DataEvents;
using iXProcess.Project;
using iXProcess.UiImageInspector;
using P1WindowsFoundation.KeyboardManager;
using System.Windows.Media.Imaging;
using P1License;
using iXProcess.PreviewsManagement;
using iXProcess.ImageAdjustment;
using iXProcess.UiInfo.UiImageAdjustments.Filters;
using System.Windows;
using P1WindowsFoundation.UiMessageBox;


namespace iXProcess.UiInfo.UiImageAdjustments
{
    class UiAdjustmentInfoViewModel : PropertyChangedBase, IDataEventHandler, ITabViewModel
    {

        private readonly ProjectEventGroup _projectEventGroup;
        private readonly DataEventDispatcher _dataEventDispatcher;
        private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;
        private readonly ConvertConfigProvider _convertConfigProvider;
        private readonly ProjectManager _projectManager;

        private bool _showAdjustments;
        private readonly PreviewsManager _previewsManager;
        private readonly UiImageInspectorEventGroup _uiImageInspectorEventGroup;

        public UiAdjustmentInfoViewModel(IPreviewKeyboardHandler previewKeyboardHandler, ProjectManager projectManager, iXProcess.UiMap.UiMapViewModel uiMapViewModel, ProjectEventGroup projectEventGroup, ImageAdjustmentsListEventGroup imageAdjustmentsListEventGroup, UiConfigurationEventGroup uiConfigurationEventGroup, MapEventGroup mapEventGroup, UiImageInspectorEventGroup uiImageInspectorEventGroup,  PreviewsManager previewsManager, ConvertConfigProvider convertConfigProvider, ImageSelection imageSelection)
        {
            _projectManager = projectManager;
            _projectEventGroup = projectEventGroup;
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _convertConfigProvider = convertConfigProvider;
            _previewsManager = previewsManager;
            _uiImageInspectorEventGroup = uiImageInspectorEventGroup;

            // The dispatcher is given the dispatcher of the constructing thread, so
            // HandleDataEvent runs through it at Normal priority.
            _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);

            // The subscription is tagged with kIsProjectLoaded so HandleDataEvent can recognise it
            // by its client id.
            _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kIsProjectLoaded);

            // The filter view model gets most of the same dependencies; its three events are wired
            // below so this class can relay or act on them.
            FilterViewModel = new UiFilterAdjustmentsViewModel(previewKeyboardHandler, projectManager, uiMapViewModel, projectEventGroup, imageAdjustmentsListEventGroup, uiConfigurationEventGroup, mapEventGroup, previewsManager, convertConfigProvider, imageSelection);

            FilterViewModel.OnOpenImageWindow += OnOpenImage;
            FilterViewModel.OnGoToAdjustments += OnGoToAdjustments;

            FilterViewModel.OnOpenFiltersWindow += OnOpenFilters;

        }

        public void OnVisible()
        {
            IsVisible = true;
            // The selection tool list is refreshed before the filter view becomes visible.
            FilterViewModel.UpdateSelectionToolList();
            FilterViewModel.Visible = true;
        }

        public void OnInvisible()
        {
            IsVisible = false;

            FilterViewModel.Visible = false;
            FilterViewModel.ShowOriginal = false;
            // Hiding the tab also drops the show-original state and closes any filters window.
            FilterViewModel.CloseFilters();

            if (_projectEventGroup.AdjustmentsOpen.Data)
            {
                // GoBack reaches ShowFilters through OnGoBack, so leaving the tab while adjusting
                // saves and closes the adjustments.
                AdjustmentViewerViewModel.GoBack();
            }

        }

        private enum EventId
        {
            kIsProjectLoaded
        }

        /// <summary>
        /// Reads the live event-group value; HandleDataEvent raises the change notification when it
        /// changes.
        /// </summary>
        public bool ShowContent => _projectEventGroup.IsProjectLoaded.Data;

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if (clientId == (int)EventId.kIsProjectLoaded)
            {
                NotifyOfPropertyChange(() => ShowContent);
            }
        }

        public bool ShowAdjustments
        {
            get => _showAdjustments;
            // Setting false always calls SaveAndClose, even if it was already false; SaveAndClose
            // does nothing when no viewer exists. Setting true has no other effect.
            set
            {
                _showAdjustments = value;
                NotifyOfPropertyChange(() => ShowAdjustments);

                if (!_showAdjustments)
                {
                    SaveAndClose();
                }
            }
        }

        private void OnOpenImage(ImageData imageData, string path, Rotation rotation)
        {
            OnOpenImageWindow?.Invoke(imageData, path, rotation, null);
        }

        private void OnGoToAdjustments(ImageData imageData, string path, Rotation rotation)
        {
            // Adjustments are refused while the image viewer is open.
            if(_projectEventGroup.ImageViewerOpen.Data)
            {
                PopupMessage.Show(PopupMessageStyle.kOk, "Adjust image",
                        "Please close the open image viewer", null, true);

                return;
            }

            try
            {
                // An existing viewer is reused: only the image, path and rotation are swapped in.
                if (AdjustmentViewerViewModel != null)
                {
                    if (path != "")
                    {
                        AdjustmentViewerViewModel.OpenNewImage(imageData, path, rotation);
                    }
                    else
                    {
                        PopupMessage.Show(PopupMessageStyle.kOk, "Adjust image",
                            "The path to the image does not exist. \nPlease specify a path before trying to adjust the image",
                            null, true);
                    }
                }
                else
                {
                    if (path != "")
                    {
                        // On first use the viewer is built and its go-back, show-map and thumbnail
                        // events are wired. The map visibility is then pushed out with the current
                        // ShowImage value.
                        AdjustmentViewerViewModel = new UiAdjustmentViewerViewModel(imageData, path,
                        _uiConfigurationEventGroup,
                        _projectEventGroup, _uiImageInspectorEventGroup, _projectManager,_convertConfigProvider, rotation);

                        AdjustmentViewerViewModel.OnGoBack += ShowFilters;
                        AdjustmentViewerViewModel.OnShowMap += OnShowImage;

                        AdjustmentViewerViewModel.OnUpdateThumbnail += UpdateThumbnail;

                        OnShowMap?.Invoke(_uiConfigurationEventGroup.ShowImage.Data);
                    }
                    else
                    {
                        PopupMessage.Show(PopupMessageStyle.kOk, "Adjust image",
                            "The path to the image does not exist. \nPlease specify a path before trying to adjust the image",
                            null, true);

                        // With no viewer and no path there is nothing to open, so the open-state
                        // steps below are skipped.
                        return;
                    }
                }

                _projectEventGroup.AdjustmentsOpen.Data = true;
                // AdjustmentViewerViewModel is an auto-property with no notification of its own,
                // so the view is told here that it may have changed.
                NotifyOfPropertyChange(() => AdjustmentViewerViewModel);
                ShowAdjustments = true;

                _projectEventGroup.EnableShowFocusedImageFrame.Data = true;
            }
            catch (Exception)
            {
                PopupMessage.Show(PopupMessageStyle.kOk, "Adjust image",
                    "Could not open image " + path, null, true);
                
                imageData.PreviewBitmap = null;
            }
        }

        private void OnOpenFilters(FiltersWindowViewModel filtersWindowViewModel)
        {
            OnOpenFiltersWindow?.Invoke(filtersWindowViewModel);
        }

        /// <summary>
        /// Saves first and then closes the current viewer's adjustments. AdjustmentsOpen is cleared
        /// only when a viewer exists.
        /// </summary>
        private void SaveAndClose()
        {
            if (AdjustmentViewerViewModel != null)
            {
                AdjustmentViewerViewModel.Adjustments.SaveBeforeClosing(false);
                AdjustmentViewerViewModel.Adjustments.Close();

                _projectEventGroup.AdjustmentsOpen.Data = false;
            }
        }

        public event Action<ImageData, string, Rotation, Window> OnOpenImageWindow;
        public event Action<bool> OnShowMap;
        public event Action<FiltersWindowViewModel> OnOpenFiltersWindow;

        /// <summary>
        /// Stays null until the first successful go-to-adjustments and is kept after that.
        /// </summary>
        public UiAdjustmentViewerViewModel AdjustmentViewerViewModel { get; set; }

        public UiFilterAdjustmentsViewModel FilterViewModel { get; private set; }
        public bool IsVisible { get; set; }

        /// <summary>
        /// An image with the default convert config gets zero gains and loses its adjustments
        /// preview. Otherwise its config is compared, as serialized text, with the config stored
        /// for the preview-analysis set. If they match, nothing happens. If they differ, or either
        /// config is null, a new preview is built for the adjustments set.
        /// </summary>
        public void UpdateThumbnail(ImageData imageData)
        {
            if (imageData.HasDefaultConvertConfig())
            {
                imageData.CorrectedGainLeft = 0;
                imageData.CorrectedGainRight = 0;

                _previewsManager.RemoveImagePreview(imageData, _projectManager.AdjustmentsPreviewSetId);

                return;
            }

            var previewSetId = _projectManager.PreviewAnalysisPreviewSetId;
            var convertConfig = _previewsManager.GetConvertConfig(imageData.UniqueID, previewSetId);

            var currentConfig = imageData.GetConvertConfig();

            if (convertConfig != null && currentConfig != null &&
                convertConfig.Serialize() == currentConfig.Serialize())
            {
                return;
            }


            // Preview creation runs on a thread-pool task. The config is read again inside the
            // task, not taken from currentConfig.
            Task.Run(() =>
            {

                _previewsManager.CreateNewPreview(imageData, imageData.GetConvertConfig(), _projectManager.AdjustmentsPreviewSetId);
            });
        }


        private void ShowFilters(ImageData imageData)
        {
            // This runs first, so the save and close happen before the thumbnail check.
            ShowAdjustments = false;

            UpdateThumbnail(imageData);

            // Turns off the flag that the go-to-adjustments path turned on.
            _projectEventGroup.EnableShowFocusedImageFrame.Data = false;


        }

        public void OnShowImage(bool showImage)
        {
            // Relays the viewer's map-visibility request to this class's own OnShowMap listeners.
            OnShowMap?.Invoke(showImage);
        }
    }
}
