/*
 * Shows the single image currently in focus: its thumbnail presentation plus a
 * FocusFramePresentation around its footprint, both rebuilt on every ShowFocusObjects call.
 * IsVisible hides or shows both without discarding them, and the stored flag is applied to objects
 * created later. A FlipCameras event makes the focused thumbnail apply its rotation again. Dispose
 * removes the objects and unsubscribes.
 */
using SolviZa;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiMap.Managers;
using DalveRix.DataEvents;
using System.Windows;
using System.Windows.Threading;

namespace iXProcess.MapManagement.Focus;
#nullable enable
internal class FocusLayer : PresentationLayer2D, IMapLayer, IDataEventHandler
{
  private ProjectManager _projectManager;
  private MapEventGroup _mapEventGroup;
  private ProjectEventGroup _projectEventGroup;
  /// <summary>
  /// Created with the dispatcher of the thread that builds the layer; kFlip is the only client id
  /// subscribed.
  /// </summary>
  private DataEventDispatcher _dataEventDispatcher;
  private FocusFramePresentation? _focusFrame;
  private iXProcess.MapManagement.MapThumbnails.ImagePresentation? _focusedImage;
  private ImageData? _imageData;
  private bool _showImageLabel;
  /// <summary>
  /// Starts true and survives rebuilds, so a newly focused image inherits the current shown or
  /// hidden choice.
  /// </summary>
  private bool _isFocusLayerVisible = true;

  public FocusLayer(ProjectManager projectManager, MapEventGroup mapEventGroup, ProjectEventGroup projectEventGroup)
  {
    _projectManager = projectManager;
    _mapEventGroup = mapEventGroup;
    _projectEventGroup = projectEventGroup;
    this._dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
    _projectEventGroup.FlipCameras.Subscribe(_dataEventDispatcher, (int)EventId.kFlip);
  }

  private enum EventId
  {
    kFlip = 1
  }

  /// <summary>
  /// clientId is not checked because only the FlipCameras subscription exists.
  /// </summary>
  public void HandleDataEvent(int clientId, DataEventBase dataEvent)
  {
    lock (this)
    {
      if (_focusedImage != null) { _focusedImage.Rotate(_focusedImage.Image.Rotation); }
    }
  }

  /// <summary>
  /// A null imageData clears the focus. Otherwise, the old objects are always replaced, even for
  /// the same image.
  /// </summary>
  public void ShowFocusObjects(ImageData? imageData, bool isPasPana, bool isRgbCamera, bool showLabel, Dispatcher dispatcher)
  {
    lock (this)
    {
      if (imageData == null)
      {
        RemoveFocusObjects();
        return;
      }

      // Change focusFrame if new imageData
      var newImage = false;
      // newImage is true only when an earlier image exists with a different UniqueID; the first
      // focus after start or after a null clear is not new.
      if (_imageData != null && _imageData.UniqueID != imageData.UniqueID) { newImage = true; }

      RemoveFocusObjects();
      _imageData = imageData;
      _focusedImage = new iXProcess.MapManagement.MapThumbnails.ImagePresentation(_imageData, _mapEventGroup.ShowHighResolutionThumbnails, dispatcher,
        _projectManager);
      _focusedImage.Visibility = true;
      _focusedImage.ThumbnailVisibilityForced = _focusedImage.Visibility;
      this.add(_focusedImage);

      var imagefootprintPoints = imageData.FootPrintCorners;
      List<GeoPoint>? panaFootprintPoints = null;

      // A panorama footprint is used only when isPasPana is set and the parent is a
      // PasPanaCapturePointPass, with isRgbCamera choosing RGB or NIR; otherwise null gives a
      // single polygon.
      if (isPasPana)
      {
        if (imageData.Parent is PasPanaCapturePointPass pasPanaCapturePointPass)
        {
          var footprintType = isRgbCamera
              ? PasPanaCapturePointPass.FootprintType.RGB
              : PasPanaCapturePointPass.FootprintType.NIR;
          panaFootprintPoints = pasPanaCapturePointPass.GetAggregatedImageFootprintPoints(footprintType);
        }
      }

      _focusFrame = new FocusFramePresentation(imagefootprintPoints, panaFootprintPoints);
      _showImageLabel = showLabel;
      if (_showImageLabel)
      {
        _focusFrame.AddCenterLabel(imageData);
      }

      _focusFrame.Visibility = _isFocusLayerVisible;
      this.add(_focusFrame);

      // New Image && IsFocusLayer not shown => show the focus layer
      if (newImage && !_isFocusLayerVisible)
      {
        IsVisible = true;
      }
    }
  }

  /// <summary>
  /// Adds or removes the label on the existing frame without rebuilding it.
  /// </summary>
  public void UpdateVisibility(bool showLabel, bool isImageLayerVisible)
  {
    _showImageLabel = showLabel;
    if (_focusFrame != null && _imageData != null)
    {
      if (_showImageLabel)
      {
        _focusFrame.AddCenterLabel(_imageData, true);
      }
      else
      {
        _focusFrame.RemoveCenterLabel();
      }
    }
  }

  /// <summary>
  /// The setter changes both Visibility and ThumbnailVisibility of the focused image.
  /// </summary>
  public bool IsVisible
  {
    get
    {
      return _isFocusLayerVisible;
    }
    set
    {
      _isFocusLayerVisible = value;
      if (_focusFrame != null)
      {
        _focusFrame.Visibility = _isFocusLayerVisible;
      }
      if (_focusedImage != null)
      {
        _focusedImage.Visibility = _isFocusLayerVisible;
        _focusedImage.ThumbnailVisibility = _isFocusLayerVisible;
      }
    }
  }

  /// <summary>
  /// Detaches both objects and sets the fields to null; ShowFocusObjects calls this before building
  /// their replacements.
  /// </summary>
  public void RemoveFocusObjects()
  {
    lock (this)
    {
      if (_focusedImage != null)
      {
        remove(_focusedImage);
        _focusedImage = null;
      }

      if (_focusFrame != null)
      {
        remove(_focusFrame);
        _focusFrame = null;
      }
    }
  }

  /// <summary>
  /// Clears the focus objects before unsubscribing from FlipCameras and disposing the base.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    RemoveFocusObjects();
    this._projectEventGroup.FlipCameras.Unsubscribe(this._dataEventDispatcher, (int)EventId.kFlip);
    base.Dispose(disposing);
  }

  public string Title => "Focus Layer";

  public DisplayObject DisplayObject => this;

  bool IMapLayer.Visibility { get => base.Visibility; set => base.Visibility = value; }
}
