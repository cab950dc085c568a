/*
 * Exposes toolbar state for the map: layer toggles, the active tool, which image set is shown, and
 * undo, redo and reset commands. It keeps no copy of that state; getters read the shared map and
 * project event groups and setters write back to them. Changes made elsewhere arrive in two ways:
 * data events come through a DataEventDispatcher and are routed by client id, and edits to the
 * visible-layer collection raise notifications for all five layer toggles.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using Caliburn.Micro;
using iXProcess.EventGroups;
using DalveRix.DataEvents;
using System.Windows.Threading;

namespace iXProcess.UiToolBar;

internal class ToolBarViewModel : PropertyChangedBase, IDataEventHandler
{
    /// <summary>
    /// Layer membership in VisibleMapLayers is tested by these exact names.
    /// </summary>
    private static string MapLayer = "OpenStreetMap";
    private static string ImageLayer = "Image Thumbnails";
    private static string OverlapLayer = "Overlap Layer";
    private static string FlightLinesLayer = "Flight Lines";
    private static string ImageFootprintsLayer = "Image Footprints Layer";

    private Visibility _undoPanelVisibility;

    private MapEventGroup _mapEventGroup;
    private DataEventDispatcher _dataEventDispatcher;
    private ProjectEventGroup _projectEventGroup;

    public ToolBarViewModel(MapEventGroup mapEventGroup, ProjectEventGroup projectEventGroup)
    {
        _mapEventGroup = mapEventGroup;
        // The dispatcher is taken from the constructing thread, so data events are delivered on
        // that thread's dispatcher; the view model has to be built on the UI thread for handlers
        // to run there.
        _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
        // Client id 0 marks events that affect the tool buttons and image-set flags, id 1 the
        // workflow step that enables layers; ShowAllFlightLines also uses 0.
        _mapEventGroup.ActiveToolbarTool.Subscribe(_dataEventDispatcher, 0);

        _projectEventGroup = projectEventGroup;
        _projectEventGroup.ShowImagesOnMap.Subscribe(_dataEventDispatcher, 0);
        _projectEventGroup.WorkflowStep.Subscribe(_dataEventDispatcher, 1);
        _mapEventGroup.ShowAllFlightLines.Subscribe(_dataEventDispatcher, 0);
        // The layer collection is watched by a plain event, not through the dispatcher, so its
        // notifications are raised on whichever thread edits the collection.
        _mapEventGroup.VisibleMapLayers.CollectionChanged += NotifyMapLayersChanged;
    }

    #region IDataEventHandler implementation

    // This method is called on dispatcher thread
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        // Ids other than 0 and 1 are ignored.
        switch (clientId)
        {
            case 0:
                NotifyToolbarToolsButtons();
                break;
            case 1:
                NotifyEnableButtons();
                break;
        }
    }

    #endregion IDataEventHandler implementation

    #region Buttons Handlers

    public bool ShowMapLayer
    {
        get
        {
            // Each layer getter is true exactly when its name is in the collection.
            return _mapEventGroup.VisibleMapLayers.Contains(MapLayer);
        }

        set
        {
            // Add and remove are guarded, so a layer switched on twice is added once, and the same
            // pattern holds for every layer toggle below. The edit also triggers
            // NotifyMapLayersChanged, while the notification at the end fires even when nothing
            // changed.
            if (value)
            {
                if (!_mapEventGroup.VisibleMapLayers.Contains(MapLayer))
                {
                    _mapEventGroup.VisibleMapLayers.Add(MapLayer);
                }
            }
            else
            {
                if (_mapEventGroup.VisibleMapLayers.Contains(MapLayer))
                {
                    _mapEventGroup.VisibleMapLayers.Remove(MapLayer);
                }
            }
            NotifyOfPropertyChange("ShowMapLayer");
        }
    }

    public bool ShowImageLayer
    {
        get
        {
            return _mapEventGroup.VisibleMapLayers.Contains(ImageLayer);
        }

        set
        {
            if (value)
            {
                if (!_mapEventGroup.VisibleMapLayers.Contains(ImageLayer))
                {
                    _mapEventGroup.VisibleMapLayers.Add(ImageLayer);
                }
            }
            else
            {
                if (_mapEventGroup.VisibleMapLayers.Contains(ImageLayer))
                {
                    _mapEventGroup.VisibleMapLayers.Remove(ImageLayer);
                }
            }
            NotifyOfPropertyChange("ShowImageLayer");
        }
    }

    public bool ShowOverlapLayer
    {
        get
        {
            return _mapEventGroup.VisibleMapLayers.Contains(OverlapLayer);
        }

        set
        {
            if (value)
            {
                if (!_mapEventGroup.VisibleMapLayers.Contains(OverlapLayer))
                {
                    _mapEventGroup.VisibleMapLayers.Add(OverlapLayer);
                }
            }
            else
            {
                if (_mapEventGroup.VisibleMapLayers.Contains(OverlapLayer))
                {
                    _mapEventGroup.VisibleMapLayers.Remove(OverlapLayer);
                }
            }
            NotifyOfPropertyChange("ShowOverlapLayer");
        }
    }

    public bool ShowImageFootprintsLayer
    {
        get
        {
            return _mapEventGroup.VisibleMapLayers.Contains(ImageFootprintsLayer);
        }

        set
        {
            if (value)
            {
                if (!_mapEventGroup.VisibleMapLayers.Contains(ImageFootprintsLayer))
                {
                    _mapEventGroup.VisibleMapLayers.Add(ImageFootprintsLayer);
                }
            }
            else
            {
                if (_mapEventGroup.VisibleMapLayers.Contains(ImageFootprintsLayer))
                {
                    _mapEventGroup.VisibleMapLayers.Remove(ImageFootprintsLayer);
                }
            }
            NotifyOfPropertyChange("ShowImageFootprintsLayer");
        }
    }

    /// <summary>
    /// Footprints can be toggled only during the colour-balancing step and the overlap layer only
    /// while checking overlap; both refresh through client id 1.
    /// </summary>
    public bool EnableImageFootprintsLayer => _projectEventGroup.WorkflowStep.Data == WorkflowStepType.ColorBalancing;

    public bool EnableOverlapLayer => _projectEventGroup.WorkflowStep.Data == WorkflowStepType.CheckingOverlap;

    public bool ShowFlightLinesLayer
    {
        get
        {
            return _mapEventGroup.VisibleMapLayers.Contains(FlightLinesLayer);
        }

        set
        {
            if (value)
            {
                if (!_mapEventGroup.VisibleMapLayers.Contains(FlightLinesLayer))
                {
                    _mapEventGroup.VisibleMapLayers.Add(FlightLinesLayer);
                }
            }
            else
            {
                if (_mapEventGroup.VisibleMapLayers.Contains(FlightLinesLayer))
                {
                    _mapEventGroup.VisibleMapLayers.Remove(FlightLinesLayer);
                }
            }
            NotifyOfPropertyChange("ShowFlightLinesLayer");
        }
    }

    /// <summary>
    /// These commands carry no data; they only signal the matching event on the map event group.
    /// </summary>
    public void OnUndo()
    {
        _mapEventGroup.UndoEvent.Signal();
    }

    public void OnRedo()
    {
        _mapEventGroup.RedoEvent.Signal();
    }

    public void OnResetZoom()
    {
        _mapEventGroup.ResetZoomEvent.Signal();
    }

    public void OnResetRotation()
    {
        _mapEventGroup.ResetRotationEvent.Signal();
    }

    public void OnShowHilightedOnMap()
    {
        // The two image-set flags are refreshed only by NotifyToolbarToolsButtons, which runs for
        // client id 0, the id ShowImagesOnMap is subscribed with.
        _projectEventGroup.ShowImagesOnMap.Data = ShowImageOnMap.ShowHilightedImages;
    }

    public void OnShowMarkedForExportOnMap()
    {
        _projectEventGroup.ShowImagesOnMap.Data = ShowImageOnMap.ShowImagesMarkedForExport;
    }

    public bool IsZoomAndPanChecked
    {
        get
        {
            return _mapEventGroup.ActiveToolbarTool.Data == ToolbarTools.ZoomAndPan;
        }

        set
        {
            // The tools act like radio buttons: writing false never clears the active tool, and
            // the notification afterwards makes a button that was just unchecked re-read its
            // getter, which still returns true while its tool is active.
            if (value)
            {
                _mapEventGroup.ActiveToolbarTool.Data = ToolbarTools.ZoomAndPan;
            }

            NotifyToolbarToolsButtons();
        }
    }

    public bool IsMarqueeChecked
    {
        get
        {
            return _mapEventGroup.ActiveToolbarTool.Data == ToolbarTools.Marquee;
        }

        set
        {
            if (value)
            {
                _mapEventGroup.ActiveToolbarTool.Data = ToolbarTools.Marquee;
            }

            NotifyToolbarToolsButtons();
        }
    }

    public bool IsPenChecked
    {
        get
        {
            return _mapEventGroup.ActiveToolbarTool.Data == ToolbarTools.Pen;
        }

        set
        {
            if (value)
            {
                _mapEventGroup.ActiveToolbarTool.Data = ToolbarTools.Pen;
            }

            NotifyToolbarToolsButtons();
        }
    }

    public Visibility UndoPanelVisibility
    {
        get
        {
            return _undoPanelVisibility;
        }

        set
        {
           Set(ref _undoPanelVisibility, value);
        }
    }

    public bool ShowHilightedOnMap => _projectEventGroup.ShowImagesOnMap.Data == ShowImageOnMap.ShowHilightedImages;

    public bool ShowMarkedForExportOnMap => _projectEventGroup.ShowImagesOnMap.Data == ShowImageOnMap.ShowImagesMarkedForExport;

    #endregion Buttons Handlers

    #region UI helper Methods

    /// <summary>
    /// Also raises the two image-set flags, since ShowImagesOnMap and the tool events share client
    /// id 0.
    /// </summary>
    private void NotifyToolbarToolsButtons()
    {
        // Visible only in zoom-and-pan; otherwise Hidden, which keeps the panel's layout space.
        UndoPanelVisibility = IsZoomAndPanChecked ? Visibility.Visible : Visibility.Hidden;
        NotifyOfPropertyChange("IsZoomAndPanChecked");
        NotifyOfPropertyChange("IsMarqueeChecked");
        NotifyOfPropertyChange("IsPenChecked");
        NotifyOfPropertyChange("ShowHilightedOnMap");
        NotifyOfPropertyChange("ShowMarkedForExportOnMap");
    }

    /// <summary>
    /// Called for client id 1, when the workflow step changes.
    /// </summary>
    private void NotifyEnableButtons()
    {
        NotifyOfPropertyChange(() => EnableImageFootprintsLayer);
        NotifyOfPropertyChange(() => EnableOverlapLayer);
    }

    /// <summary>
    /// Raised for any change to the visible layers, whichever code made it, so all five toggles
    /// re-read their state.
    /// </summary>
    private void NotifyMapLayersChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        NotifyOfPropertyChange("ShowMapLayer");
        NotifyOfPropertyChange("ShowOverlapLayer");
        NotifyOfPropertyChange("ShowImageLayer");
        NotifyOfPropertyChange("ShowFlightLinesLayer");
        NotifyOfPropertyChange("ShowImageFootprintsLayer");
    }

    #endregion UI helper Methods
}
