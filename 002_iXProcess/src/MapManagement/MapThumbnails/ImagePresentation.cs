/*
 * Presents one captured image on a map: it owns a footprint outline, a center marker with a
 * "line:number" label and a loaded thumbnail image, all added as children of this presentation.
 * The constructor hooks into the image data's change and recalculation events and a shared
 * high-resolution toggle, then computes the footprint and the GSD and writes both back into the
 * image data. The footprint must come first, because the GSD is read from its corners. Footprints
 * come from the logged flight image when possible, otherwise from the trigger position, and
 * compound images also get two side footprints shifted sideways. Show and hide requests run on
 * background tasks, report requested and committed display states to the image data, and use
 * lock(this) around the shared map children.
 */
using SolviZa;
using iXProcess.Project;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.TerralensExtension;
using DalveRix.DataEvents;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using static VelvaTo.FlightManagement.TerralensExtension.FootPrintCalculator;
namespace iXProcess.MapManagement.MapThumbnails
{
    /// <summary>
    /// Inherits add, remove, bringToFront and sendToBack from BasicPresentation, which place the
    /// polygon, marker, label group and thumbnail image on the map. IDataEventHandler lets the
    /// dispatcher built in the constructor deliver the high-resolution toggle to HandleDataEvent.
    /// </summary>
    internal class ImagePresentation: BasicPresentation, IDataEventHandler
    {
        /// <summary>
        /// Text label placed over the center marker. CreateCenterMarker rebuilds it, and
        /// MarkerVisibilty changes it only when both this label and _marker exist.
        /// </summary>
        private          ScreenString                _capNumLabel;
        
        /// <summary>
        /// Footprint outline. It is replaced each time a footprint is built and starts hidden, so
        /// ShowPolygon and HidePolygon are the only things that change its visibility.
        /// </summary>
        private          CaptureGeoPolygon  _capturePolygon;
        /// <summary>
        /// Source of the map image, built from the four footprint corners. It is recreated on every
        /// footprint build, and its TryLoadImage output becomes _geoImage.
        /// </summary>
        private          DynamicGeoThumbnailPresentation _geoThumbnail;
        private          ImageData          _imageData;
        private          GeoMarker          _marker;
        private          GeoGroup           _group;
        /// <summary>
        /// Image currently added to the map, or null when no thumbnail is shown. UnloadThumbnail
        /// removes it, unloads it, disposes it and clears this field.
        /// </summary>
        private          GeoImage           _geoImage;
        /// <summary>
        /// Replaced on every DoThumbnailVisibility call, so a newer request cancels a show task
        /// that has not started yet.
        /// </summary>
        private          CancellationTokenSource _thumbnailCancelSource = new CancellationTokenSource();
        
        /// <summary>
        /// Works like _thumbnailCancelSource, but for the show-polygon task started by the
        /// PolygonVisibility setter.
        /// </summary>
        private          CancellationTokenSource _polygonCancelSource = new CancellationTokenSource();
        
        /// <summary>
        /// Token for UpdateMapInBackground. Each call cancels and replaces it, and the task's
        /// continuation disposes it and sets it to null, so every use goes through ?.
        /// </summary>
        private          CancellationTokenSource _mapUpdateCancelSource = new CancellationTokenSource();
        
        /// <summary>
        /// True when the loaded image was taken while high resolution was on, or while a preview
        /// bitmap was set. HandleDataEvent skips reloads while this is true.
        /// </summary>
        private          bool                    _isShowingHighResThumbnail = false;
        private readonly DataEvent<bool>         _thumbnailShowHighResolutionEvent;
        private readonly DataEventDispatcher     _dataEventDispatcher;
        /// <summary>
        /// Handle returned by Subscribe. Dispose passes it back to Unsubscribe.
        /// </summary>
        private readonly int                     _thumbnailResEventSubscription;
        private readonly ProjectManager          _projectManager;
    

        /// <summary>
        /// Used for both the polygon edge and its stipple fill.
        /// </summary>
        private readonly static Color      _highlightColor = new Color(246, 130, 11);
        private readonly static Color      _blackColor = new Color(0, 0, 0);
        private readonly static Color      _whiteColor = new Color(255, 255, 255);
        private readonly static BasicFill    _lightStippleFill = new BasicFill(BasicFill.BasicFillType.STIPPLE3);
        


		/// <summary>
		/// Subscribes to image data and the toggle before any calculation. If a calculation throws,
		/// the exception is only logged, so the object can exist without a polygon, marker or
		/// thumbnail source; the later members check these for null.
		/// </summary>
		public ImagePresentation(ImageData imageData, DataEvent<bool> thumbnailShowHighResolutionEvent, Dispatcher dispatcher, ProjectManager projectManager)
        {
            _imageData = imageData;
            _thumbnailShowHighResolutionEvent = thumbnailShowHighResolutionEvent;
            _imageData.OnImageDataChanged += OnImageDataChanged;
            _imageData.OnRecalculateFootprint += OnRecalculateFootprint;
            _projectManager = projectManager;

            // Toggle events are marshalled through a DataEventDispatcher on the given Dispatcher,
            // which then calls HandleDataEvent.
            _dataEventDispatcher = new DataEventDispatcher(this, dispatcher);
            _thumbnailResEventSubscription = _thumbnailShowHighResolutionEvent.Subscribe(_dataEventDispatcher);

            

            try
            {
                // Must be set before both calculations, because they branch on IsCompoundImage to
                // build and measure the side footprints.
                _imageData.IsCompoundImage = _projectManager.PathAnalyzer.IsCompoundImage(_imageData.UniqueID) ? true : false;

                // Footprint first: CalculateGsdIfNeeded computes GSD only when FootPrintCorners
                // exist.
                CalculateFootprintIfNeeded();
                CalculateGsdIfNeeded();
                
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"{nameof(ImagePresentation)}: failed calculating footprint for " + imageData.NiceName + ". " + ex.Message);
            }
        }

        // called when loading LITE project and when recalculating footprint.
        public void CalculateGsdIfNeeded(bool recalculate = false)
        {
            // A stored GSD of 0 means "not computed yet", so this block runs on first load or when
            // forced. It first stores the capture vector from the yaw after rotation by the
            // trigger position, then the GSD and edges from the corners.
            if (_imageData.GsdFromFootprint == 0 || recalculate)
            {
                var (yaw, _, _) = FootPrintCalculator.Instance.GetRotatedYawPitchRoll(_imageData.TriggerPosition, _imageData.Configuration);
                CaptureVector captureVector = FootPrintCalculator.Instance.GetCaptureVector(yaw.Degrees);
                _imageData.CaptureVector = captureVector;

                // Without corners only the capture vector is updated, and the GSD stays 0 so a
                // later call tries again.
                if (_imageData.FootPrintCorners is not null)
                {
                    (double gsdFromFootprint, FootprintEdges footprintEdges) = CalculateGsdFromFootprint(
                       _imageData.FootPrintCorners,
                       _imageData.FootprintCenter,
                       _imageData.Configuration);
                    _imageData.GsdFromFootprint = gsdFromFootprint;
                    _imageData.FootprintEdges = footprintEdges;
                }

                // For compound images the capture vector is overwritten with one taken from the
                // fixed back-camera configuration. Each side GSD is computed only when its corners
                // exist and it is either still 0 or a recalculation is forced.
                if (_imageData.IsCompoundImage)
                {
                    var camConf = CreateIXM150CameraConfig();

                    var (yaw_280cam, _, _) = FootPrintCalculator.Instance.GetRotatedYawPitchRoll(_imageData.TriggerPosition, camConf);
                    _imageData.CaptureVector = FootPrintCalculator.Instance.GetCaptureVector(yaw_280cam.Degrees);

                    if (_imageData.RightImgFootPrintCorners is not null && (_imageData.RightImgGsdFromFootprint == 0 || recalculate))
                    {
                        (double rightImgGsdFromFootprint, FootprintEdges rightImgFootprintEdges) = CalculateGsdFromFootprint(
                            _imageData.RightImgFootPrintCorners, 
                            _imageData.RightImgFootprintCenter, 
                            camConf);
                        _imageData.RightImgGsdFromFootprint = rightImgGsdFromFootprint;
                        _imageData.RightImgFootprintEdges = rightImgFootprintEdges;
                    }
                    if (_imageData.LeftImgFootprintCorners is not null && (_imageData.LeftImgGsdFromFootprint == 0 || recalculate))
                    {
                        (double leftImgGsdFromFootprint, FootprintEdges leftImgFootprintEdges) = CalculateGsdFromFootprint(
                            _imageData.LeftImgFootprintCorners, 
                            _imageData.LeftImgFootprintCenter, 
                            camConf);
                        _imageData.LeftImgGsdFromFootprint = leftImgGsdFromFootprint;
                        _imageData.LeftImgFootprintEdges = leftImgFootprintEdges;
                    }
                }
            }

            // Only logs. Nothing was computed, so the next call retries.
            if (_imageData.FootPrintCorners is null)
            {
                Logger.LogDebug($"{nameof(CalculateGsdIfNeeded)}: {nameof(_imageData.FootPrintCorners)} are missing for {_imageData.NiceName}");
                return;
            }

        }

        // called when loading LITE project and when recalculating footprint.
        public void CalculateFootprintIfNeeded(bool recalculate = false)
        {
            // On a forced recalculation the logged flight footprint is still read first, because
            // the left operand of || runs first, but it is then overwritten. For example, with
            // recalculate=true and a logged footprint present, GetFootprintPointsFromFlightImage
            // returns true, and CalculateFootprint still replaces the corners, the center and
            // IsInROI with values computed from the trigger position.
            if (_imageData.FootPrintCorners is null || recalculate)
            {
                if (!GetFootprintPointsFromFlightImage() || recalculate )
                {
                    _imageData.FootPrintCorners = CalculateFootprint(
                        _imageData.Configuration,
                        out GeoPoint footprintCenter,
                        out bool isInROI);
                    _imageData.FootprintCenter = footprintCenter;
                    _imageData.IsInROI = isInROI;
                }
            }
            else
            {
                // Existing corners are kept; only the ROI flag is refreshed from them.
                FootPrintCalculator.Instance.CheckIfIsInRoi(_imageData.FootPrintCorners, out bool isInRoi);
                _imageData.IsInROI = isInRoi;
            }

            // Side footprints are computed even when the main corners are still null.
            if (_imageData.IsCompoundImage)
            {
                CalculateFootprintsForCompoundImage(recalculate);
            }
            // Map objects are built only when corners exist. The thumbnail constructor reads
            // indices 0 to 3, so the list needs at least four points.
            if (_imageData.FootPrintCorners is not null)
            {
				CreateGeoPolygon(_imageData.FootPrintCorners);
                CreateCenterMarker(_imageData.FootprintCenter);
                // The old thumbnail has its preview cleared and is unloaded and disposed before it
                // is replaced. This happens under the same lock that the show and unload methods
                // take on background tasks.
                lock (this)
                {
                    if (_geoThumbnail != null)
                    {
                        _geoThumbnail.Preview = null; // unset if there was a preview
                        _geoThumbnail.UnloadImage();
                        _geoThumbnail.Dispose();
                        _geoThumbnail = null;
                    }
                    _geoThumbnail = new DynamicGeoThumbnailPresentation(
                        _imageData, 
                        _imageData.FootPrintCorners[0], 
                        _imageData.FootPrintCorners[1], 
                        _imageData.FootPrintCorners[2], 
                        _imageData.FootPrintCorners[3],
                        _projectManager)
                    { 
                        CameraConfiguration = _imageData.Configuration, 
                        IsInROI = _imageData.IsInROI,
                        ImageID = _imageData.ImageID
                    };
                }
            }
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Process backgrounded update algorithm only if thumbnail high resolution has been turned on and we are not showing the highres thumbnail
            if (clientId == 0 && _thumbnailShowHighResolutionEvent.Data != false && _isShowingHighResThumbnail == false)
            {
                UpdateMapInBackground();
            }
        }

        /// <summary>
        /// returns true if the ground footprint points from the iXProcess.Project.ImageData.LoggedImage are successfully assigned to _imageData.FootPrintCorners.
        /// </summary>
        private bool GetFootprintPointsFromFlightImage()
        {
            // Returns false without touching the image data when the logged image has no center or
            // no corners. The caller then computes the footprint from the trigger position.
            if (_imageData.LoggedImage == null || _imageData.LoggedImage.FootprintCenter == null 
                        || _imageData.LoggedImage.FootprintCorners.Count == 0)
            {
                return false;
            }
            // A conversion failure is logged and returns false. The center may already have been
            // set at that point, but the caller's fallback overwrites it.
            try {
                _imageData.FootprintCenter = PositionToGeoPoint(_imageData.LoggedImage.FootprintCenter);
                _imageData.FootPrintCorners = _imageData.LoggedImage.FootprintCorners.Select(PositionToGeoPoint).ToList();

                FootPrintCalculator.Instance.CheckIfIsInRoi(_imageData.FootPrintCorners, out bool isInRoi);
                _imageData.IsInROI = isInRoi;
                return true;
            }    
            catch(Exception e)
            {
                Logger.LogDebug($"BasicImagePresentation: failed {nameof(GetFootprintPointsFromFlightImage)}. " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Latitude and longitude are read as degrees; the altitude is dropped.
        /// </summary>
        private GeoPoint PositionToGeoPoint(Position position)
            => new LatLongPoint(new DegreeAngle(position.Latitude), new DegreeAngle(position.Longitude));

        public void UpdateMapInBackground()
        {
            try {
                // Cancels any earlier refresh. Cancel on a source that its continuation has
                // already disposed throws, and that exception is swallowed here.
                _mapUpdateCancelSource?.Cancel();
                _mapUpdateCancelSource?.Dispose();
            }
            catch (Exception)
            {

            }
            _mapUpdateCancelSource = new CancellationTokenSource();
            // Reloads only while the thumbnail is on the map. Polygon visibility is read first
            // because UnloadThumbnail hides the polygon, and it is shown again afterwards if it
            // was visible.
            Task.Run(() => {
                var source = _mapUpdateCancelSource;
                if (source != null && Image.ThumbnailOnMap == true && !source.IsCancellationRequested)
                {
                    bool polygonVisibility = PolygonVisibility;
                    UnloadThumbnail();
                    ShowThumbnail();
                    if (polygonVisibility)
                    {
                        ShowPolygon();
                    }
                }
            }, _mapUpdateCancelSource.Token).ContinueWith(_ =>
            {
                // Setting the field to null turns later ?. cancels and disposals into no-ops until
                // the next call creates a new source.
                _mapUpdateCancelSource?.Dispose();
                _mapUpdateCancelSource = null;
            });
        }

        public void UnloadThumbnail()
        {
            // The thumbnail source is only unloaded and is kept for the next ShowThumbnail.
            // HidePolygon also reports the polygon to the image data as neither requested nor
            // committed.
            lock (this)
            {
                if (_geoImage != null)
                {
                    remove(_geoImage);
                    _geoImage.unloadImage();
                    _geoImage.Dispose();
                    _geoImage = null;
                }

                if (_geoThumbnail != null)
                {
                    _geoThumbnail.UnloadImage();
                }

                HidePolygon();
            }
        }

        /// <summary>
        /// Brings our GeoGroup, thumbnail, and polygon in front of lower z layers and in the correct
        /// order with respect to each other.
        /// </summary>
        public void BringToFront()
        {
            // Raise order is group, thumbnail, image, then polygon, so the outline ends up above
            // the image. Hidden children are not raised.
            lock (this)
            {
                bringToFront(this);
                if (_geoThumbnail != null)
                {
                    if (_geoThumbnail.Visibility)
                    {
                        bringToFront(_geoThumbnail);
                    }
                }
                if (_geoImage != null)
                {
                    if(_geoImage.Visibility)
                    {
                        bringToFront(_geoImage);
                    }
                }
                if (_capturePolygon != null)
                {
                    if(_capturePolygon.Visibility)
                    {
                        bringToFront(_capturePolygon);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the orientation of the thumbnail. The GeoImage corners of the thumbnail are
        /// defined with the North-up viewing orientation; if the image is viewed in a different
        /// orientation the rendering will not be correct. So if we change the orientation we
        /// have to unload and reload the GeoImage so it will have the correct corners.
        /// </summary>
        /// <param name="orientation">The desired orientation of the thumbnail</param>
        public void Rotate(CameraOrientation orientation)
        {
            // lock(this) is re-entrant for the same thread, so the nested locks in UnloadThumbnail
            // and ShowThumbnail do not block. The orientation is set between unloading and
            // reloading, so the reload uses corners for the new orientation. If no image was
            // loaded, only the orientation is stored.
            lock (this)
            {
                bool doReload = false;
                if (_geoImage != null)
                {
                    UnloadThumbnail();
                    doReload = true;
                }
                if (_geoThumbnail != null)
                {
                    _geoThumbnail.Orientation = orientation;
                }
                if (doReload == true)
                {
                    ShowThumbnail();
                }
            }
        }

        /// <summary>
        /// Result is a list of GeoPoint objects defining the raw footprint points. This function does not
        /// adjust the orientation of the point. This function does not do special case adjustments for specific
        /// vehicle types. Setting cameraConfiguration to null will cause CalcFootprintCorners to call GetConfig() which
        /// will give the approximate orientation but not the specific orientation adjustment.
        /// </summary>
        private List<GeoPoint> CalculateFootprint(CameraConfiguration cameraConfiguration, out GeoPoint footprintCenter, out bool isInROI)
        {
            // Uses the trigger position with the given configuration; the centre and the ROI flag
            // come back through the out parameters.
            return FootPrintCalculator.Instance.CalcFootprintCorners(_imageData.TriggerPosition, cameraConfiguration, out footprintCenter, out isInROI);

        }


        private CameraConfiguration CreateIXM150CameraConfig()
        {
            // Hard-coded sensor values and a focal setting of 90 describe a back-mounted camera
            // with yaw 90 and pitch 90. A new instance is built on every call and is used for the
            // side footprints and their GSD.
            Sensor iXM_150RGB_sensor = new Sensor(3.76, 53.4, 40.0, 14204, 10652);
            FieldOfView iXM_150RGB_tele_90_FOV = new FieldOfView(iXM_150RGB_sensor, 90);
            HwCameraConfiguration iXM_150_90mm = new HwCameraConfiguration("iXM-150F 90mm",
                iXM_150RGB_tele_90_FOV, iXM_150RGB_sensor, 90);
            return new CameraConfiguration(null)
            {
                Position = CameraPosition.Back,
                ColorType = CameraColor.RGBN,
                Yaw = 90,
                Pitch = 90,
                Roll = 0,
                Orientation = CameraOrientation.LANDSCAPE,
                HwCameraConfiguration = iXM_150_90mm
            };
        }

        // change position of 280 camera (RIGHT to BACK), assuming its yaw/pitch still 90/90
        // calcualte FootprintCorners for 280 camera position
        // calculate shift and shift FootprintCorners
        // calculate cam GSD
        private void CalculateFootprintsForCompoundImage(bool recalculate = false)
        {
            CameraConfiguration camConf = CreateIXM150CameraConfig();

            // GsdFromCamera is stored here as a side effect, and it is 0 when the image has no
            // hardware configuration.
            _imageData.GsdFromCamera = CalculateGsdFromCamera();
            var gsdMetersPerPixel_280_cam = _imageData.GsdFromCamera;
            // The trigger yaw serves as the ground track. The right footprint is moved toward
            // track + 90 degrees and the left toward track - 90 degrees.
            var groundTrack = _imageData.TriggerPosition.Yaw; 
            int meterMoveOfCam_280 = 4749; // distance between iXM-150 and iXM-280 
            // For example, a GSD of 2.0 gives 2.0 / 100 * 4749 = 94.98 as the shift. A GSD of 0
            // gives no shift, so both side footprints lie on the unshifted one.
            double meterShift_280_cam = gsdMetersPerPixel_280_cam / 100 * meterMoveOfCam_280;

            // Each side is rebuilt only when missing or forced. The ROI results from
            // CalculateFootprint are discarded for both sides.
            if (_imageData.RightImgFootPrintCorners is null || recalculate)
            {
                _imageData.RightImgFootPrintCorners = CalculateFootprint(camConf, out var rightImgFootprintCenter, out bool isRightImgInRoi)
                    .Select(p => ShiftPoint(p, groundTrack + 90, meterShift_280_cam)).ToList();
                _imageData.RightImgFootprintCenter = ShiftPoint(rightImgFootprintCenter, groundTrack + 90, meterShift_280_cam);
            }
            if (_imageData.LeftImgFootprintCorners is null || recalculate)
            {
                _imageData.LeftImgFootprintCorners = CalculateFootprint(camConf, out var leftImgFootprintCenter, out var isLeftImgInRoi)
                    .Select(p => ShiftPoint(p, groundTrack - 90, meterShift_280_cam)).ToList();
                _imageData.LeftImgFootprintCenter = ShiftPoint(leftImgFootprintCenter, groundTrack - 90, meterShift_280_cam);
            }
        }

        private GeoPoint ShiftPoint(GeoPoint point, double direction, double distanceMeter)
        {
            // Moves the point along a bearing given in degrees by a distance given in meters,
            // using a polar offset.
            return point.move(new PolarPoint(new DegreeAngle(direction), new Meter(distanceMeter)));
        }

        private double CalculateGsdFromCamera()
        {
            HwCameraConfiguration? hw = _imageData.Configuration.HwCameraConfiguration;

            if (hw is null)
                return 0;

            // PixelSizeUm / 1000 converts to millimeters. For example, altitude 1000, pixel size
            // 3.76 and focal length 90 give 1000 * 0.00376 / 90 * 100 ≈ 4.18.
            double pixelSizereal = hw.Sensor.PixelSizeUm / 1000;    // in mm
            return _imageData.TriggerPosition.Altitude * pixelSizereal / hw.FocalLength * 100; // cm/pix
        }

        private (double, FootprintEdges) CalculateGsdFromFootprint(
            List<GeoPoint> corners, GeoPoint center, CameraConfiguration config, bool traceInfo = false)
        {
            // Pitch and roll come straight from the configuration. The capture direction is the
            // yaw after rotation by the trigger position. The ground track is read separately from
            // the image data.
            HwCameraConfiguration hw = config.HwCameraConfiguration;

            double pixelsW = hw.Sensor.PixelsWidth;
            double pixelsH = hw.Sensor.PixelsHeight;

            double pitch = config.Pitch;
            double roll = config.Roll;
            double yaw = config.Yaw;
            // The ground track from the image data is passed to the GSD calculator as groundTrack.
            double groundTrack = _imageData.GetGroundTrack();

            var (rotatedYaw, _,_) = FootPrintCalculator.Instance.GetRotatedYawPitchRoll(_imageData.TriggerPosition, config);
            double captureDirection = rotatedYaw.Degrees;

            var adjustPitch = true;

            // Pitch adjustment is off when the project's IsPasPana flag is set or the camera is
            // back-mounted, which includes the fixed compound configuration.
            if(_projectManager.IsPasPana || config.Position == CameraPosition.Back)
            {
                adjustPitch = false;
            }


            return FootprintGsdCalculator.Instance.CalculateGsd(
                                       pixelsW, pixelsH, corners, center, pitch, roll, captureDirection,
                                       groundTrack, adjustPitch, traceInfo);

        }

        private void OnRecalculateFootprint()
        {
            // Both steps are forced. The footprint runs first so the GSD is computed from the new
            // corners.
            CalculateFootprintIfNeeded(recalculate: true);
            CalculateGsdIfNeeded(recalculate: true);
        }

        private void OnImageDataChanged(ImageData imageData, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Set when a new preview was handed to an existing thumbnail. This lets the reload
            // below run even when ThumbnailOnMap is false. If the thumbnail source is null, a
            // preview change with the thumbnail off returns early.
            bool bitmapCheck = false; 

            if(args.PropertyName == nameof(_imageData.PreviewBitmap))
            {
                if(_geoThumbnail is not null)
                {
                    bitmapCheck = true; 
                    _geoThumbnail.Preview = _imageData.PreviewBitmap; // set, also for unset
                }
            }

            if (args.PropertyName == nameof(_imageData.LastPreviewSetId) || args.PropertyName == nameof(_imageData.PreviewBitmap))
            {
                if (!imageData.ThumbnailOnMap &&  !bitmapCheck) return;

                // A pending toggle request wins over the normal image, and the polygon is not
                // re-shown on this path.
                if (imageData.RequestThumbnailToggle)
                {
                    UnloadThumbnail();
                    ShowThumbnailToggle();
                    return;
                }

                // Read before unloading, because UnloadThumbnail hides the polygon. The value is
                // then reapplied through the PolygonVisibility setter.
                var showPolygon = imageData.RequestPolygonOnMap;
                UnloadThumbnail();
                ShowThumbnail();
                if (_capturePolygon is not null & showPolygon)
                {
                    PolygonVisibility = true;
                }
            }
            else if (args.PropertyName == nameof(_imageData.RequestThumbnailToggle) )
            {
                // Switches between the toggle image and the normal image, but only while the
                // thumbnail is on the map.
                if (!imageData.ThumbnailOnMap) return;

                if (imageData.RequestThumbnailToggle)
                {
                    UnloadThumbnail();
                    ShowThumbnailToggle();
                    return;
                }

                UnloadThumbnail();
                ShowThumbnail();
            }
        }

        private void ImagePointVisibility(bool visible)
        {
            // When shown, the marker is sent to the back and the label group is raised so the
            // label draws over the marker.
            MarkerVisibilty = visible;

            if (visible)
            {
                if (_marker is not null)
                {
                    sendToBack(_marker);
                }
                if (_group is not null)
                {
                    bringToFront(_group);
                }
            }
        }

        private void ShowThumbnail()
        {
            lock (this)
            {
                if (_geoThumbnail != null)
                {
                    // TryLoadImage writes straight into _geoImage, and the image is added to the
                    // map only on success. A preview bitmap counts as high resolution even when
                    // the toggle is off.
                    if (_geoThumbnail.TryLoadImage(out _geoImage))
                    {
                        _isShowingHighResThumbnail = _thumbnailShowHighResolutionEvent.Data != false;
                        if (_geoThumbnail.Preview != null)
                        {
                            _isShowingHighResThumbnail = true;
                        }
                        add(_geoImage);
                    }
                }
            }
            // The center marker and label are hidden after every attempt, even when loading fails.
            ImagePointVisibility(false);
        }

        private void ShowThumbnailToggle()
        {
            lock (this)
            {
                if (_geoThumbnail != null)
                {
                    if (_geoThumbnail.TryLoadImageToggle(out _geoImage))
                    {
                        // Unlike ShowThumbnail, a preview bitmap does not set the high-resolution
                        // flag here.
                        _isShowingHighResThumbnail = _thumbnailShowHighResolutionEvent.Data != false;
                        add(_geoImage);
                    }
                }
            }
            ImagePointVisibility(false);
        }

        private void ShowPolygon()
        {
            lock (this)
            {
                if (_capturePolygon != null)
                {
                    lock (this)
                    {
                        _capturePolygon.Visibility = true;
                    }
                }
            }
        }

        private void HidePolygon()
        {
            lock (this)
            {
                if (_capturePolygon != null)
                {
                    lock (this)
                    {
                        _capturePolygon.Visibility = false;
                        // Reports the polygon as neither requested nor committed, so the image
                        // data's state matches the hidden outline.
                        _imageData.ManageDisplayTypeOnMap(ImageData.DisplayType.Polygon, false, false);
                    }
                }
            }
        }

        private void CreateCenterMarker(GeoPoint center)
        {
            lock (this)
            {
                // The old marker and group are removed and disposed before new ones are built at
                // the same center.
                if (_marker is not null)
                {
                    remove(_marker);
                    _marker.Dispose();
                }
                if (_group != null)
                {
                    remove(_group);
                    _group.Dispose();
                }
                _marker = new GeoMarker(center);
                _marker.SymbolSize = 10;
                _marker.PrimitiveColor = _blackColor;
                add(_marker);
                _group = new GeoGroup();
                add(_group);
                _group.Position = center;
                _capNumLabel = new ScreenString($"{_imageData.LineNumber}:{_imageData.NumberInLine}");
                _capNumLabel.Font = new BasicFont("Calibri");
                _capNumLabel.Position = new ScreenPoint(0, 0);
                _capNumLabel.PrimitiveColor = _whiteColor;
                _capNumLabel.FontSize = 6;
                _capNumLabel.HAlignment = ScreenString.HorizontalAlignment.CENTER;
                _capNumLabel.VAlignment = ScreenString.VerticalAlignment.MIDDLE;
                _group.add(_capNumLabel);
                // The presentation itself becomes visible while the marker and label start hidden.
                // The marker sits at the back and the label group at the front.
                Visibility = true;
                MarkerVisibilty = false;
                sendToBack(_marker);
                bringToFront(_group);

            }
        }

        private void CreateGeoPolygon(List<GeoPoint> points)
        {
            // Built outside the lock and swapped in under it. Any previous outline is removed and
            // disposed first, and the new one is raised above the other children.
            var result = new CaptureGeoPolygon(points, _imageData.ImageID)
                {
                PrimitiveColor = _highlightColor,
                EdgeWidth = 4,
                FillColor = _highlightColor,
                Fill = _lightStippleFill,
                MarkedBad = false,
                CameraConfiguration = _imageData.Configuration,
                IsInROI = _imageData.IsInROI,
                Visibility = false // turned off initially
            };

            lock(this)
            {
                if (_capturePolygon != null)
                {
                    remove(_capturePolygon);
                    _capturePolygon.Dispose();
                }
                _capturePolygon = result;
                add(_capturePolygon);
                bringToFront(_capturePolygon);
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                // Events are unhooked first so no callback reaches an object that is being torn
                // down.
                _imageData.OnImageDataChanged -= OnImageDataChanged;
                _imageData.OnRecalculateFootprint -= OnRecalculateFootprint;
                _thumbnailShowHighResolutionEvent.Unsubscribe(_thumbnailResEventSubscription);

                if (_geoThumbnail != null)
                {
                    _geoThumbnail.Preview = null; // remove ref to iXprocess.ImageData.../PreviewBitmap
                    _geoThumbnail.UnloadImage();
                    _geoThumbnail.Dispose();
                    _geoThumbnail = null;
                }

                // Exceptions while cancelling or disposing are swallowed, for example when the
                // map-update source was already disposed.
                try 
                { 
                    _mapUpdateCancelSource?.Cancel();
                    _mapUpdateCancelSource?.Dispose();
                    _polygonCancelSource.Cancel();
                    _polygonCancelSource.Dispose();
                    _thumbnailCancelSource.Cancel();
                    _thumbnailCancelSource.Dispose();
                }
                catch (Exception) {}
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// These read-only properties pass through to the image data or to owned objects, so they
        /// reflect the latest footprint calculation. FootprintPolygon is null until a footprint has
        /// been built.
        /// </summary>
        public string ImageUniqueId
        {
            get
            {
                return _imageData.UniqueID;
            }
        }

        public CameraConfiguration CameraConfiguration
        {
            get
            {
                return _imageData.Configuration;
            }
        }

        public bool IsInROI
        {
            get
            {
                return _imageData.IsInROI;
            }
        }

        public bool ThumbnailVisibility
        {
            get
            {
                // The getter returns the committed state, but the setter compares against the
                // requested state, so it acts only when the request changes.
                // ThumbnailVisibilityForced always acts.
                return _imageData.ThumbnailOnMap;
            }
            set
            {
                if (value != _imageData.RequestThumbnailOnMap)
                {
                    DoThumbnailVisibility(value);
                }
            }
        }

        public bool ThumbnailVisibilityForced
        {
            get
            {
                return _imageData.ThumbnailOnMap;
            }
            set
            {
                DoThumbnailVisibility(value);
            }
        }

        private void DoThumbnailVisibility(bool value)
        {
            // Cancels a pending show and records the new request together with the current
            // committed state. Showing runs on a background task whose continuation marks the
            // state committed, while hiding runs on the calling thread.
            _thumbnailCancelSource?.Cancel();
            _thumbnailCancelSource = new CancellationTokenSource();
            _imageData.ManageDisplayTypeOnMap(ImageData.DisplayType.Thumbnail, value, _imageData.ThumbnailOnMap);
            if (value) Task.Run(ShowThumbnail, _thumbnailCancelSource.Token).ContinueWith(_ => { _imageData.ManageDisplayTypeOnMap(ImageData.DisplayType.Thumbnail, true, true); });
            else
            {
                UnloadThumbnail();
                _imageData.ManageDisplayTypeOnMap(ImageData.DisplayType.Thumbnail, false, false);    // update the commitedState
            }
        }

        public bool PolygonVisibility
        {
            get
            {
                return _imageData.PolygonOnMap;
            }
            set
            {
                // Same request/commit pattern as DoThumbnailVisibility, applied to the polygon
                // through ShowPolygon and HidePolygon.
                if (value != _imageData.RequestPolygonOnMap)
                {
                    _polygonCancelSource?.Cancel();
                    _polygonCancelSource = new CancellationTokenSource();
                    _imageData.ManageDisplayTypeOnMap(ImageData.DisplayType.Polygon, value, _imageData.PolygonOnMap);
                    if (value) 
                    {
                        Task.Run(ShowPolygon, _polygonCancelSource.Token).ContinueWith(_ => 
                        { 
                            _imageData.ManageDisplayTypeOnMap(ImageData.DisplayType.Polygon, true, true); 
                        }); 
                    }
                    else
                    {
                        HidePolygon();
                    }
                    
                }
            }
        }

        public bool MarkerVisibilty
        {
            set
            {
                // Has no effect until CreateCenterMarker has built the marker and label.
                if (_marker is not null && _capNumLabel is not null)
                {
                    _marker.Visibility = value;
                    _capNumLabel.Visibility = value;
                }
            }
        }

        public GeoPoint FootprintCenter
        {
            get
            {
                return _imageData.FootprintCenter;
            }
        }

        public GeoPolygon FootprintPolygon
        {
            get
            {
                return _capturePolygon;
            }
        }

        public ImageData Image
        {
            get
            {
                return _imageData;
            }
        }
    }
}
