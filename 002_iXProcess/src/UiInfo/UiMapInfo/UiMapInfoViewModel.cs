/*
 * Drives the map layers panel. It rebuilds the list of MapLayerViewModel rows whenever the
 * available layers change, keeps the project's layer order dictionary (MapIndex) in step with that
 * list, and switches certain layers on or off for particular workflow steps. Project and map
 * events arrive through a DataEventDispatcher into HandleDataEvent. Drag and drop reorders rows,
 * asks MapLayersManager to move the layer, then rewrites MapIndex from the new order. OnRestore
 * resets visibility to the project defaults and reapplies the DefaultMapIndex order. The class
 * also owns a FlightLinesViewModel built on the same MapEventGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiMap.Managers;
using GongSolutions.Wpf.DragDrop;
using DalveRix.DataEvents;
using System.Collections.ObjectModel;
using System.Windows;
using System.Drawing;
using DalveRix.Logging;

namespace iXProcess.UiInfo.UiMapInfo;

internal class UiMapInfoViewModel : PropertyChangedBase, IDropTarget, ITabViewModel, IDataEventHandler
{
    ProjectManager _projectManager;
    MapEventGroup _mapEventGroup;
    private readonly ProjectEventGroup _projectEventGroup;
    private readonly DataEventDispatcher _dataEventDispatcher;

    bool _showContent;

    enum EventId
    {
        kWorkflowStepChanged,
        kAvailableMapLayers,
    }

    public UiMapInfoViewModel(MapEventGroup mapEventGroup, ProjectManager projectManager,
        ProjectEventGroup projectEventGroup)
    {
        Layers = new BindableCollection<MapLayerViewModel>();
        _projectManager = projectManager;
        _mapEventGroup = mapEventGroup;
        _projectEventGroup = projectEventGroup;
        _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher,
            System.Windows.Threading.DispatcherPriority.Normal);

        _projectEventGroup.WorkflowStep.Subscribe(_dataEventDispatcher, (int)EventId.kWorkflowStepChanged);

        FlightLinesView = new FlightLinesViewModel(_mapEventGroup);

        _mapEventGroup.AvailableMapLayers.Subscribe(_dataEventDispatcher, (int)EventId.kAvailableMapLayers);
    }

    // called when the view is shown
    public void OnVisible()
    {
    }

    // called when the view is hidden
    public void OnInvisible()
    {
    }

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        switch ((EventId)clientId)
        {
            case EventId.kWorkflowStepChanged:
                OnWorkflowStepChanged();
                break;

            case EventId.kAvailableMapLayers:
                CreateMapLayerViewModels();
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Layers are found by substring match on the title, taking only the first match. Outside their
    /// workflow step, the overlap and excluded area layers are hidden only when a project is
    /// loaded; with no project loaded their visibility is left unchanged.
    /// </summary>
    private void OnWorkflowStepChanged()
    {
        var layer = Layers.FirstOrDefault((l) => l.Title.Contains("Overlap"));
        if (layer is not null)
        {
            if (_projectEventGroup.WorkflowStep.Data == WorkflowStepType.CheckingOverlap)
            {
                layer.Visibility = true;
            }
            else if (_projectEventGroup.IsProjectLoaded.Data)
            {
                layer.Visibility = false;
            }
        }

        layer = Layers.FirstOrDefault((l) => l.Title.Contains("Excluded Area"));
        if (layer is not null)
        {
            if (_projectEventGroup.WorkflowStep.Data == WorkflowStepType.ColorBalancing)
            {
                layer.Visibility = true;
            }
            else if (_projectEventGroup.IsProjectLoaded.Data)
            {
                layer.Visibility = false;
            }
        }

        // Without an active camera system configuration the footprint step is skipped, while the
        // visibility changes above still apply.
        if (_projectManager.ActiveCameraSystemConfiguration is null)
            return;

        // The footprint layer changes membership in EnabledMapLayers rather than VisibleMapLayers.
        // It is added during ColorBalancing and removed in other steps, but only while a project
        // is loaded.
        layer = Layers.FirstOrDefault((l) => l.Title.Contains("Image Footprints Layer"));
        if (layer is not null)
        {
            if (_projectEventGroup.WorkflowStep.Data == WorkflowStepType.ColorBalancing)
            {
                if (!_mapEventGroup.EnabledMapLayers.Contains(layer.Title))
                {
                    _mapEventGroup.EnabledMapLayers.Add(layer.Title);
                }
            }
            else if (_projectEventGroup.IsProjectLoaded.Data &&
                     _mapEventGroup.EnabledMapLayers.Contains(layer.Title))
            {
                _mapEventGroup.EnabledMapLayers.Remove(layer.Title);
            }
        }
    }

    void IDropTarget.DragOver(IDropInfo dropInfo)
    {
        // Only a layer dragged onto another layer gets the insert marker and move effect; other
        // drags keep their defaults.
        if (dropInfo.Data is MapLayerViewModel && dropInfo.TargetItem is MapLayerViewModel)
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            dropInfo.Effects = DragDropEffects.Move;
        }
    }

    void IDropTarget.Drop(IDropInfo dropInfo)
    {
        MapLayerViewModel layerSrc = (dropInfo.Data as MapLayerViewModel);
        MapLayerViewModel layerTgt = (dropInfo.TargetItem as MapLayerViewModel);
        // The manager receives both titles and their indices before the list moves, so it sees the
        // positions from before the move.
        MapLayersManager.MoveLayer(layerSrc.Title, Layers.IndexOf(layerSrc), layerTgt.Title, Layers.IndexOf(layerTgt));
        // Example: dropping index 0 onto index 2 in [A, B, C] removes A and reinserts it at 2,
        // giving [B, C, A].
        Layers.Move(Layers.IndexOf(layerSrc), Layers.IndexOf(layerTgt));

        // MapIndex is rebuilt so each title maps to its new position. Dictionary Add throws if two
        // rows share a title.
        _projectManager.MapIndex.Clear();
        foreach (var item in Layers)
        {
            _projectManager.MapIndex.Add(item.Title, Layers.IndexOf(item));
        }
    }

    private void CreateMapLayerViewModels()
    {
        Layers.Clear();

        var mapLayers = _mapEventGroup.AvailableMapLayers.Data;
        // The visible titles are copied before any rows are created, because each new row's
        // Visibility setter writes back to the shared collection while the loop runs.
        var visibleMapLayers = new ObservableCollection<string>(_mapEventGroup.VisibleMapLayers);

        for (var i = 0; i < mapLayers.Count; i++)
        {
            // Null or empty titles are logged and skipped, so Layers can hold fewer rows than
            // AvailableMapLayers.
            if (string.IsNullOrEmpty(mapLayers[i]))
            {
                Logger.LogWarning("We have a map that is null");
                continue;
            }

            var temp = new MapLayerViewModel(mapLayers[i], visibleMapLayers.Contains(mapLayers[i]), _mapEventGroup);

            // Pushes each new row's starting visibility to the map manager.
            MapLayersManager.ChangeLayerVisibility(temp.Title,
                temp.Visibility);

            Layers.Add(temp);
        }

        ShowContent = Layers.Count > 0;

        // Index synchronization
        if (!_projectManager.MapIndex.Any() || _projectManager.MapIndex.Count != Layers.Count)
        {
            SyncMapLayerAndIndexes();
        }

        SortMapLayers(_projectManager.MapIndex);
        // Reapplies the workflow-driven layer visibility to the fresh rows.
        OnWorkflowStepChanged();
    }

    public void OnRestore()
    {
        var defaultVisibleMaps = _projectManager.DefaultVisibleMapLayers;

        foreach (var item in Layers)
        {
            // Each assignment updates the shared VisibleMapLayers, so the map rows and the other
            // subscribers refresh.
            if (defaultVisibleMaps.Contains(item.Title))
            {
                item.Visibility = true;
            }
            else
            {
                item.Visibility = false;
            }
        }

        SortMapLayers(_projectManager.DefaultMapIndex);
    }

    /// <summary>
    /// Order the layer list corresponding with the _mapIndex values of them.
    /// </summary>
    private void SortMapLayers(Dictionary<string, int> mapLayersIndexes)
    {
        // The loop iterates a copy because Layers is reordered inside it. Rows are moved one at a
        // time, in their order before sorting, each to its recorded index.
        var mapLayers = new List<MapLayerViewModel>(Layers);

        // A count mismatch means the dictionary is stale, so it is rebuilt from the current order
        // instead of being used to sort.
        if (mapLayers.Count == mapLayersIndexes.Count)
        {
            foreach (var layer in mapLayers)
            {
                var indexOriginal = Layers.IndexOf(layer);
                var titleOriginal = layer.Title;

                // A title missing from the dictionary yields the default 0, which moves that row
                // to the top.
                var indexDest = mapLayersIndexes.FirstOrDefault(item => item.Key == layer.Title).Value;

                if (indexDest < Layers.Count)
                {
                    var titleAfter = Layers[indexDest].Title;
                    MapLayersManager.MoveLayer(titleOriginal, indexOriginal, titleAfter, indexDest);
                    Layers.Move(indexOriginal, indexDest);
                }
                else
                {
                    Logger.LogWarning("Map index is outside the allowed range");
                }
            }
        }
        else // Index synchronization
        {
            SyncMapLayerAndIndexes();
        }

    }

    /// <summary>
    /// The current map index contains the layers of the actual map loaded. This function sync the indexes with the layers.
    /// </summary>
    private void SyncMapLayerAndIndexes()
    {
        // Both dictionaries are reset to the current order, so a later OnRestore returns to this
        // order. IndexOf returns the first match, so duplicate titles would share an index, and
        // TryAdd keeps the first entry.
        _projectManager.MapIndex.Clear();
        _projectManager.DefaultMapIndex.Clear();
        foreach (var layer in Layers)
        {
            _projectManager.MapIndex.TryAdd(layer.Title, Layers.IndexOf(layer));
            _projectManager.DefaultMapIndex.TryAdd(layer.Title, Layers.IndexOf(layer));
        }
    }

    #region Modifiable Properties

    public bool ShowContent
    {
        get => _showContent;
        // Caliburn's Set raises change notification only when the value actually differs.
        set => Set(ref _showContent, value);
    }

    public BindableCollection<MapLayerViewModel> Layers { get; set; }

    /// <summary>
    /// Assigned from outside. Drop, SortMapLayers and CreateMapLayerViewModels call it directly.
    /// </summary>
    public MapLayersManager MapLayersManager { get; set; }

    public FlightLinesViewModel FlightLinesView { get; }

    #endregion // Modifiable Properties
}
