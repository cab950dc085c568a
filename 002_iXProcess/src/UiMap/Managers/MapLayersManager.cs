/*
 * Builds and runs the map's layer stack for a loaded project: web base map and terrain, map files
 * from the flight plan folder, image thumbnails, footprints or capture points, overlaps, ROIs,
 * excluded areas, flight lines, comments, a drawn selection polygon and a focus layer. Loading
 * starts from the constructor when a project is already loaded: a background task reads the flight
 * plan, then builds the remaining layers one step at a time on the dispatcher, and stops as soon
 * as IsProjectLoaded turns false. Each layer goes into the viewport, and all but the selection
 * polygon also go into _mapLayers, which the title-based visibility, ordering and unloading
 * methods search. Project manager events and collection-changed handlers keep ROIs, excluded
 * areas, comments and layer visibility in step with the project, and UnloadProject detaches them
 * and disposes the layers in the background. When IsPasPana is set, capture-point layers take the
 * place of the footprint and overlap layers.
 */
using iXProcess.Utils;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Diagnostics;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiMessageBox;
using UiMessageBox = P1WindowsFoundation.UiMessageBox;
using UiProgressBarDialog = P1WindowsFoundation.UiProgressBarDialog;
using System.IO;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.TerralensExtension;
using VelvaTo.Utils.BoundingBoxFinderTest;
using Caliburn.Micro;
using System;
using iXProcess.Project;
using iXProcess.EventGroups;
using iXProcess.UiMap.Managers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows;
using iXProcess.MapManagement.CustomPolygons;

namespace iXProcess.UiMap.Managers
{
	internal partial class MapLayersManager : EventHandlerThread
	{
		/// <summary>
		/// Label setting for the focus layer. ShowFocusImageLabel stores it, and CreateFocusLayer,
		/// ShowFocusedFramePolygon and the visibility handler pass it on, so a rebuilt focus layer
		/// keeps the user's choice.
		/// </summary>
		private bool _showFocusImageLabel;
		private readonly SolviZa.Viewport2D _viewport;
		private readonly string _mapCacheDirectory;
		private readonly ProjectManager _projectManager;
		private readonly iXProcess.EventGroups.MapEventGroup _mapEventGroup;
		private readonly ProjectEventGroup _projectEventGroup;
		private readonly OverlapEventGroup _overlapEventGroup;
		private readonly ColorBalancingEventGroup _colorBalancingEventGroup;
		private readonly Dispatcher _dispatcher;
		private readonly IPreviewKeyboardHandler _keyboardHandler;
		private readonly IWindowManager _windowManager;

		private readonly ImageSelection _imageSelection;

		/// <summary>
		/// Centre and corner-to-corner range in metres for the first camera view. FindPlanZoomRange
		/// or the image-position bounds fill them while maps load, and InitializeViewport reads
		/// them. While _planCenter is null, no camera is set.
		/// </summary>
		private SolviZa.GeoPoint _planCenter;
		private double _planRange;
		/// <summary>
		/// Set whose OnSetChanged event keeps the flight lines layer current. UpdateFlightItemSet
		/// moves the subscription when the set is replaced.
		/// </summary>
		private FlightItemSet _flightItemSet;

		private Dictionary<int, List<iXProcess.MapManagement.MapThumbnails.ImagePresentation>> _selectionsImagesMap;
		/// <summary>
		/// Layers that the title lookups search; the first layer with a matching title wins.
		/// UnloadProject sets this to null.
		/// </summary>
		private List<IMapLayer> _mapLayers;
		/// <summary>
		/// Elevation candidates for FootPrintCalculator. The built-in source comes from the web
		/// terrain service; the project source is the last terrain model file read from the flight
		/// plan. UpdateFootPrintCalculatorTerrain chooses between them.
		/// </summary>
		private SolviZa.MapSource _builtinTerrainMapSource;
		private SolviZa.MapSource _projectTerrainMapSource;
		private iXProcess.MapManagement.MapThumbnails.ImagesPresentationLayer _imagePresentationLayer;
		/// <summary>
		/// Holds the polygon the user is drawing. It is created near the end of the load steps, so
		/// the selection methods below expect loading to have reached that step.
		/// </summary>
		private iXProcess.MapManagement.CustomPolygons.EditablePolygon.EditablePolygonLayer _editablePolygonLayer;
		private iXProcess.MapManagement.CustomPolygons.GeoComments.GeoCommentsLayer _geoCommentsLayer;
		private iXProcess.MapManagement.Overlaps.OverlapLayer _overlapLayer;
		private iXProcess.MapManagement.Overlaps.CapturePointOverlapLayer _capturePointOverlapLayer;
		/// <summary>
		/// Set when LoadProject starts and cleared by UnloadProject; the constructor checks it
		/// before starting a load.
		/// </summary>
		private bool _projectLoaded;
		private iXProcess.MapManagement.FlightLines.FlightLinesLayer _flightLinesLayer;
		private iXProcess.MapManagement.CustomPolygons.ROIPolygon.ROIPolygonLayer _regionOfInterestLayer;
		private iXProcess.MapManagement.CustomPolygons.ExcludedAreaPolygon.ExcludedAreaColorBalancingPolygonLayer _excludedAreaColorBalancingPolygonLayer;
		/// <summary>
		/// Progress job for image loading. CreateImagesLayer creates it, StatusUpdate advances it,
		/// and AllImagesLoaded or Cancel closes it.
		/// </summary>
		private IProgressBar _progress;
		private iXProcess.MapManagement.ColorBalancing.ImageFootprintsLayer _imageFootprintsLayer;
		private iXProcess.MapManagement.CapturePoints.CapturePointsLayer _capturePointsLayer;
		private iXProcess.MapManagement.Focus.FocusLayer _focusLayer;
		/// <summary>
		/// Progress group created in the constructor before LoadProject. The loading task adds its
		/// jobs to it, and AllImagesLoaded marks it done.
		/// </summary>
		private IProgressBarJobGroup _jobGroup;

		/// <summary>
		/// First FlightLines map of the last load; it is reset to null at the start of each
		/// LoadFlightPlanLayers call.
		/// </summary>
		public SolviZa.MapSource FlightMap { get; private set; }
		/// <summary>
		/// Paths of the map files recognised by the last LoadFlightPlanLayers call. When the maps
		/// were read from the folder rather than from the project's cached list, they are copied
		/// into the project's MapSourceFiles at the end of that call.
		/// </summary>
		public List<string> MapSourceFiles { get; set; } = new List<string>();
		/// <summary>
		/// First ImageCenters map of the last load; it is reset together with FlightMap.
		/// </summary>
		public SolviZa.MapSource CaptureMap { get; private set; }
		/// <summary>
		/// Title of the flight plan map whose polygons were loaded as ROIs, as named in ROI.txt; it
		/// stays empty when none was loaded.
		/// </summary>
		private string _roiMapName = "";
		public string RoiMapName => _roiMapName;

		/// <summary>
		/// Camera centre and range that InitializeViewport recorded after setting up the view.
		/// </summary>
		public Tuple<SolviZa.GeoPoint, SolviZa.WorldDistance> DefaultZoom { get; private set; }

		/// <summary>
		/// Client ids handed to Subscribe. HandleDataEvent casts the id back to choose a case, so
		/// each value must stay distinct and match its Subscribe call.
		/// </summary>
		private enum EventId
		{
			kProjectLoadedEvent = 1,
			kMapLayerOpacityEvent,
			kOverlapsLoaded,
			kSelectedCameraChanged,
			kMapLayerVisibilityChanged,
			kUseBuiltInTerrainChanged,
		}

		/// <summary>
		/// Stores the collaborators and hooks the project manager's ROI, comment, excluded-area and
		/// colour-balancing events before anything is loaded. When a project is already loaded at
		/// construction, it creates the progress group and starts LoadProject; otherwise no load
		/// starts here.
		/// </summary>
		public MapLayersManager(SolviZa.Viewport2D viewport, string mapCacheDirectory,
			ProjectManager projectManager,
			iXProcess.EventGroups.MapEventGroup mapEventGroup, ProjectEventGroup projectEventGroup, OverlapEventGroup overlapEventGroup, ColorBalancingEventGroup colorBalancingEventGroup, Dispatcher dispatcher,
			IPreviewKeyboardHandler keyboardHandler, IWindowManager windowManager, ImageSelection imageSelection)
			: base(nameof(MapLayersManager), System.Threading.ThreadPriority.Normal, true) 
		{
			_viewport = viewport;
			_mapCacheDirectory = mapCacheDirectory;
			_projectManager = projectManager;
			_mapEventGroup = mapEventGroup;
			_projectEventGroup = projectEventGroup;
			_overlapEventGroup = overlapEventGroup;
			_colorBalancingEventGroup = colorBalancingEventGroup;
			_dispatcher = dispatcher;
			_keyboardHandler = keyboardHandler;
			_windowManager = windowManager;
			_imageSelection = imageSelection;
			_mapLayers = new List<IMapLayer>();
			_selectionsImagesMap = new Dictionary<int, List<iXProcess.MapManagement.MapThumbnails.ImagePresentation>>();

			_projectManager.OnRemovedGeoComment += RemovedGeoComment;
			_projectManager.OnRemovedRoi += RemovedRoi;
			_projectManager.OnRemovedExcludedAreaColorBalancing += RemovedExcludedAreaColorBalancing;
			_projectManager.OnHighlightRoiOnMap += HighlightRoi;
			_projectManager.OnHighlightExcludedAreaColorBalancingOnMap += HighlightExcludedAreaColorBalancing;
			_projectManager.OnUpdateColorBalancingPolygons += UpdateColorBalancingPolygons;

			// Data events are subscribed before LoadProject starts, so overlap, camera and terrain
			// changes raised while loading reach HandleDataEvent.
			SubscribeToDataEvents();

			if(!_projectLoaded && _projectEventGroup.IsProjectLoaded.Data)
			{
				_jobGroup = UiProgressBarDialog.MultiProgressBar.Create("Load map", false, null);

				LoadProject();
			}
		}

		private void UpdateReason(string reason, int imageCount)
		{
			if (imageCount == 0)
			{
				_projectEventGroup.ImagesOnMapSourceEvent.Data = "";
			}
			else
			{
				_projectEventGroup.ImagesOnMapSourceEvent.Data = $"{imageCount} Images: {reason}";
			}
		}

		/// <summary>
		/// Sets the status text, then returns the images that the thumbnail layer finds at the
		/// point. It returns null while the image layer does not exist.
		/// </summary>
		public List<ImageData> ShowAllImagesOfPoint(SolviZa.GeoPoint point)
		{
			_projectEventGroup.ImagesOnMapSourceEvent.Data = "Show all images covering point";

			return _imagePresentationLayer?.ShowImageThumbnailsAtPoint(point);
		}

		public List<ImageData> GetAllImagesOfPoint(SolviZa.GeoPoint point)
		{
			_projectEventGroup.ImagesOnMapSourceEvent.Data = "Get all images covering point";
			return _imagePresentationLayer?.GetImageThumbnailsAtPoint(point);
		}

		/// <summary>
		/// An empty list or a null reason clears the status text. Otherwise, for example, the
		/// reason "Selected" with three ids gives "Selected Images: 3". The layer then shows
		/// exactly these thumbnails.
		/// </summary>
		public void ShowImageThumbnails(List<string> imageIdList, string reason)
		{
			if(imageIdList.Count == 0 || reason == null)
			{
				_projectEventGroup.ImagesOnMapSourceEvent.Data = "";
			}
			else
			{
				_projectEventGroup.ImagesOnMapSourceEvent.Data = $"{reason} Images: {imageIdList.Count}";
			}
			if (_imagePresentationLayer != null)
			{
				_imagePresentationLayer.ShowImageThumbnails(imageIdList);
			}
		}

		/// <summary>
		/// Hides every thumbnail by passing an empty id list to the same call that
		/// ShowImageThumbnails uses.
		/// </summary>
		public void HideAllImageThumbnails()
		{
			_projectEventGroup.ImagesOnMapSourceEvent.Data = "";
			if (_imagePresentationLayer != null)
			{
				_imagePresentationLayer.ShowImageThumbnails(new List<string>());
			}
		}

		/// <summary>
		/// An empty id, or an id not in the working set, removes the focus objects. A known id
		/// shows its frame, with the RGB flag true only when the selected camera configuration is
		/// found and is RGB; a missing camera gives false. Every path except a missing focus layer
		/// redraws the viewport.
		/// </summary>
		public void ShowFocusedFramePolygon(string imageId)
		{
			if (_focusLayer == null)
				return;

			if(imageId == "")
			{
				_focusLayer.RemoveFocusObjects();
			}
			else if(_projectManager.WorkingSet.Images.TryGetValue(imageId, out var image))
			{
				var cameraConfigId = _projectEventGroup.SelectedCamera.Data;
				var camera = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => (cam.Id == cameraConfigId));
				_focusLayer.ShowFocusObjects(image, _projectManager.IsPasPana, camera?.ColorType == CameraColor.RGB, _showFocusImageLabel, _dispatcher);
			}
			else
			{
				_focusLayer.RemoveFocusObjects();
			}
			_viewport.update();
		}

		/// <summary>
		/// Keeps the flag for later focus layer rebuilds, and passes it with the image layer's
		/// visibility, so labels follow both settings.
		/// </summary>
		public void ShowFocusImageLabel(bool show)
		{
			if (_focusLayer == null)
				return;
			_showFocusImageLabel = show;
			_focusLayer.UpdateVisibility(_showFocusImageLabel, _imagePresentationLayer.Visibility);
		}

		/// <summary>
		/// The focus layer's visibility follows showPolygon even when no image layer exists.
		/// </summary>
		public void BringImageToFront(string imageId, bool showPolygon)
		{
			if (_imagePresentationLayer != null)
			{
				_imagePresentationLayer.BringImageToFront(imageId, showPolygon);
				_viewport.update();
			}

			if (_focusLayer != null)
			{
				_focusLayer.IsVisible = showPolygon;
			}
		}
		/// <summary>
		/// Sets only the focus layer's visibility from showPolygon.
		/// </summary>
		public void ShowFocusImageOnFocusLayer(string imageId, bool showPolygon)
		{
			if (_focusLayer != null)
			{
				_focusLayer.IsVisible = showPolygon;
			}
		}

		public void OrderImages(List<string> imageIds, string order)
		{
			if (_imagePresentationLayer != null)
			{
				_imagePresentationLayer.OrderImages(imageIds, order);
				_viewport.update();
			}
		}

		public void ShowImagePolygons(List<string> imageIds)
		{
			if (_imagePresentationLayer != null)
			{
				_imagePresentationLayer.ShowImagePolygons(imageIds);
				_viewport.update();
			}
		}

		/// <summary>
		/// IsPasPana chooses the capture point overlap layer. RemoveOverlapLayers keeps at most one
		/// of the two overlap layers alive, so the other field is null.
		/// </summary>
		public void ShowOverlap(int id)
		{
			if (_projectManager.IsPasPana)
			{
				if (_capturePointOverlapLayer != null)
				{
					_capturePointOverlapLayer.ShowOverlap(id);
					_viewport.update();
				}
			}
			else if (_overlapLayer != null)
			{
				_overlapLayer.ShowOverlap(id);
				_viewport.update();
			}
		}

		/// <summary>
		/// The viewport is passed into the layer call, and there is no separate update here as
		/// there is in ShowOverlap.
		/// </summary>
		public void ShowOverlaps(List<int> ids)
		{
			if (_projectManager.IsPasPana)
			{
				_capturePointOverlapLayer?.ShowOverlaps(ids, _viewport);
			}
			else
			{
				_overlapLayer?.ShowOverlaps(ids, _viewport);
			}
		}

		public void HideAllOverlaps()
		{
			if(_projectManager.IsPasPana)
			{
				if (_capturePointOverlapLayer != null)
				{
					_capturePointOverlapLayer.HideAll();
					_viewport.update();
				}
			}
			else if (_overlapLayer != null)
			{
				_overlapLayer.HideAll();
				_viewport.update();
			}
		}

		/// <summary>
		/// Removes any earlier marker before adding the new one, so a call replaces the marker.
		/// </summary>
		public void AddMarkerPoint(SolviZa.GeoPoint point)
		{
			if(_imagePresentationLayer != null)
			{
				_imagePresentationLayer.RemoveMarkerPoint();
				_imagePresentationLayer.AddMarkerPoint(point);
			}
		}

		public void RemoveMarkerPoint()
		{
			_imagePresentationLayer?.RemoveMarkerPoint();
		}

		/// <summary>
		/// Unknown titles and layers without a display object are ignored. After any move, the
		/// editable polygon layer is brought to the front again, so the drawn selection stays above
		/// every map layer.
		/// </summary>
		public void MoveLayer(string title, LayersMoveActions action)
		{
			var layer = _mapLayers.FirstOrDefault(m => m.Title == title);
			if (layer != null)
			{
				var visualObject = layer.DisplayObject;
				if (visualObject != null)
				{
					switch (action)
					{
						case LayersMoveActions.BringToFront: _viewport.bringToFront(visualObject);
							break;
						case LayersMoveActions.SendToBack: _viewport.sendToBack(visualObject);
							break;
						case LayersMoveActions.MoveUp: _viewport.raise(visualObject);
							break;
						case LayersMoveActions.MoveDown: _viewport.lower(visualObject);
							break;
					}
					_viewport.bringToFront(_editablePolygonLayer);
				}
			}
		}

		/// <summary>
		/// Example: a layer dragged from list position 2 to 5 uses moveBehind, and one dragged from
		/// 5 to 2 uses moveAhead; both calls take the destination first. An unknown title on either
		/// side makes the call do nothing. Viewport exceptions are logged as warnings and not
		/// rethrown.
		/// </summary>
		public void MoveLayer(string sourceTitle, int sourceIndex, string destTitle, int destIndex)
		{
			try
			{
				var sourceLayer = _mapLayers.FirstOrDefault(m => m.Title == sourceTitle);
				var destLayer = _mapLayers.FirstOrDefault(m => m.Title == destTitle);

				if (sourceLayer == null || sourceLayer.DisplayObject == null)
				{
					return;
				}
				if (destLayer == null || destLayer.DisplayObject == null)
				{
					return;
				}

				if (sourceIndex <= destIndex)
				{
					_viewport.moveBehind(destLayer.DisplayObject, sourceLayer.DisplayObject);
				}
				else
				{
					_viewport.moveAhead(destLayer.DisplayObject, sourceLayer.DisplayObject);
				}
				_viewport.bringToFront(_editablePolygonLayer);
			}
			catch (Exception e)
			{
				Logger.LogWarning("MoveLayer Exception: " + e.Message);
			}
		}

		public iXProcess.MapManagement.MapThumbnails.ImagePresentation GetImagePresentation(string imgId)
		{
			if (_imagePresentationLayer != null)
			{
				return _imagePresentationLayer.GetImagePresentation(imgId);
			}
			return null;
		}

		public iXProcess.MapManagement.CustomPolygons.GeoComments.GeoCommentPresentation GetGeoCommentPresentation(int id)
		{
			if (_geoCommentsLayer != null)
			{
				return _geoCommentsLayer.GetCommentPresentation(id);
			}
			return null;
		}

		/// <summary>
		/// The plain overlap layer is checked first. Since at most one of the two overlap layers
		/// exists, the result comes from whichever one that is.
		/// </summary>
		public iXProcess.MapManagement.Overlaps.OverlapPresentationBase GetOverlapPresentation(int id)
		{
			if (_overlapLayer != null)
			{
				return _overlapLayer.GetOverlapPresentation(id);
			}
			if (_capturePointOverlapLayer != null)
			{
				return _capturePointOverlapLayer.GetOverlapPresentation(id);
			}
			return null;
		}

		/// <summary>
		/// Changes the first layer with this title; an unknown title is ignored. The collection
		/// handlers below show and hide layers through this method.
		/// </summary>
		public void ChangeLayerVisibility(string title, bool visibility)
		{
			var layer = _mapLayers.FirstOrDefault(m => m.Title == title);
			if (layer != null)
			{
				layer.Visibility = visibility;
			}
		}

		/// <summary>
		/// Snapshot of title and visibility pairs in _mapLayers order. SetLayersVisibilities takes
		/// such a list back and skips titles that no longer exist.
		/// </summary>
		public List<(string, bool)> GetCurrentMapLayersVisibility()
		{
			return _mapLayers.Select(layer => (layer.Title, layer.Visibility)).ToList();
		}

		public void SetLayersVisibilities(List<(string, bool)> visibilities)
		{
			foreach (var tuple in visibilities)
			{
				var title = tuple.Item1;
				var visible = tuple.Item2;
				ChangeLayerVisibility(title, visible);
			}
		}

		/// <summary>
		/// Sets the layer's IsVisible, not the Visibility that the title lookups and handlers use.
		/// </summary>
		public void ForceFocusLayerVisibility()
		{
			if(_focusLayer != null)
			{
				_focusLayer.IsVisible = true;
			}
		}

		/// <summary>
		/// With reloadMaps true, the web services are not set up again and the project's cached map
		/// files are read. SetMapLayerVisibility adds the two collection handlers again, so this
		/// call pairs with UnloadMaps, which removes them.
		/// </summary>
		public void ReloadMaps()
		{
			LoadFlightPlanLayers(_projectEventGroup.FlightPlanPath.Data, true);
			SetMapLayerVisibility();
			_mapEventGroup.MapLayersCreatedEvent.Signal();
		}

		/// <summary>
		/// Removes the layers built from flight plan map files, matched by title against the base
		/// names of the project's MapSourceFiles. The collection handlers are detached first so
		/// that ReloadMaps, which attaches them again, leaves one subscription each.
		/// </summary>
		public void UnloadMaps()
		{
			_mapEventGroup.VisibleMapLayers.CollectionChanged -= OnVisibleLayerMapsChanged;
			_mapEventGroup.EnabledMapLayers.CollectionChanged -= OnEnabledLayerMapsChanged;
			// Iterates over a copy because matching layers are removed from _mapLayers inside the
			// loop.
			foreach (var layer in _mapLayers.ToList())
			{
				if (_projectManager.MapSourceFiles.Any(m => Path.GetFileNameWithoutExtension(m) == layer.Title) && layer is IXMapLayer)
				{
					var IXlayer = layer as IXMapLayer;
					_viewport.remove(IXlayer);
					_mapLayers.Remove(layer);
					IXlayer.Dispose();
					IXlayer = null;
				}
			}
			_viewport.update();
			// The list is then rebuilt without any other layer whose title matches a map file
			// name, so none of those titles can be found until a reload adds them back.
			var newMapLayers = _mapLayers.ToList();
			_mapLayers.Clear();
			foreach (var layer in newMapLayers)
			{
				if (!_projectManager.MapSourceFiles.Any(m => Path.GetFileNameWithoutExtension(m) == layer.Title))
				{
					_mapLayers.Add(layer);
				}
			}
		}

		/// <summary>
		/// Starts a new editable selection from a single point; AppendSelectionPolygon adds the
		/// later points.
		/// </summary>
		public void AddEditablePolygon(SolviZa.GeoPoint geoPoint)
		{
			var poly = new SolviZa.GeoPolygon();
			poly.append(geoPoint);
			_editablePolygonLayer.AddEditableSelection(poly);
		}

		/// <summary>
		/// Takes the finished points from the editable layer and routes them by type. Of these
		/// paths, only the ROI path discards the selection afterwards.
		/// </summary>
		public void ApproveSelectionPolygon(PolygonType type)
		{
			var points = _editablePolygonLayer.ApproveEditableSelection();
			switch (type)
			{
				case PolygonType.Highlight: HighlightImagesWithinPolygon(points); break;
				case PolygonType.Roi: AddNewRoiPolygon(points); break;
				case PolygonType.Comment: CreateNewGeoComment(points); break;
				case PolygonType.ExcludedFromColorBalancing: CreateNewExcludedFromColorBalance(points); break;
			}
		}

		/// <summary>
		/// Handler for the project manager's colour-balancing update. The footprint layer exists in
		/// standard mode and the capture points layer in IsPasPana mode, so whichever exists
		/// receives the lists.
		/// </summary>
		private void UpdateColorBalancingPolygons(List<ImageData> includedImages, List<ImageData> excludedImages, bool isThresholdUpdate = false)
		{
			_imageFootprintsLayer?.CreatePresentations(includedImages, excludedImages);
			if (_capturePointsLayer != null)
			{
				UpdateCapturePointPresentations(includedImages, excludedImages, isThresholdUpdate);
			}
		}
		public void DiscardSelectionPolygon()
		{
			_editablePolygonLayer.DiscardEditableSelection();
		}

		public void AppendSelectionPolygon(SolviZa.GeoPoint geoPoint)
		{
			_editablePolygonLayer.AppendPointToEditable(geoPoint);
		}

		public void RemovePointFromEditablePolygon(int index)
		{
			_editablePolygonLayer.RemovePointFromEditable(index);
		}

		public List<SolviZa.GeoPoint> GetEditablePoints()
		{
			return _editablePolygonLayer.EditableSelectionPoints;
		}

		/// <summary>
		/// Clears the highlight of every mission first, so each call replaces the previous
		/// highlight. A negative threshold (default -1) takes every image whose presentation
		/// intersects the polygon; zero or more asks the layer for images over that threshold. Only
		/// images in the working set whose corrected camera orientation equals SelectedCamera are
		/// marked. The signal and the cleared focus are sent after the lock is released.
		/// </summary>
		public void HighlightImagesWithinPolygon(List<SolviZa.GeoPoint> points, double threshold = -1)
		{
			var polygon = new SolviZa.GeoPolygon(points);
			lock (this)
			{
				foreach(var mission in _projectManager.WorkingSet.Missions)
				{
					mission.SetIsHighLightedForAll(false);
				}
				List<iXProcess.MapManagement.MapThumbnails.ImagePresentation> imagesFound = new List<iXProcess.MapManagement.MapThumbnails.ImagePresentation>();

				if (threshold < 0)
				{
					imagesFound = _imagePresentationLayer.GetAllIntersectedImages(polygon);
				}
				else
				{
					imagesFound = _imagePresentationLayer.GetAllImagesOverThreshold(polygon, threshold);
				}

				var activeOrientation = _projectEventGroup.SelectedCamera.Data;
				foreach (var img in imagesFound)
				{
					if(img != null)
					{
						if(_projectManager.WorkingSet.Images.Keys.Contains(img.ImageUniqueId) && img.Image.GetCorrectedCameraOrientation() == activeOrientation)
						{
							img.Image.ParentIsHighlighted = true;
						}
					}
				}
			}
			_mapEventGroup.HiglightedPointsChanged.Signal();
			_imageSelection.SetFocusedImage("");
		}

		/// <summary>
		/// Refused with a popup until IsImagesLoadedOnMap, because image flags are read from the
		/// image layer. The selection is discarded only after the ROI is stored.
		/// </summary>
		private void AddNewRoiPolygon(List<SolviZa.GeoPoint> points)
		{
			if (!_projectEventGroup.IsImagesLoadedOnMap.Data)
			{
				UiMessageBox.PopupMessage.Show(PopupMessage.IconType.Warning, "One more sec..", "Please wait for all images to be loaded (Images LED will be green)");
				return;
			}

			var polygon = new SolviZa.GeoPolygon(points);
			lock (this)
			{
				UpdateImagesWithinRoi(polygon);
			}
			DiscardSelectionPolygon();
			_mapEventGroup.MarkExportPointsChanged.Signal();
		}

		/// <summary>
		/// Handles removal started by the project manager. The ROI leaves the layer first so that
		/// UpdateImagesOfDeletedRoi, which tests against the layer's remaining ROIs, clears IsInROI
		/// only for images that no other ROI touches.
		/// </summary>
		private void RemovedRoi(SolviZa.GeoPolygon polygon)
		{
			if(_regionOfInterestLayer != null)
			{
				_regionOfInterestLayer.RemoveRoi(polygon);
				UpdateImagesOfDeletedRoi(polygon);
			}
		}

		private void HighlightRoi(SolviZa.GeoPolygon polygon, bool isHighlighted)
		{
			_regionOfInterestLayer?.HighlightRoi(polygon, isHighlighted);
		}

		/// <summary>
		/// Marks each intersecting image as in the ROI, then registers the polygon with the layer,
		/// FootPrintCalculator and the project list, and signals the list update. Images outside
		/// keep their current flag.
		/// </summary>
		private void UpdateImagesWithinRoi(SolviZa.GeoPolygon polygon)
		{
			List<iXProcess.MapManagement.MapThumbnails.ImagePresentation> imagesFound = _imagePresentationLayer.GetAllIntersectedImages(polygon);
			foreach (var img in imagesFound)
			{
				if (img != null)
				{
					img.Image.IsInROI = true;
				}
			}
			_regionOfInterestLayer.AddRoiPolygon(polygon);
			FootPrintCalculator.Instance.AddRoiPolygon(polygon);

			_projectManager.RegionsOfInterest.Add(polygon);
			_projectEventGroup.RegionsOfInterestListUpdated.Signal();
		}

		/// <summary>
		/// The ROI must already be gone from _regionOfInterestLayer, since IsImageInRoi tests only
		/// the layer's remaining ROIs. Example: an image touching ROIs A and B keeps IsInROI when A
		/// is deleted. Failures when removing the ROI from the project list and calculator are
		/// logged at debug level.
		/// </summary>
		private void UpdateImagesOfDeletedRoi(SolviZa.GeoPolygon polygon)
		{
			if(_imagePresentationLayer != null)
			{
				List<iXProcess.MapManagement.MapThumbnails.ImagePresentation> imagesFound = _imagePresentationLayer.GetAllIntersectedImages(polygon);
				foreach (var img in imagesFound)
				{
					if (img != null)
					{
						var imageData = img.Image;
						if (!IsImageInRoi(imageData))
						{
							imageData.IsInROI = false;
						}
					}
				}

				try
				{
					_projectManager.RegionsOfInterest.Remove(polygon);
					FootPrintCalculator.Instance.RemoveRoiPolygon(polygon);
				}
				catch(Exception)
				{
					Logger.LogDebug("MapLayersManager: failed removing AOI from project list");
				}
				
			}
		}

		/// <summary>
		/// Builds the image's footprint polygon from FootPrintCorners and returns true at the first
		/// ROI it intersects, or false when none does or the layer holds none.
		/// </summary>
		private bool IsImageInRoi(ImageData image)
		{
			var polygons = _regionOfInterestLayer.GetRois();

			var polygon = new SolviZa.GeoPolygon(image.FootPrintCorners);

			foreach (var roi in polygons)
			{
				if (SolviZa.PrimitiveIntersection.isIntersecting(polygon, roi))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Refused until images are loaded. It approves the current editable selection as the
		/// polygon, adds every tag in tagList to every image the polygon intersects, then signals
		/// ImagesChanged.
		/// </summary>
		public void AddTagImagesWithinPolygon(List<string> tagList)
		{
			if (!_projectEventGroup.IsImagesLoadedOnMap.Data)
			{
				UiMessageBox.PopupMessage.Show(PopupMessage.IconType.Warning, "One more sec..", "Please wait for all images to be loaded (Images LED will be green)");
				return;
			}

			var polygon = new SolviZa.GeoPolygon(_editablePolygonLayer.ApproveEditableSelection());
			lock (this)
			{
				List<iXProcess.MapManagement.MapThumbnails.ImagePresentation> imagesFound = _imagePresentationLayer.GetAllIntersectedImages(polygon);
				foreach (var img in imagesFound)
				{
					foreach (var tag in tagList)
					{
						img.Image.AddTag(tag);
					}
				}
			}
			_mapEventGroup.ImagesChanged.Signal();
		}

		/// <summary>
		/// The project manager may return null, in which case nothing is drawn. Otherwise the area
		/// goes to the excluded-area layer and, in capture point mode, to the capture points layer
		/// too.
		/// </summary>
		private void CreateNewExcludedFromColorBalance(List<SolviZa.GeoPoint> points)
		{
			if (!_projectEventGroup.IsImagesLoadedOnMap.Data)
			{
				UiMessageBox.PopupMessage.Show(PopupMessage.IconType.Warning, "One more sec..", "Please wait for all images to be loaded (Images LED will be green)");
				return;
			}

			var polygon = new SolviZa.GeoPolygon(points);
			var excludedArea = _projectManager.AddExcludedAreaColorBalancing(polygon);
			if (excludedArea != null)
			{
				_excludedAreaColorBalancingPolygonLayer.AddAreaPolygon(excludedArea);
				if (_capturePointsLayer != null)
				{
					_capturePointsLayer.AddExcludedArea(excludedArea);
				}
			}
		}

		/// <summary>
		/// Handles removal started by the project manager, taking the area off both layers that
		/// show it.
		/// </summary>
		private void RemovedExcludedAreaColorBalancing(ExcludedAreaColorBalancing area)
		{
			_excludedAreaColorBalancingPolygonLayer.RemoveAreaPolygon(area);
			_capturePointsLayer?.RemoveExcludedArea(area);
		}

		private void RemovedExcludedAreaColorBalancing(SolviZa.GeoPoint point)
		{
			// Excluded areas can be removed by clicking only in the color balancing step; ROIs can
			// be removed only in the area of interest step.
			if(_projectEventGroup.WorkflowStep.Data == WorkflowStepType.ColorBalancing)
			{
				var areas = _excludedAreaColorBalancingPolygonLayer.FindExcludedAreaColorBalancingForRemoval(point);
				if (areas.Count > 0)
				{
					UiMessageBox.PopupMessage.ShowYesNo(PopupMessage.IconType.Warning, "Wait", $"Are you sure you want to remove {areas.Count} excluded areas from color balancing?", 
						delegate 
						{
							_excludedAreaColorBalancingPolygonLayer.RemoveAreas(areas);
							foreach (var area in areas)
							{
								_projectManager.RemoveExcludedAreaColorBalancingFromMap(area);
							}
						});
				}
			}
		}

		private void HighlightExcludedAreaColorBalancing(ExcludedAreaColorBalancing obj)
		{
			_excludedAreaColorBalancingPolygonLayer.HighlightExcludedArea(obj);
		}

		/// <summary>
		/// Refused until images are loaded. The layer assigns the comment id, the project stores
		/// the comment under that id, and the returned object is linked back so the layer and the
		/// project refer to the same comment.
		/// </summary>
		public void CreateNewGeoComment(List<SolviZa.GeoPoint> points)
		{
			if (!_projectEventGroup.IsImagesLoadedOnMap.Data)
			{
				UiMessageBox.PopupMessage.Show(PopupMessage.IconType.Warning, "One more sec..", "Please wait for all images to be loaded (Images LED will be green)");
				return;
			}

			var polygon = new SolviZa.GeoPolygon(points);
			var comment = _geoCommentsLayer.AddGeoComment(polygon);
			var geoComment = _projectManager.AddGeoComment(comment.ID, points);
			comment.GeoComment = geoComment;
		}

		/// <summary>
		/// The three checks run independently, so one click can ask to remove a comment, ROIs and
		/// excluded areas. ROIs and excluded areas are offered only in their own workflow step.
		/// </summary>
		public void RemoveAtPoint(SolviZa.GeoPoint point)
		{
			RemoveGeoCommentIfNeeded(point);
			RemoveROIIfNeeded(point);
			RemovedExcludedAreaColorBalancing(point);
			_viewport.update();
		}

		public IList<SolviZa.GeoPolygon> FindRoiForRemoval(SolviZa.GeoPoint point)
		{
			return _regionOfInterestLayer.FindRoiForRemoval(point);
		}

		/// <summary>
		/// Removes only in the EliminatingOutsideROI step and only after Yes. The layer drops the
		/// ROIs before UpdateImagesOfDeletedRoi runs for each one, which that method needs.
		/// </summary>
		public void RemoveROIIfNeeded(SolviZa.GeoPoint point)
		{
			if (_projectEventGroup.WorkflowStep.Data == WorkflowStepType.EliminatingOutsideROI)
			{
				var rois = FindRoiForRemoval(point);
				if (rois.Count > 0)
				{
					UiMessageBox.PopupMessage.ShowYesNo(PopupMessage.IconType.Warning, "Wait", $"Are you sure you want to remove {rois.Count} AOI?", 
						delegate 
						{
							lock (this)
							{
								_regionOfInterestLayer.RemoveRois(rois);
								foreach (var roi in rois)
								{
									UpdateImagesOfDeletedRoi(roi);
								}
								_projectEventGroup.RegionsOfInterestListUpdated.Signal();
							}
						});
				}
			}
		}

		/// <summary>
		/// GetCommentAt returns -1 when no comment is under the point. On Yes, the map copy is
		/// removed before the project's.
		/// </summary>
		private void RemoveGeoCommentIfNeeded(SolviZa.GeoPoint point)
		{
			var commentId = _geoCommentsLayer.GetCommentAt(point);
			if (commentId != -1)
			{
				UiMessageBox.PopupMessage.ShowYesNo(PopupMessage.IconType.Warning, "Wait", "Are you sure you want to remove the geographical comment?", 
					delegate 
					{
						lock (this)
						{
							RemovedGeoComment(commentId);
							_projectManager.RemoveGeoComment(commentId);
						}
				});
			}
		}

		private void RemovedGeoComment(int id)
		{
			_geoCommentsLayer?.RemoveGeoComment(id);
		}

		/// <summary>
		/// The ids passed here come back as clientId in HandleDataEvent.
		/// </summary>
		private void SubscribeToDataEvents()
		{
			_projectEventGroup.IsProjectLoaded.Subscribe(DataEventDispatcher,  (int) EventId.kProjectLoadedEvent);
			_projectEventGroup.IsOverlapsLoaded.Subscribe(DataEventDispatcher, (int) EventId.kOverlapsLoaded);
			_projectEventGroup.SelectedCamera.Subscribe(DataEventDispatcher, (int) EventId.kSelectedCameraChanged);
			_projectEventGroup.UseBuiltInTerrain.Subscribe(DataEventDispatcher, (int) EventId.kUseBuiltInTerrainChanged);
		}

		private void UnsubscribeToDataEvents()
		{
			_projectEventGroup.IsProjectLoaded.Unsubscribe(DataEventDispatcher, (int) EventId.kProjectLoadedEvent);
			_projectEventGroup.IsOverlapsLoaded.Unsubscribe(DataEventDispatcher, (int) EventId.kOverlapsLoaded);
			_projectEventGroup.SelectedCamera.Unsubscribe(DataEventDispatcher, (int) EventId.kSelectedCameraChanged);
			_projectEventGroup.UseBuiltInTerrain.Unsubscribe(DataEventDispatcher, (int) EventId.kUseBuiltInTerrainChanged);
		}

		private void LoadProject()
		{
			_projectLoaded = true;

			// Loading runs off the calling thread. Only the flight plan step and the presenting of
			// overlaps already loaded run on the task itself; the flight plan step moves its
			// viewport work onto the dispatcher.
			Task.Run(() =>
			{
				// The activity and the job are closed by ProjectStillLoaded when the project has
				// closed, or at the end of the task otherwise.
				var activity = new ScopedActivity("Loading flight plan...");
				var progress = _jobGroup.AddJob("Loading Flight Plan");
				progress.SetMax(8);

				// Returns IsProjectLoaded, and on false also closes the job and the activity, so
				// the early returns below leave nothing open.
				bool ProjectStillLoaded()
				{
					var loaded = _projectEventGroup.IsProjectLoaded.Data;
					if (!loaded)
					{
						progress.Close();
						activity.Dispose();
					}

					return loaded;
				}

				// Each step checks that the project is still loaded, advances the job by one with
				// the step title, then runs the action; false tells the caller to stop.
				bool KeepLoading(Action action, string progressTitle)
				{
					var continueLoading = ProjectStillLoaded();
					if(continueLoading)
					{
						progress.UpdateProgress(1, progressTitle);
						action();
					}
					else
					{
						Logger.LogDebug("MapLayersManager: project closed while loading, stopped at " + progressTitle);
					}

					return continueLoading;
				}

				if (!KeepLoading(() => LoadFlightPlanLayers(_projectEventGroup.FlightPlanPath.Data), "Loading Flight Map Layers"))
					return;

				// All remaining layer creation runs in one dispatcher call, in this order. A
				// return inside this lambda ends only the dispatcher work; the task then carries
				// on below.
				Dispatcher.Invoke(() =>
				{
					if (!KeepLoading(CreateImagesLayer, "Create Image Layer"))
						return;

					// Capture point mode builds capture point layers in place of the footprint and
					// overlap layers.
					if(_projectManager.IsPasPana)
					{
						if (!KeepLoading(CreateCapturePointsLayer, "Create Capture Points Layer"))
							return;
						if (!KeepLoading(CreateCapturePointOverlapLayer, "Create Capture Point Overlap Layer"))
							return;
					}
					else
					{
						if (!KeepLoading(CreateImageFootprintsLayer, "Create Footprint Layer"))
							return;
						if (!KeepLoading(CreateOverlapLayer, "Create Overlap Layer"))
							return;
					}

					if (!KeepLoading(CreateExcludedAreasColorBalanceLayer, "Create Excluded Areas Layer"))
						return;
					if (!KeepLoading(CreateFlightLinesLayer, "Create Flight Lines Layer"))
						return;
					if (!KeepLoading(CreateGeoCommentLayer, "Create Comments Layer"))
						return;

					// Reverses the layers added so far (web maps, flight plan maps, ROI and the
					// layers above), so the last created comes first in the list and in the
					// published layer titles. The editable polygon and focus layers are added
					// after this.
					_mapLayers.Reverse();

					if (!ProjectStillLoaded())
						return;
					// Runs before the editable polygon and focus layers exist. The editable layer
					// never enters _mapLayers, and the focus layer is later filtered out by title.
					SetMapLayerVisibility();

					if (!KeepLoading(CreateEditablePolygonLayer, "Create Polygon Layer"))
						return;
					if (!KeepLoading(CreateFocusLayer, "Create Focus Layer"))
						return;
					KeepLoading(InitializeViewport, "Finalize Map");
				});

				// Overlaps loaded before the overlap layer step were presented on a layer that the step
				// has replaced, so they are presented again on the layer now shown. This runs off the
				// dispatcher, as the overlap event does, as the build holds the layer's lock while it
				// waits on the dispatcher.
				if (_projectEventGroup.IsOverlapsLoaded.Data)
					CreateOverlapPresentations();

				// Signals that layer creation has finished; ReloadMaps sends the same signal.
				_mapEventGroup.MapLayersCreatedEvent.Signal();

				progress.Close();
				activity.Dispose();
			});
		}

		/// <summary>
		/// When the project has no stored visible list, the layers' current Visibility is used and
		/// also saved as DefaultVisibleMapLayers; otherwise the stored list is used. The
		/// collections are filled before the handlers are attached, so filling them does not toggle
		/// layers. Each call attaches the handlers again.
		/// </summary>
		private void SetMapLayerVisibility()
		{
			List<string> visibleLayers;
			if (!_projectManager.VisibleMapLayers.Any())
			{
				visibleLayers = new List<string>(_mapLayers.Where(m => m.Visibility).Select(m => m.Title).ToList());
				_projectManager.DefaultVisibleMapLayers = _mapLayers.Where(m => m.Visibility).Select(m => m.Title).ToList();
			}
			else
			{
				visibleLayers = new List<string>(_projectManager.VisibleMapLayers);
			}

			_mapEventGroup.VisibleMapLayers.Clear();
			foreach (var layerVisible in visibleLayers)
			{
				// Returning here leaves both handlers unattached and the available and enabled
				// lists unchanged.
				if (!_projectEventGroup.IsProjectLoaded.Data)
				{
					return;
				}
				_mapEventGroup.VisibleMapLayers.Add(layerVisible);
			}

			// Every layer except the one titled "Focus Layer" is listed as available and enabled.
			// The handlers show a layer only while its title is in both VisibleMapLayers and
			// EnabledMapLayers.
			_mapEventGroup.AvailableMapLayers.Data = _mapLayers.Where(m => m.Title != "Focus Layer").Select(m => m.Title).ToList();
			_mapEventGroup.VisibleMapLayers.CollectionChanged += OnVisibleLayerMapsChanged;

			_mapEventGroup.EnabledMapLayers.Clear();
			foreach (var layerAvailable in _mapEventGroup.AvailableMapLayers.Data)
			{
				_mapEventGroup.EnabledMapLayers.Add(layerAvailable);
			}

			_mapEventGroup.EnabledMapLayers.CollectionChanged += OnEnabledLayerMapsChanged;
		}

		/// <summary>
		/// Receives the ids from SubscribeToDataEvents. The overlap event builds presentations only
		/// when the flag is true. A camera change switches both capture point layers to RGB
		/// footprints or not, and is ignored when no camera matches. A terrain setting change
		/// chooses the elevation source again and asks for a footprint recalculation.
		/// </summary>
		public override void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			var eventId = (EventId) clientId;
			switch (eventId)
			{
				case EventId.kOverlapsLoaded:
				{
					if (_projectEventGroup.IsOverlapsLoaded.Data)
					{
						CreateOverlapPresentations();
					}
					break;
				}
				case EventId.kSelectedCameraChanged:
				{
					if(_capturePointsLayer != null)
					{
						var activeOrientation = _projectEventGroup.SelectedCamera.Data;
						var camera = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => (cam.Id == activeOrientation));
						if (camera == null)
							break;
						_capturePointsLayer.SetFootprintMode(camera.ColorType == CameraColor.RGB);
						_capturePointOverlapLayer.SetFootprintMode(camera.ColorType == CameraColor.RGB);
					}
					break;
				}
				case EventId.kUseBuiltInTerrainChanged:
				{
					UpdateFootPrintCalculatorTerrain(true);
					break;
				}
				case EventId.kMapLayerVisibilityChanged:
					break;
			}
		}

		/// <summary>
		/// Creates the mode's overlap layer if it is missing, which removes the other kind, then
		/// builds presentations from the project's overlaps. It is reached from HandleDataEvent and
		/// from the end of the loading task.
		/// </summary>
		private void CreateOverlapPresentations()
		{
			if (_projectManager.IsPasPana)
			{
				if (_capturePointOverlapLayer == null)
				{
					CreateCapturePointOverlapLayer();
				}
				_capturePointOverlapLayer.CreatePresentations(_projectManager.Overlaps);
			}
			else
			{
				if (_overlapLayer == null)
				{
					CreateOverlapLayer();
				}
				_overlapLayer.CreatePresentations(_projectManager.Overlaps);
			}
		}

		/// <summary>
		/// The layer is filled at once from the working set through UpdateFlightItemSet, and again
		/// on every later set change.
		/// </summary>
		private void CreateFlightLinesLayer()
		{
			_flightLinesLayer = new iXProcess.MapManagement.FlightLines.FlightLinesLayer(_mapEventGroup);
			_viewport.add(_flightLinesLayer);
			_mapLayers.Add(_flightLinesLayer);
			_flightLinesLayer.Visibility = true;

			UpdateFlightItemSet(_projectManager.WorkingSet);
		}

		/// <summary>
		/// The old set's handler is removed before the new one is added, so repeated calls do not
		/// stack handlers. OnWorkingSetChanged runs once so the lines show without waiting for an
		/// event.
		/// </summary>
		private void UpdateFlightItemSet(FlightItemSet flightItemSet)
		{
			if(_flightItemSet != null)
			{
				_flightItemSet.OnSetChanged -= OnWorkingSetChanged;
			}

			_flightItemSet = flightItemSet;
			_flightItemSet.OnSetChanged += OnWorkingSetChanged;
			OnWorkingSetChanged();
		}

		/// <summary>
		/// Returns while the flight lines layer does not exist. Otherwise it gathers every line
		/// pass of every mission and replaces the layer's items with them.
		/// </summary>
		private void OnWorkingSetChanged()
		{
			if (_flightLinesLayer == null)
			{
				return;
			}
			
			var linePasses = new List<LinePass>();
			foreach (var mission in _flightItemSet.Missions)
			{
				linePasses.AddRange(mission.Lines.Values);
			}

			_flightLinesLayer.UpdateLinePassItems(linePasses);
		}

		// Takes both overlap layers out of the viewport and the layer list, so only the one created
		// next is shown.
		private void RemoveOverlapLayers()
		{
			if (_overlapLayer != null)
			{
				_viewport.remove(_overlapLayer);
				_mapLayers.Remove(_overlapLayer);
				_overlapLayer = null;
			}
			if (_capturePointOverlapLayer != null)
			{
				_viewport.remove(_capturePointOverlapLayer);
				_mapLayers.Remove(_capturePointOverlapLayer);
				_capturePointOverlapLayer = null;
			}
		}

		/// <summary>
		/// RemoveOverlapLayers runs first so that at most one overlap layer is in the viewport and
		/// the list.
		/// </summary>
		private void CreateOverlapLayer()
		{
			RemoveOverlapLayers();

			_overlapLayer = new iXProcess.MapManagement.Overlaps.OverlapLayer(_overlapEventGroup, _dispatcher, _mapEventGroup.MapRendering, _windowManager, _keyboardHandler);
			_viewport.add(_overlapLayer);
			_mapLayers.Add(_overlapLayer);
			_overlapLayer.Visibility = true;
		}

		/// <summary>
		/// Same replacement rule as CreateOverlapLayer, for capture point mode.
		/// </summary>
		private void CreateCapturePointOverlapLayer()
		{
			RemoveOverlapLayers();

			_capturePointOverlapLayer = new iXProcess.MapManagement.Overlaps.CapturePointOverlapLayer(_overlapEventGroup, _dispatcher, _mapEventGroup.MapRendering, _windowManager, _keyboardHandler);
			_viewport.add(_capturePointOverlapLayer);
			_mapLayers.Add(_capturePointOverlapLayer);
			_capturePointOverlapLayer.Visibility = true;
		}

		/// <summary>
		/// The job maximum is the image count plus one percent, plus one. For example, 250 images
		/// give 250 + 2 + 1 = 253 with integer division, and 0 images give 1.
		/// </summary>
		private void CreateImagesLayer()
		{
			var noOfImages = _projectManager.FullSet.Images.Count;
			var progressMax = noOfImages + noOfImages / 100 + 1;
			_progress = _jobGroup.AddJob("Loading images");
			_progress.SetMax(progressMax);

			_imagePresentationLayer = new iXProcess.MapManagement.MapThumbnails.ImagesPresentationLayer(_projectEventGroup, _projectManager, _mapEventGroup.MapRendering);
			// The handlers are attached before CreateImagePresentations, so events raised during
			// creation reach them.
			_imagePresentationLayer.OnPresentationCreated += StatusUpdate;
			_imagePresentationLayer.OnAllImagesLoaded += AllImagesLoaded;
			_imagePresentationLayer.OnCancelled += Cancel;

			_imagePresentationLayer.CreateImagePresentations(_projectManager.FullSet.Images, _viewport, _mapEventGroup.ShowHighResolutionThumbnails, _dispatcher);
			_viewport.add(_imagePresentationLayer);
			// Brought to the front so that thumbnails sit above the map layers added before them.
			_viewport.bringToFront(_imagePresentationLayer);
			_mapLayers.Add(_imagePresentationLayer);
			_imagePresentationLayer.Visibility = true;
		}

		private void CreateCapturePointsLayer()
		{
			_capturePointsLayer = new iXProcess.MapManagement.CapturePoints.CapturePointsLayer(_dispatcher, _colorBalancingEventGroup, _mapEventGroup.MapRendering);
			_viewport.add(_capturePointsLayer);
			_mapLayers.Add(_capturePointsLayer);
			_capturePointsLayer.Visibility = true;
		}

		private void CreateImageFootprintsLayer()
		{
			_imageFootprintsLayer = new iXProcess.MapManagement.ColorBalancing.ImageFootprintsLayer(_dispatcher, _colorBalancingEventGroup, _mapEventGroup.MapRendering);
			_viewport.add(_imageFootprintsLayer);
			_mapLayers.Add(_imageFootprintsLayer);
			_imageFootprintsLayer.Visibility = true;
		}

		/// <summary>
		/// Clears the focus objects of any earlier focus layer before replacing it. Initial
		/// visibility comes from the stored label flag and the image layer's visibility, so the
		/// image layer must already exist, as it does in the load order.
		/// </summary>
		private void CreateFocusLayer()
		{
			_focusLayer?.RemoveFocusObjects();
			_focusLayer = new iXProcess.MapManagement.Focus.FocusLayer(_projectManager, _mapEventGroup, _projectEventGroup);
			_focusLayer.UpdateVisibility(_showFocusImageLabel, _imagePresentationLayer.Visibility);
			_viewport.add(_focusLayer);
			_mapLayers.Add(_focusLayer);
			_focusLayer.Visibility = true;
		}

		/// <summary>
		/// Passes the capture points layer along; it is null in standard mode.
		/// </summary>
		public void RecalculateFootprints(IProgressBarJobGroup jobGroup)
		{
			_imagePresentationLayer?.RecalculateFootprints(jobGroup, _capturePointsLayer);
		}

		public void CancelRecalculatingFootprints()
		{
			_imagePresentationLayer?.CancelRecalculatingFootprints();
		}

		/// <summary>
		/// Forwards the image layer's progress step and text to the job created in
		/// CreateImagesLayer.
		/// </summary>
		private void StatusUpdate(int step, string txt)
		{
			_progress.SetTextAndProgress(txt, step);
		}

		/// <summary>
		/// Runs when the image layer reports that every presentation is built. It warns about
		/// images without a footprint, computes the position limits of both sets, then marks the
		/// images as loaded and closes the progress.
		/// </summary>
		private void AllImagesLoaded()
		{
			if(_imagePresentationLayer.BadImages.Count > 0)
			{
				UiMessageBox.PopupMessage.Show(PopupMessage.IconType.Warning, "Calculating Footprints", $"Unable to calculate footprint for {_imagePresentationLayer.BadImages.Count} images. Is the DTM large enough?");
			}
			_projectManager.FullSetPositionLimits.FindProjectLimits(_projectManager.FullSet.Missions);
			_projectManager.WorkingSetPositionLimits.FindProjectLimits(_projectManager.WorkingSet.Missions);

			// Setting this flag allows ROI, comment, tag and excluded-area creation, which check
			// it first.
			_projectEventGroup.IsImagesLoadedOnMap.Data = true;

			_progress.Close();
			_jobGroup.Done(false);

			// Capture point presentations are built now, with empty image lists.
			if(_projectManager.IsPasPana)
			{
				UpdateCapturePointPresentations();
			}
		}

		private List<PasPanaCapturePointPass> GetPanaCapturePointsWithSelectedImages()
		{
			List<PasPanaCapturePointPass> capturePointItems = new List<PasPanaCapturePointPass>();

			foreach (var mission in _flightItemSet.Missions)
			{
				foreach (var line in mission.Lines)
				{
					foreach (var cp in line.Value.CapturePoints)
					{
						if (cp.Value is PasPanaCapturePointPass itemPana)
						{
							if (itemPana.IsRgbSelected || itemPana.IsNirSelected)
							{
								capturePointItems.Add(itemPana);
							}
						}
					}
				}
			}
			return capturePointItems;
		}

		private List<PasPanaCapturePointPass> GetPanaCapturePoints()
		{
			List<PasPanaCapturePointPass> capturePointItems = new List<PasPanaCapturePointPass>();

			foreach (var mission in _flightItemSet.Missions)
			{
				foreach (var line in mission.Lines)
				{
					foreach (var cp in line.Value.CapturePoints)
					{
						if (cp.Value is PasPanaCapturePointPass itemPana)
						{
							capturePointItems.Add(itemPana);
						}
					}
				}
			}
			return capturePointItems;
		}

		private List<SolviZa.GeoPolygon> GetExcludedAreaPolygons()
		{
			List<SolviZa.GeoPolygon> excludedPolys = new List<SolviZa.GeoPolygon>();

			foreach(var excludedArea in _projectManager.ExcludedAreaColorBalancing.Values)
			{
				excludedPolys.Add(excludedArea.Polygon);
			}
			return excludedPolys;
		}

		/// <summary>
		/// Each capture point pass is taken once per list; for example, three images of one point
		/// give one entry. A point with images in both lists is set to included and then to
		/// excluded, so its flag ends false. With null lists both lists stay empty. The RGB flag
		/// comes from the selected camera, and is false when none matches.
		/// </summary>
		private void UpdateCapturePointPresentations(List<ImageData> includedImages = null, List<ImageData> excludedImages = null, bool isThresholdUpdate = false)
		{
			var includedCpps = new List<PasPanaCapturePointPass>();
			var excludedCpps = new List<PasPanaCapturePointPass>();
			

			if (includedImages != null)
			{
				foreach(var image in includedImages)
				{
					if (image.Parent is PasPanaCapturePointPass cpp)
					{
						if (!includedCpps.Contains(cpp))
						{
							cpp.IsIncludedInColorBalancing = true;
							includedCpps.Add(cpp);
						}
					}
				}
			}

			if (excludedImages != null)
			{
				foreach (var image in excludedImages)
				{
					if (image.Parent is PasPanaCapturePointPass cpp)
					{
						if (!excludedCpps.Contains(cpp))
						{
							cpp.IsIncludedInColorBalancing = false;
							excludedCpps.Add(cpp);
						}
					}
				}
			}
			

			var configurations = _projectManager.ExcludedAreaColorBalancing.Values.ToList();

			var activeOrientation = _projectEventGroup.SelectedCamera.Data;
			var camera = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => (cam.Id == activeOrientation));
			_capturePointsLayer.CreatePresentations(includedCpps, excludedCpps,
				configurations, 
				camera?.ColorType == CameraColor.RGB, isThresholdUpdate);
		}

		/// <summary>
		/// Closes only the image job; the job group stays open.
		/// </summary>
		private void Cancel()
		{
			_progress.Close();
		}

		/// <summary>
		/// Loads the project's stored comments into the new layer before it is shown.
		/// </summary>
		private void CreateGeoCommentLayer()
		{
			_geoCommentsLayer = new iXProcess.MapManagement.CustomPolygons.GeoComments.GeoCommentsLayer
			{
				Visibility = true
			};
			_geoCommentsLayer.InitPersistentGeoComments(_projectManager.GeoComments);
			_viewport.add(_geoCommentsLayer);
			_mapLayers.Add(_geoCommentsLayer);
		}

		/// <summary>
		/// Loads the project's stored excluded areas into the new layer before it is shown.
		/// </summary>
		private void CreateExcludedAreasColorBalanceLayer()
		{
			_excludedAreaColorBalancingPolygonLayer = new iXProcess.MapManagement.CustomPolygons.ExcludedAreaPolygon.ExcludedAreaColorBalancingPolygonLayer();
			_excludedAreaColorBalancingPolygonLayer.Visibility = true;
			_excludedAreaColorBalancingPolygonLayer.InitPersistentExcludedAreas(_projectManager.ExcludedAreaColorBalancing.Values);
			_viewport.add(_excludedAreaColorBalancingPolygonLayer);
			_mapLayers.Add(_excludedAreaColorBalancingPolygonLayer);
		}

		/// <summary>
		/// Added to the viewport only, not to _mapLayers, so it cannot be toggled, listed or moved
		/// by title; MoveLayer brings it to the front by reference.
		/// </summary>
		private void CreateEditablePolygonLayer()
		{
			_editablePolygonLayer = new iXProcess.MapManagement.CustomPolygons.EditablePolygon.EditablePolygonLayer
			{
				Visibility = true
			};
			_viewport.add(_editablePolygonLayer);
		}

		/// <summary>
		/// Detaches every handler, clears the shared layer collections, resets the loaded flags and
		/// drops the layer references. Disposal of the layers runs on a background task.
		/// </summary>
		public void UnloadProject()
		{
			var scopedActivity = new ScopedActivity("Unload project (map)");

			if (_flightItemSet != null)
			{
				_flightItemSet.OnSetChanged -= OnWorkingSetChanged;
			}
			_projectManager.WorkingSet.OnSetChanged -= OnWorkingSetChanged;
			_projectManager.OnRemovedGeoComment -= RemovedGeoComment;
			_projectManager.OnRemovedRoi -= RemovedRoi;
			_projectManager.OnHighlightRoiOnMap -= HighlightRoi;
			_projectManager.OnRemovedExcludedAreaColorBalancing -= RemovedExcludedAreaColorBalancing;
			_projectManager.OnHighlightExcludedAreaColorBalancingOnMap -= HighlightExcludedAreaColorBalancing;
			_projectManager.OnUpdateColorBalancingPolygons -= UpdateColorBalancingPolygons;

			// The handlers are removed before Clear, so clearing does not hide each layer through
			// ChangeLayerVisibility.
			_mapEventGroup.VisibleMapLayers.CollectionChanged -= OnVisibleLayerMapsChanged;
			_mapEventGroup.VisibleMapLayers.Clear();

			_mapEventGroup.EnabledMapLayers.CollectionChanged -= OnEnabledLayerMapsChanged;
			_mapEventGroup.EnabledMapLayers.Clear();

			UnsubscribeToDataEvents();

			_projectEventGroup.IsImagesLoadedOnMap.Data = false;
			_projectEventGroup.IsMapsLoaded.Data = false;

			// Later handler calls find _mapLayers null; OnVisibleLayerMapsChanged checks for that
			// before reading it.
			_mapLayers = null;
			_selectionsImagesMap = null;

			// The image layer is missing when the project was closed before the loader created it.
			if (_imagePresentationLayer != null)
			{
				_imagePresentationLayer.OnPresentationCreated -= StatusUpdate;
				_imagePresentationLayer.OnAllImagesLoaded -= AllImagesLoaded;
				_imagePresentationLayer.OnCancelled -= Cancel;
			}

			// Local copies let the fields be set to null at once while the background task
			// disposes the layers.
			var imagePresentationLayerTmp = _imagePresentationLayer;
			var geoCommentsLayerTmp = _geoCommentsLayer;
			var overlapLayerTmp = _overlapLayer;
			var editablePolygonLayerTmp = _editablePolygonLayer;
			var flightLinesLayerTmp = _flightLinesLayer;
			var regionOfInterestLayerTmp = _regionOfInterestLayer;
			var excludedAreaColorBalancingPolygonLayerTmp = _excludedAreaColorBalancingPolygonLayer;
			var imageFootprintsLayerTmp = _imageFootprintsLayer;

			Task.Run(() =>
			{
				var activity = new ScopedActivity("Dispose map layers");
				imagePresentationLayerTmp?.Dispose();
				geoCommentsLayerTmp?.Dispose();
				overlapLayerTmp?.Dispose();
				editablePolygonLayerTmp?.Dispose();
				flightLinesLayerTmp?.Dispose();
				regionOfInterestLayerTmp?.Dispose();
				excludedAreaColorBalancingPolygonLayerTmp?.Dispose();
				imageFootprintsLayerTmp?.Dispose();
				activity.Dispose();
			});

			_imagePresentationLayer = null;
			_geoCommentsLayer = null;
			_overlapLayer = null;
			_editablePolygonLayer = null;
			_flightLinesLayer = null;
			_regionOfInterestLayer = null;
			_excludedAreaColorBalancingPolygonLayer = null;
			_imageFootprintsLayer = null;

			_projectLoaded = false;

			scopedActivity.Dispose();
		}

		/// <summary>
		/// Runs on the loading task, or on the caller of ReloadMaps. Files are read here, while
		/// each map's layer work is done through Dispatcher.Invoke.
		/// </summary>
		private void LoadFlightPlanLayers(string flightPlanFolderPath, bool reloadMaps = false)
		{
			if (_viewport == null)
				return;

			if (!reloadMaps)
			{
				SetupWebMapService();
				SetupWebTerrainService();
			}

			// SetupRoiMapLayerAndLoadIfAny returns true when the project already holds ROIs; ROIs
			// from the flight plan map are then not loaded, so the stored ones take precedence.
			bool needToLoadRoi = !SetupRoiMapLayerAndLoadIfAny();
			string roiMapTitle = RoiMapSourceTitle(flightPlanFolderPath);

			// The cached list is used when the project already names map files or when reloading.
			var usingCachedFiles = _projectManager.MapSourceFiles.Count > 0 || reloadMaps != false;

			var maps = new List<SolviZa.MapSource>();
			if (usingCachedFiles)
			{
				foreach(var file in _projectManager.MapSourceFiles)
				{
					ShowStatus("Loading map '" + Path.GetFileName(file) + "'...");
					var map = new SolviZa.MapSource(file);
					if(map == null)
					{
						Logger.LogWarning("Unable to open a map that we have previously seen working");
						usingCachedFiles = false;
					}
					else
					{
						maps.Add(map);
					}
				}
			}

			// Reads the flight plan folder when the cache is not used. A folder that cannot be
			// listed ends the whole call.
			if (!usingCachedFiles)
			{
				const string exceptionString = "Could not find files from path ";
				var stopWatch = new Stopwatch();
				stopWatch.Start();

				// Keeps one path per base name. The first recognised file adds the entry, and
				// later recognised files with the same name replace it. For example, "plan.dtm"
				// listed before "plan.tif" leaves "plan.tif".
				Dictionary<string, string> topFileCache = new Dictionary<string, string>();
				List<string> recognizedExtensions = new List<string> { ".shx", ".dtm", ".tif" };
				if (!string.IsNullOrEmpty(flightPlanFolderPath))
				{
					string[] filesInDir;
					try
					{
						filesInDir = Directory.GetFiles(flightPlanFolderPath);
					}
					catch (Exception e)
					{
						Logger.LogWarning(exceptionString + flightPlanFolderPath + ". " + e.Message);
						stopWatch.Stop();
						return;
					}

					foreach (var filePath in filesInDir)
					{
						try
						{
							var fileName = Path.GetFileNameWithoutExtension(filePath);
							var ext = Path.GetExtension(filePath);
							if (topFileCache.ContainsKey(fileName))
							{
								if (recognizedExtensions.Contains(ext.ToLower()))
								{
									topFileCache[fileName] = filePath;
								}
							}
							else if (recognizedExtensions.Contains(ext.ToLower()))
							{
								if (ext == ".shx")
								{
									// A .shx file is taken only when some file in the folder whose
									// path contains its base name has a .prj extension, for
									// example "area.shx" with "area.prj".
									if (filesInDir.ToList().Where((m) => m.Contains(fileName)).ToList().Any((m) => Path.GetExtension(m) == ".prj"))
									{
										topFileCache.Add(fileName, filePath);
									}
								}
								else { topFileCache.Add(fileName, filePath); }
							}
						}
						catch (Exception e)
						{
							Logger.LogWarning("Unable to get file. " + e.Message);
						}
						
					}
				}
				
				maps.Clear();

				stopWatch.Restart();
				foreach (var fileInformation in topFileCache)
				{
					// A closed project ends the call here, before any layer is added or map flags
					// are set.
					if (!_projectEventGroup.IsProjectLoaded.Data)
					{
						return;
					}
					var map = new SolviZa.MapSource(fileInformation.Value);
					if (map == null)
					{
						Logger.LogWarning("Unable to open a map that we have previously seen working");
						usingCachedFiles = false;
					}
					else if (map.SourceInformation.DataType != SolviZa.MapSourceInfo.MapDataType.None)
					{
						maps.Add(map);
					}
				}

				stopWatch.Stop();
				Logger.LogDebug($"Reading single maps took {stopWatch.ElapsedMilliseconds}ms");
			}

			// Reset before the maps are recognised, so the first-map rules below start fresh.
			FlightMap = null;
			CaptureMap = null;
			MapSourceFiles.Clear();

			foreach (var map in maps)
			{
				bool fileRecognized = false;
				ShowStatus("Loading " + map.SourceInformation.Title);

				// Each map is handled on the dispatcher. fileRecognized decides whether its path
				// joins MapSourceFiles.
				Dispatcher.Invoke(new Action(() =>
				{
					if (!_projectEventGroup.IsProjectLoaded.Data)
					{
						return;
					}
					// Any of the three terrain model types becomes the project terrain; with
					// several, the last one read wins. Its layer starts hidden.
					if (map.SourceInformation.DataType == SolviZa.MapSourceInfo.MapDataType.DigitalTerrainModel0
						|| map.SourceInformation.DataType == SolviZa.MapSourceInfo.MapDataType.DigitalTerrainModel1
						|| map.SourceInformation.DataType == SolviZa.MapSourceInfo.MapDataType.DigitalTerrainModel2)
					{
						_projectTerrainMapSource = map;
						fileRecognized = true;
						AddVectorMap(map, new SolviZa.Color(15, 195, 15), false, reloadMaps);
					}
					else if (map.SourceInformation.DataType == SolviZa.MapSourceInfo.MapDataType.Raster)
					{
						AddRasterMap(map, reloadMaps);
						fileRecognized = true;
					}
					else
					{
						// Other vector maps are recognised by title: the first ImageCenters and
						// the first FlightLines map are kept, and a second one triggers a warning.
						switch (map.SourceInformation.Title)
						{
							case "ImageCenters":
								if (CaptureMap == null)
								{
									CaptureMap = map;
									// Overlap requirements come from the plan only for projects
									// not stored in a file.
									if (!_projectEventGroup.IsProjectStoredInFile.Data)
									{
										FindMinOverlapFromFlightPlan(map);
									}
									fileRecognized = true;
								}
								else
								{
									UiMessageBox.PopupMessage.Show(PopupMessage.IconType.Warning, "FlightPlan", "More than one set of imagecenters in flight plan" + "\n"
																  + "Only the first one will be used");
									Logger.LogWarning("More than one map file called ImageCenters");
								}
								break;
							case "FlightLines":
								if (FlightMap == null)
								{
									FlightMap = map;
									// Sets the first camera centre and range from this map's
									// extent.
									FindPlanZoomRange(map);
									if (!_projectEventGroup.IsProjectStoredInFile.Data)
									{
										FindMinSidelapFromFlightPlan(map);
									}
									fileRecognized = true;
								}
								else
								{
									UiMessageBox.PopupMessage.Show(PopupMessage.IconType.Warning, "FlightPlan", "More than one set of flightlines in flight plan" + "\n"
																  + "Only the first one will be used");
									Logger.LogWarning("More than one map file called FlightLines");
								}
								break;
							case "CoveredArea":
								AddVectorMap(map, new SolviZa.Color(255, 195, 15), false, reloadMaps);
								fileRecognized = true;
								IsRegionOfInterest(map, roiMapTitle, needToLoadRoi);
								break;
							case "ProjectArea":
								AddVectorMap(map, new SolviZa.Color(0x00, 0x00, 0x00), true, reloadMaps);
								fileRecognized = true;
								IsRegionOfInterest(map, roiMapTitle, needToLoadRoi);
								break;
							// Maps with any other title count as recognised only when they are the
							// ROI map.
							default:
								fileRecognized = IsRegionOfInterest(map, roiMapTitle, needToLoadRoi);
								break;
						}
					}

					if (fileRecognized)
					{
						AddFileToMapSourceList(map);
					}
				})
				);

			}

			// The elevation source is chosen once every terrain map is known.
			UpdateFootPrintCalculatorTerrain();

			// When no FlightLines map set a centre, the ProjectArea extent is tried first and the
			// CoveredArea extent next.
			if (_planCenter == null)
			{
				if (maps.Any(m => m.SourceInformation.Title == "ProjectArea"))
				{
					var map = maps.FirstOrDefault(m => m.SourceInformation.Title == "ProjectArea");
					if (map != null)
					{
						FindPlanZoomRange(map);
					}
				}
			}

			if (_planCenter == null && maps.Any(m => m.SourceInformation.Title == "CoveredArea"))
			{
				var map = maps.FirstOrDefault(m => m.SourceInformation.Title == "CoveredArea");
				if (map != null)
				{
					FindPlanZoomRange(map);
				}
			}
			else
			{
				try
				{
					// Bounds of the logged image positions; images without a position are skipped
					// and failures are logged. Example: a 3000 m corner-to-corner distance gives a
					// range of 3000 + 1000 = 4000 m.
					List<Position> positions = _projectManager.FullSet.Images.Values.Select(i => i.LoggedImage.Position).ToList();
					if (positions.Any())
					{
						List<SolviZa.GeoPoint> gpList = new List<SolviZa.GeoPoint>();
						foreach (var pos in positions)
						{
							if (pos != null)
							{
								gpList.Add(PositionToGeoPoint(pos));
							}
						}

						var boundingBox = BoundingBoxFinder.FindBoundingBoxCoordinates(gpList);
						_planCenter = boundingBox.Item3;
						var topLeft = boundingBox.Item1;
						var botRight = boundingBox.Item2;
						var topLeftToBotRight = new SolviZa.PolarPoint(topLeft.getRangeAndBearing(botRight));

						//Scalable factor -> Range +1/3
						_planRange = topLeftToBotRight.Range.MeterValue + (topLeftToBotRight.Range.MeterValue / 3);
					}
				}
				catch (Exception e)
				{
					Logger.LogWarning("MapLayersManager: Cannot find zoom range for plan based on image positions. " + e.Message);
				}
			}

			// When the maps came from the folder, the project's cached list is replaced with the
			// files recognised now, so the next reload reads them directly.
			Dispatcher.Invoke(new Action(() =>
			{
				if (!_projectEventGroup.IsProjectLoaded.Data)
				{
					return;
				}
				if (!usingCachedFiles)
				{
					_projectManager.MapSourceFiles.Clear();
					foreach (var filePath in MapSourceFiles)
					{
						_projectManager.MapSourceFiles.Add(filePath);
					}
				}
			})
			);

			// Ends true only if the project is still loaded.
			_projectEventGroup.IsMapsLoaded.Data = _projectEventGroup.IsProjectLoaded.Data;

			ShowStatus("Loading maps done");
		}

		/// <summary>
		/// Never uses only the project terrain, which may be null. WhenNoOtherTerrain prefers the
		/// project terrain and falls back to the built-in one. Always uses the built-in one when it
		/// exists, and otherwise leaves the current source. With no elevation source at all, a
		/// popup says footprints use sea level and the recalculation notice is skipped.
		/// </summary>
		private void UpdateFootPrintCalculatorTerrain(bool changed = false)
		{
			switch (_projectEventGroup.UseBuiltInTerrain.Data)
			{
				case UseBuiltInTerrain.Never:
					{
						FootPrintCalculator.Instance.ElevationMapSource = _projectTerrainMapSource;
					}
					break;

				case UseBuiltInTerrain.WhenNoOtherTerrain:
					{
						if (_projectTerrainMapSource != null)
						{
							FootPrintCalculator.Instance.ElevationMapSource = _projectTerrainMapSource;
						}
						else if (_builtinTerrainMapSource != null)
						{
							Logger.LogInformation("Using builtin DTM");
							FootPrintCalculator.Instance.ElevationMapSource = _builtinTerrainMapSource;
						}
					}
					break;

				case UseBuiltInTerrain.Always:
					{
						if (_builtinTerrainMapSource != null)
						{
							Logger.LogInformation("Using builtin DTM");
							FootPrintCalculator.Instance.ElevationMapSource = _builtinTerrainMapSource;
						}
					}
					break;

				default: Logger.LogWarning($"Unknown value of UseBuiltInTerrain {_projectEventGroup.UseBuiltInTerrain.Data}"); break;
			}

			if (!FootPrintCalculator.Instance.HasElevationSource)
			{
				const string text = "No DTM has been provided, and the built-in DTM is not selected" + "\n" + "All footprint calculations will be based on sea-level";
				const string text2 = "\n\n" + "In File->Settings, you can chose to use the built-in DTM"
				                     + "\n" + "(Footprints need to be recalculated)";

				UiMessageBox.PopupMessage.Show(PopupMessage.IconType.NoIcon, "Digital Terrain Model", text + text2);
				return;
			}

			// The recalculation notice appears only when the terrain setting changed, not on a
			// load.
			if (changed)
			{
				const string text = "Footprints need to be recalculated";
				UiMessageBox.PopupMessage.Show(PopupMessage.IconType.NoIcon, "Digital Terrain Model", text);
			}
		}

		private SolviZa.GeoPoint PositionToGeoPoint(Position position)
		{
			return new SolviZa.LatLongPoint(new SolviZa.DegreeAngle(position.Latitude), new SolviZa.DegreeAngle(position.Longitude));
		}

		/// <summary>
		/// Compares the map title with the ROI.txt text as read. It returns true, and loads the
		/// map's polygons, only when they match and the project had no ROIs.
		/// </summary>
		private bool IsRegionOfInterest(SolviZa.MapSource map, string roiMapTitle, bool needToLoadRoi)
		{
			if (map.SourceInformation.Title == roiMapTitle && needToLoadRoi)
			{
				_roiMapName = roiMapTitle;
				AddRoisFromFlightPlan(map);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the full text of ROI.txt from the flight plan folder, or "" when the path is
		/// null, the file is missing or reading fails.
		/// </summary>
		private string RoiMapSourceTitle(string flightPlanFolderPath)
		{
			var text = "";
			try
			{
				if (flightPlanFolderPath == null)
				{
					return text;
				}
				text = "";
				var roiFile = Path.Combine(flightPlanFolderPath, "ROI.txt");
				if (File.Exists(roiFile))
				{
					text = File.ReadAllText(roiFile);
				}
			}
			catch (Exception e)
			{
				Logger.LogWarning("Could not read ROI.txt. " + e.Message);
				text = "";
			}
			return text;
		}

		private bool SetupRoiMapLayerAndLoadIfAny()
		{
			// The ROI layer is created and added once. On a reload the layer already shown is kept,
			// so ROIs added or removed later reach it; its areas are cleared and added again below.
			if (_regionOfInterestLayer == null)
			{
				_regionOfInterestLayer = new iXProcess.MapManagement.CustomPolygons.ROIPolygon.ROIPolygonLayer();
				_regionOfInterestLayer.Visibility = true;
				_viewport.add(_regionOfInterestLayer);
				_mapLayers.Add(_regionOfInterestLayer);
			}
			else
			{
				_regionOfInterestLayer.RemoveRois(_regionOfInterestLayer.GetRois());
			}

			// add persistent rois
			FootPrintCalculator.Instance.ClearRoiPolygons();
			// Returns whether the project held ROIs. The calculator's ROIs are cleared first
			// either way, so they match the project list.
			var setup = _projectManager.RegionsOfInterest.Count > 0;
			if (setup)
			{
				foreach(var region in _projectManager.RegionsOfInterest)
				{
					FootPrintCalculator.Instance.AddRoiPolygon(region);
					_regionOfInterestLayer.AddRoiPolygon(region);
				}
			}
			return setup;
		}

		/// <summary>
		/// Records the map's own path when it exists. Otherwise, for raster maps only, it tries the
		/// path joined with the title plus ".tif". Other map types with a missing path are logged
		/// and left out.
		/// </summary>
		private void AddFileToMapSourceList(SolviZa.MapSource map)
		{
			var path = map.SourceInformation.Path;
			if (!File.Exists(path))
			{
				Logger.LogWarning("Cannot find file: " + path + ", try to fix it");
				try
				{
					path = Path.Combine(path, map.SourceInformation.Title);
					if (map.SourceInformation.DataType == SolviZa.MapSourceInfo.MapDataType.Raster)
					{
						path += ".tif";
						if (File.Exists(path))
						{
							MapSourceFiles.Add(path);
						}
					}
					else
					{
						Logger.LogWarning("Unable to recognize map: " + map.SourceInformation.Path);
					}
				}
				catch (Exception e)
				{
					Logger.LogWarning("Could not find map: " + e.Message);
				}
			}
			else
			{
				MapSourceFiles.Add(path);
			}
		}

		/// <summary>
		/// Every GeoPolygon primitive of every record becomes an ROI in the calculator, the layer
		/// and the project list; other primitive types are skipped.
		/// </summary>
		private void AddRoisFromFlightPlan(SolviZa.MapSource map)
		{
			var dataSets = map.queryDataRecords(new SolviZa.ExtractionParams());

			foreach (var item in dataSets)
			{
				foreach (var primitiveItem in item.getPrimitives())
				{
					if (primitiveItem is SolviZa.GeoPolygon polyItem)
					{
						FootPrintCalculator.Instance.AddRoiPolygon(polyItem);
						_regionOfInterestLayer.AddRoiPolygon(polyItem);
						_projectManager.RegionsOfInterest.Add(polyItem);
					}
				}
			}
			_projectEventGroup.RegionsOfInterestListUpdated.Signal();
		}

		/// <summary>
		/// Uses only the first extent; the range is its corner-to-corner distance in metres. A map
		/// without extents leaves the current centre and range unchanged.
		/// </summary>
		private void FindPlanZoomRange(SolviZa.MapSource map)
		{
			try
			{
				if (map.SourceInformation.Extents.Count > 0)
				{
					_planCenter = map.SourceInformation.Extents[0].Center;
					var topLeft = map.SourceInformation.Extents[0].FirstCorner;
					var botRight = map.SourceInformation.Extents[0].SecondCorner;
					var topLeftToBotRight = new SolviZa.PolarPoint(topLeft.getRangeAndBearing(botRight));
					_planRange = topLeftToBotRight.Range.MeterValue;
				}
			}
			catch (Exception e)
			{
				Logger.LogWarning("MapLayersManager: Cannot find zoom range for plan. " + e.Message);
			}
		}

		// Vector plan maps (terrain model, covered and project area) are shown as they are drawn by
		// the engine; 001's map layer holds no line colour, so the colour is not passed on.
		private void AddVectorMap(SolviZa.MapSource map, SolviZa.Color color, bool visible, bool reloadMaps)
		{
			var layer = new IXMapLayer(map, "");
			layer.Visibility = visible;
			layer.IsActive = visible;
			_viewport.add(layer);
			_mapLayers.Add(layer);
			if (reloadMaps)
			{
				MoveLayer(layer.Title, LayersMoveActions.SendToBack);
			}
		}

		/// <summary>
		/// Raster maps start hidden and inactive. On a reload they are sent to the back, below the
		/// existing layers.
		/// </summary>
		private void AddRasterMap(SolviZa.MapSource map, bool reloadMaps)
		{
			var layer = new IXMapLayer(map, "");

			layer.Visibility = false;
			layer.IsActive = false;
			_viewport.add(layer);
			_mapLayers.Add(layer);
			if(reloadMaps)
			{
				MoveLayer(layer.Title, LayersMoveActions.SendToBack);
			}
		}

		/// <summary>
		/// Takes the smallest positive MINOVLP attribute over all records. For example, records of
		/// 60, 0 and 70 give 60, and no usable value leaves every setting unchanged. The result
		/// sets both tolerances, both requirements and the project's overlap requirement.
		/// </summary>
		private void FindMinOverlapFromFlightPlan(SolviZa.MapSource map)
		{
			var dataSets = map.queryDataRecords(null);
			var noOfSidelaps = int.MaxValue;

			foreach (var item in dataSets)
			{
				var attr = item.getAttributes().FirstOrDefault(f => f.Name == "MINOVLP");
				var value = attr?.AsInt() ?? int.MaxValue;
				if (value > 0 && value < noOfSidelaps)
				{
					noOfSidelaps = value;
				}
			}

			if (noOfSidelaps < int.MaxValue)
			{
				_overlapEventGroup.OverlapNadirTolerance.Data = noOfSidelaps;
				_overlapEventGroup.OverlapObliqueTolerance.Data = noOfSidelaps;
				_projectEventGroup.RequiredNadirOverlap.Data = noOfSidelaps;
				_projectEventGroup.IsRequiredNadirOverlap.Data = true;
				_projectEventGroup.RequiredObliqueOverlap.Data = noOfSidelaps;
				_projectEventGroup.IsRequiredObliqueOverlap.Data = true;
				_projectManager.FlightPlanOverlapRequirement = noOfSidelaps;
			}
		}

		/// <summary>
		/// MEANSLAP is parsed as text: a missing attribute parses to int.MaxValue, and unparsable
		/// text gives 0. The value &gt; 0 test then skips both, so the smallest positive parsed
		/// value wins.
		/// </summary>
		private void FindMinSidelapFromFlightPlan(SolviZa.MapSource map)
		{
			var dataSets = map.queryDataRecords(null);
			var noOfSidelaps = int.MaxValue;

			foreach (var item in dataSets)
			{
				var attr = item.getAttributes().FirstOrDefault(f => f.Name == "MEANSLAP");
				int.TryParse(attr?.AsString() ?? $"{int.MaxValue}", out var value);
				if (value > 0 && value < noOfSidelaps)
				{
					noOfSidelaps = value;
				}
			}

			if (noOfSidelaps < int.MaxValue)
			{
				_overlapEventGroup.SidelapNadirTolerance.Data = noOfSidelaps;
				_overlapEventGroup.SidelapObliqueTolerance.Data = noOfSidelaps;
				_projectEventGroup.RequiredNadirSidelap.Data = noOfSidelaps;
				_projectEventGroup.IsRequiredNadirSidelap.Data = true;
				_projectEventGroup.RequiredObliqueSidelap.Data = noOfSidelaps;
				_projectEventGroup.IsRequiredObliqueSidelap.Data = true;
				_projectManager.FlightPlanSidelapRequirement = noOfSidelaps;
			}
		}

		private void ShowStatus(string message)
		{
			ActivityMonitor.Status(message);
		}

		/// <summary>
		/// Handles only the first added or removed title. An added title is shown only if it is
		/// also enabled, and a removed title is hidden. The focus layer is then updated, and the
		/// project's visible list is rebuilt from the layers' actual visibility.
		/// </summary>
		private void OnVisibleLayerMapsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					{
						var addStr = e.NewItems[0] as string;
						if (addStr != null && _mapEventGroup.EnabledMapLayers.Contains(addStr))
						{
							// show this source
							ChangeLayerVisibility(addStr, true);
						}
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					{
						var removeStr = e.OldItems[0] as string;
						if (removeStr != null)
						{
							// hide this source
							ChangeLayerVisibility(removeStr, false);
						}
					}
					break;
			}

			if (_focusLayer != null)
			{
				if(_imagePresentationLayer == null)
				{
					Logger.LogDebug("ImagePresentation should not be null here!");
				}
				else
				{
					_focusLayer.UpdateVisibility(_showFocusImageLabel, _imagePresentationLayer.Visibility);
				}
			}


			_projectManager.VisibleMapLayers.Clear();

			if (_projectEventGroup.IsProjectLoaded.Data)
			{
				if (_mapLayers != null)
				{
					_projectManager.VisibleMapLayers = _mapLayers.Where(m => m.Visibility).Select(m => m.Title).ToList();
				}
				else
				{
					Logger.LogDebug("Maplayers should not be null here!!");
				}
			}
		}

		/// <summary>
		/// Mirror of the visible-list handler: an enabled title is shown only if it is also in the
		/// visible list, and a disabled one is hidden. The project's list is not touched here.
		/// </summary>
		private void OnEnabledLayerMapsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					{
						var addStr = e.NewItems[0] as string;
						if (addStr != null && _mapEventGroup.VisibleMapLayers.Contains(addStr))
						{
							// show this source
							ChangeLayerVisibility(addStr, true);
						}
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					{
						var removeStr = e.OldItems[0] as string;
						if (removeStr != null)
						{
							// hide this source
							ChangeLayerVisibility(removeStr, false);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Creates one layer per feature source, each titled by its source or "OpenStreetMap" when
		/// the title is null. A local tile cache is kept under _mapCacheDirectory.
		/// </summary>
		private void SetupWebMapService()
		{
			var webMap = new SolviZa.MapSource("https://api.maptiler.com/maps/openstreetmap/WMTSCapabilities.xml?key=YOUR_MAPTILER_API_KEY");
			var layerName = "OpenStreetMap";

			var webMapProperties = new SolviZa.MapSourceInfo();
			webMapProperties.setLocalCache(_mapCacheDirectory, 4);
			webMap.SourceInformation = webMapProperties;

			foreach (var mapSource in webMap.getFeatureSources(1))
			{
				if (mapSource.SourceInformation.Title != null) layerName = mapSource.SourceInformation.Title;

				var webMapPresentation = new SolviZa.MapPresentation
				{
					Source = mapSource
				};

				var mapLayer = new IXMapLayer(webMapPresentation, layerName);
				_viewport.add(mapLayer);
				_viewport.bringToFront(mapLayer);
				_mapLayers.Add(mapLayer);
			}
		}

		/// <summary>
		/// Expects exactly one feature source; any other count is logged and leaves
		/// _builtinTerrainMapSource null, so the terrain setting cannot use the built-in source.
		/// The layer starts hidden.
		/// </summary>
		private void SetupWebTerrainService()
		{
			var uri = "https://api.maptiler.com/tiles/terrain-rgb-v2/tiles.json?key=YOUR_MAPTILER_API_KEY";
			var map = new SolviZa.MapSource(uri);
			var webMapProperties = new SolviZa.MapSourceInfo();
			webMapProperties.setLocalCache(_mapCacheDirectory, 4);
			map.SourceInformation = webMapProperties;

			if (map.getFeatureSources().Count != 1)
			{
				Logger.LogWarning($"Terrain Web Service reports {map.getFeatureSources().Count} MapSources - we expected just one");
				return;
			}

			var terrainMap = map.getFeatureSources()[0];
			Logger.LogDebug("Load terrain map");
			var mapLayer = new IXMapLayer(new SolviZa.MapPresentation { Source = terrainMap }, "Builtin Terrain");
			mapLayer.Visibility = false;
			_viewport.add(mapLayer);
			_viewport.bringToFront(mapLayer);
			_mapLayers.Add(mapLayer);

			_builtinTerrainMapSource = terrainMap;
		}

		/// <summary>
		/// Does nothing while no plan centre is known. Otherwise it sets the world origin and
		/// camera to the centre and range, then records them as DefaultZoom.
		/// </summary>
		private void InitializeViewport()
		{
			if (_planCenter != null)
			{
				_viewport.WorldOrigin = _planCenter;

				_viewport.Camera = new SolviZa.Camera2D
				{
					Center = _planCenter,
					Range = new SolviZa.Meter(_planRange)
				};
				_viewport.Camera.update();

				this.DefaultZoom = new Tuple<SolviZa.GeoPoint, SolviZa.WorldDistance>(_viewport.Camera.Center, _viewport.Camera.Range);
			}
		}

		public enum LayersMoveActions
		{
			BringToFront,
			SendToBack,
			MoveUp,
			MoveDown
		}
		/// <summary>
		/// Chooses the branch taken in ApproveSelectionPolygon.
		/// </summary>
		public enum PolygonType
		{
			Highlight,
			Roi,
			Comment,
			ExcludedFromColorBalancing
		}
	}
}
