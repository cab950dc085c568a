/*
 * Models one logged aerial capture as a bindable, persistable item. It combines three sources of
 * data: the flight-log record (LoggedImage), a persisted StoredImageData record (_data), and
 * camera metadata read on demand from the raw files on disk. Metadata read from disk is copied
 * back into the stored record, so later reads come from storage. Every state change follows the
 * same path: NotifyOfPropertyChange for bound views, OnImageDataChanged for other listeners,
 * _parent.ChildChanged so the owning capture point pass can re-evaluate, and usually DirtyFlag so
 * the project is saved. Preview selection works as a stack of preview set ids, and the last id is
 * the active one.
 */
using DalveRix;
using DalveRix.Logging;
using VelvaTo.FlightManagement.TerralensExtension;
using DalveRix.DataEvents;
using Caliburn.Micro;
using P1.ImageSdk;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using iXProcess.EventGroups;
using iXProcess.ImageAdjustment;
using iXProcess.MapManagement.Overlaps;
using iXProcess.PreviewsManagement;
using iXProcess.UiImageTree;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using ImageEngine;
using ImageEngine.Contract;
using SolviZa;
using iXProcess.SunAngle;
using System.Text.Json;

namespace iXProcess.Project
{
    /// <summary>
    /// Also serves as IOverlapInfo, so overlap code can read this image's footprints, GSDs and
    /// overlap objects directly.
    /// </summary>
    internal class ImageData : PropertyChangeFlightImage, IOverlapInfo
    {
        /// <summary>
        /// Used only by GetPreviewPath, to resolve a preview set id into low- and high-resolution
        /// file paths.
        /// </summary>
        private readonly PreviewsManager _previewsManager;
        /// <summary>
        /// The owning pass. Almost every setter calls ChildChanged on it, so it must be non-null
        /// before any notifying setter runs, including the Data assignment in the constructor.
        /// </summary>
        private CapturePointPass _parent;
        private int _missionNo;
        /// <summary>
        /// Backing record for everything that is saved with the project. Nearly all properties read
        /// or write it without a null check, so the constructor assigns it through Data before
        /// touching any stored value.
        /// </summary>
        private StoredImageData _data;
        private ProjectManager _projectManager;

        /// <summary>
        /// Carries the changed property's name as a string. Some names, such as
        /// "PreviewSetIdsCount" and "RequestThumbnailToggle", are raised only here and not through
        /// NotifyOfPropertyChange.
        /// </summary>
        public event Action<ImageData, PropertyChangedEventArgs> OnImageDataChanged;
        /// <summary>
        /// Raised only from the IncludedState setter, and only when the image is a duplicate with a
        /// non-zero DuplicateState.
        /// </summary>
        public event Action OnImageStateChanged;
        public event Action OnRecalculateFootprint;
        /// <summary>
        /// Only raises OnRecalculateFootprint. This class does nothing else with the request, so
        /// any recalculation happens in the subscribers.
        /// </summary>
        public void RequestRecalculateFootprint()
        {
            OnRecalculateFootprint?.Invoke();
        }
        /// <summary>
        /// Selects which request/on-map flag pair ManageDisplayTypeOnMap writes.
        /// </summary>
        public enum DisplayType
        {
            Marker,
            Thumbnail,
            Polygon
        }

        /// <summary>
        /// The position, preview paths, line numbers, image id and configuration go to the base
        /// class. The remaining arguments wire this image to its pass, its overlap event group, the
        /// thumbnail-resolution switch, the convert-config defaults and the project services.
        /// </summary>
        public ImageData(int missionNo, BasicLogLineParser.LoggedImage loggedImage, CameraConfiguration configuration, CapturePointPass parent, OverlapEventGroup overlapEventGroup,
            DataEvent<bool> thumbnailResolutionEvent, ConvertConfigProvider convertConfigProvider, ProjectManager projectManager, PreviewsManager previewsManager, int linePassNo)
            : base(
                loggedImage.Position,
                loggedImage.PreviewPath,
                loggedImage.RawFilePath,
                loggedImage.LineNum,
                loggedImage.NumInLine,
                (uint)loggedImage.ImageID,
                configuration
            )
        {

            // UniqueID is the camera serial number plus the image id, for example serial "SN1"
            // with ImageID 42 gives "SN1_42". When the log has no serial, the configuration id
            // takes its place, for example configuration 5 gives "5_42". It is the key passed to
            // the previews manager and the path analyzer.
            if (loggedImage.CameraSerialNo == null)
            {
                UniqueID = $"{loggedImage.CameraConfiguration.Id}_{loggedImage.ImageID}";
            }
            else
            {
                UniqueID = $"{loggedImage.CameraSerialNo}_{loggedImage.ImageID}";
            }
            // LoggedImage must be set before Data below, because the Data setter builds UniqueKey
            // from LoggedImage.
            LoggedImage = loggedImage;

            _parent = parent;
            _missionNo = missionNo;
            _projectManager = projectManager;
            _previewsManager = previewsManager;
            // LinePass is also part of UniqueKey, so it is assigned before Data as well.
            LinePass = linePassNo;

            // Both sidelaps share the overlap event group and differ only in Direction. The
            // forward and backward overlaps stay null here, and AllOverlapsApproved treats null as
            // approved.
            RightSidelap = new Sidelap(this, overlapEventGroup)
            {
                Direction = "Right"
            };

            LeftSidelap = new Sidelap(this, overlapEventGroup)
            {
                Direction = "Left"
            };

            _thumbnailResolutionEvent = thumbnailResolutionEvent;

            // Creating a fresh record goes through the Data setter. That stamps its Key and calls
            // _parent.ChildChanged, which is why _parent is assigned above.
            Data = new StoredImageData();

            _convertConfigProvider = convertConfigProvider;

            // The GSD zeroing has to come after Data, because three of these setters write
            // straight into _data.
            GsdFromCamera = 0;
            GsdFromFootprint = 0;
            LeftImgGsdFromFootprint = 0;
            RightImgGsdFromFootprint = 0;
        }

        /// <summary>
        /// Writes both the requested and the actual state for one display kind. Only the thumbnail
        /// pair raises a property change, through ThumbnailOnMap's setter, and only when the value
        /// really changes. Enum values outside the three listed cases are ignored.
        /// </summary>
        public void ManageDisplayTypeOnMap(DisplayType displayObject, bool request, bool isOnMap)
        {
            switch (displayObject)
            {
                case DisplayType.Marker:
                    RequestMarkerOnMap = request;
                    MarkerOnMap = isOnMap;
                    break;

                case DisplayType.Thumbnail:
                    RequestThumbnailOnMap = request;
                    ThumbnailOnMap = isOnMap;
                    break;

                case DisplayType.Polygon:
                    RequestPolygonOnMap = request;
                    PolygonOnMap = isOnMap;
                    break;
            }
        }

        /// <summary>
        /// Only forwards the change to the pass, which re-evaluates its children. Nothing in this
        /// image is updated.
        /// </summary>
        public void OverlapApprovedChanged()
        {
            _parent.ChildChanged();
        }

        /// <summary>
        /// Resolves the preview file to show. It tries the active preview set first, preferring low
        /// resolution unless the high-resolution switch is on or forceHighResPath is set. It then
        /// falls back to the logged low-res preview and finally to the original preview path.
        /// </summary>
        public string GetPreviewPath(bool forceHighResPath = false)
        {
            try
            {
                var p = PreviewPath.Empty;
                // Walks the id stack from the top and removes each id whose preview the manager no
                // longer knows. The walk stops at the first resolvable id or at "Original". So
                // this getter can change _data.PreviewSetIds and raise change events.
                while (PreviewSetIdsCount > 0)
                {
                    p = _previewsManager.GetPreviewPath(UniqueID, LastPreviewSetId);

                    // "Original" is never removed, even when it resolves to an empty path, so the
                    // bottom of the stack is kept.
                    if (!p.Equals(PreviewPath.Empty) || LastPreviewSetId == "Original")
                        break;

                    RemovePreviewSetId(LastPreviewSetId);
                }

                // If the stack ran empty or only "Original" was left unresolved, p is still Empty
                // and the code goes to the logged-image fallbacks.
                if (!p.Equals(PreviewPath.Empty))
                {
                    // Low resolution is used only when the thumbnail-resolution event is false,
                    // the caller did not force high resolution, and the file exists. Otherwise the
                    // high-res file is tried next.
                    if (!_thumbnailResolutionEvent.Data && !forceHighResPath && System.IO.File.Exists(p.LowRes))
                    {
                        return p.LowRes;
                    }

                    if (System.IO.File.Exists(p.HighRes))
                    {
                        return p.HighRes;
                    }

                }

                // Same low-resolution rule as above, applied to the preview path written in the
                // flight log.
                if (!_thumbnailResolutionEvent.Data && !forceHighResPath && System.IO.File.Exists(LoggedImage.LowResPreviewPath))
                {
                    return LoggedImage.LowResPreviewPath;
                }

                // Returned without checking that the file exists, so callers may receive a path
                // that is missing.
                return OriginalPreviewFilePath;
            }
            catch (Exception ex)
            {
                // File.Exists itself does not throw on bad paths, so this mostly catches failures
                // from the previews manager or the id removal. Either way the original preview
                // path is returned.
                Logger.LogWarning($"Preview: File.Exists() failed: " + ex.Message);
                return OriginalPreviewFilePath;
            }
        }

        /// <summary>
        /// Overrides the base value with the logged image's configuration, not the configuration
        /// argument given to the constructor.
        /// </summary>
        public override CameraConfiguration Configuration
        {
            get
            {
                return LoggedImage.CameraConfiguration;
            }
        }

        public override string OriginalPreviewFilePath
        {
            get
            {
                return LoggedImage.PreviewPath;
            }

        }

        public string UniqueID { get; }
        public string FlightPlanName
        {
            get => _data.FlightPlanName;
            set => _data.FlightPlanName = value;
        }

        public string NiceName
        {
            get
            {
                return $"{LoggedImage.LineNum}-{LoggedImage.NumInLine}-{LoggedImage.CameraConfiguration.Name}";
            }
        }

        /// <summary>
        /// Same pattern as NiceName, but it ends with the numeric corrected orientation that the
        /// parent computes, for example "3-12-90".
        /// </summary>
        public string CorrectedNiceName
        {
            get
            {
                return $"{LoggedImage.LineNum}-{LoggedImage.NumInLine}-{ GetCorrectedCameraOrientation()}";
            }
        }

        /// <summary>
        /// The suffix depends on the pass: the corrected configuration name when it uses physical
        /// camera orientation, otherwise the geographical orientation string.
        /// </summary>
        public string GeographicNiceName
        {
            get
            {
                string cameraOrientation;
                if (_parent.UsePhysicalCameraOrientation)
                {
                    cameraOrientation = $"{GetCorrectedCameraConfigurationName()}";
                }
                else
                {
                    cameraOrientation = $"{GetGeographicalOrientation()}";
                }
                return $"{LoggedImage.LineNum}-{LoggedImage.NumInLine}-{cameraOrientation}";
            }
        }

        /// <summary>
        /// Uses dots instead of dashes, for example "3.12.Left", so it will not equal NiceName for
        /// the same image.
        /// </summary>
        public string FlightPlanKey
        {
            get
            {
                return $"{LoggedImage.LineNum}.{LoggedImage.NumInLine}.{LoggedImage.CameraConfiguration.Name}";
            }
        }

        public string UniqueKey
        {
            get
            {
                return $"{_missionNo}-{LoggedImage.LineNum}-{LinePass}-{LoggedImage.NumInLine}-{LoggedImage.CameraConfiguration.Id}";
            }
        }

        public int LineNo
        {
            get
            {
                return LoggedImage.LineNum;
            }
        }
        /// <summary>
        /// Set only by the constructor. It feeds UniqueKey.
        /// </summary>
        public int LinePass { get; private set; }

        public int NoInLine
        {
            get
            {
                return LoggedImage.NumInLine;
            }
        }

        private bool _isSelected = false;
        /// <summary>
        /// View-only selection state. It lives outside _data, so it is not saved with the project.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                Set(ref _isSelected, value);
            }
        }

        /// <summary>
        /// The orientation helpers all pass this image's logged camera configuration to the parent
        /// pass, which owns the correction rules.
        /// </summary>
        public int GetCorrectedCameraOrientation()
        {
            return _parent.GetCorrectedCameraOrientation(LoggedImage.CameraConfiguration);
        }

        public string GetCorrectedCameraConfigurationName()
        {
            return _parent.GetCorrectedCameraConfigurationName(LoggedImage.CameraConfiguration);
        }

        public int GetLogicalCameraOrientation()
        {
            return _parent.GetLogicalCameraOrientation(LoggedImage.CameraConfiguration).Id;
        }
        public CameraConfiguration GetLogicalCameraConfiguration()
        {
            return _parent.GetLogicalCameraOrientation(LoggedImage.CameraConfiguration);
        }
        public string GetGeographicalOrientation()
        {
            return _parent.GetGeographicalOrientation(LoggedImage.CameraConfiguration);
        }

        /// <summary>
        /// Recomputed from the logged image on every read. Both angles are calculated each time,
        /// and this getter returns only the elevation output.
        /// </summary>
        public double SunAngleData
        {
            get
            {
                GetSunAngle.GetAngle(LoggedImage, out double sunAngle, out double sunAzimuth);
                return sunAngle;
            }
        }

        /// <summary>
        /// Repeats the same calculation as SunAngleData but returns the azimuth output.
        /// </summary>
        public double SunAngleAzimuth
        {
            get
            {
                GetSunAngle.GetAngle(LoggedImage, out double sunAngle, out double sunAzimuth);
                return sunAzimuth;
            }
        }

        /// <summary>
        /// Heading in degrees, normalised to [0, 360). For example -90 gives (360 + (-90 % 360)) %
        /// 360 = 270, and 725 gives 5.
        /// </summary>
        public double GetGroundTrack()
        {
            double yaw = 0;

            // The logged ground track is used only when it is a number, non-zero and below 1000.
            // Otherwise the position yaw is used, so 0 and 1000 or more are treated as invalid
            // ground-track values.
            if (!double.IsNaN(LoggedImage.GroundTrack) && LoggedImage.GroundTrack != 0 && LoggedImage.GroundTrack < 1000)
            {
                yaw = LoggedImage.GroundTrack;
            }
            else
            {
                yaw = LoggedImage.Position.Yaw;
            }
            // [0, 360)
            yaw = ((360 + (yaw % 360)) % 360);
            return yaw;
        }

        /// <summary>
        /// Lazily filled cache. Because a failed read returns "" rather than null, a failure is
        /// cached too, and the raw file is not read again.
        /// </summary>
        string _cameraSerialNo = null;
        
        /// <summary>
        /// The serial from the flight log wins. Only when the log has none is the left raw file
        /// opened, and that happens once.
        /// </summary>
        public string CameraSerialNo
        {
            get
            {
                if (LoggedImage?.CameraSerialNo != null)
                    return LoggedImage.CameraSerialNo;

                if (_cameraSerialNo == null)
                    _cameraSerialNo = GetSerialNoFromIIQ();

                return _cameraSerialNo;
            }
        }

        string _leftCameraSerialNo = null;
        string _rightCameraSerialNo = null;

        /// <summary>
        /// For two-file captures these read the left and right raw files separately. They use the
        /// same once-only caching as CameraSerialNo.
        /// </summary>
        public string LeftCameraSerialNo
        {

            get
            {
                if (_leftCameraSerialNo == null)
                    _leftCameraSerialNo = GetSerialNoFrom280IIQ();

                return _leftCameraSerialNo;
            }
        }

        public string RightCameraSerialNo
        {
            get
            {
                if (_rightCameraSerialNo == null)
                    _rightCameraSerialNo = GetSerialNoFrom280IIQ(false);

                return _rightCameraSerialNo;
            }
        }

        /// <summary>
        /// Each default acts as "not read yet": "" for strings, 0 for ISO and NaN for aperture and
        /// shutter speed. GetDataFromIIQ fills only the fields that still hold their default.
        /// </summary>
        string _lens = "";
        string _firmware = "";
        int _iso = 0;
        double _aperture = Double.NaN;
        double _shutterSpeed = Double.NaN;
        string _rotationInMetadata = "";
        string _rightRotationInMetadata = "";

        /// <summary>
        /// Opens the left raw file and returns its serial number. Every failure (no path, missing
        /// file, null image, exception) is logged and returns "".
        /// </summary>
        string GetSerialNoFromIIQ()
        {
            string serialNo = "";
            try
            {
                Logger.LogDebug($"ImageData: try getting camera serial number from IIQ for {NiceName}");

                string path = _projectManager.PathAnalyzer.PathToLeftRawFile(UniqueID);
                if (String.IsNullOrEmpty(path))
                {
                    Logger.LogWarning($"ImageData: failed getting camera serial number from IIQ for {NiceName}. path is null or empty");
                    return serialNo;
                }

                if (!File.Exists(path))
                {
                    Logger.LogWarning($"ImageData: failed getting camera serial number from IIQ for {NiceName}. {path} does not exist");
                    return serialNo;
                }
                IRawImage oneImage = ImageEngine.Contract.EntryPoint.CreateImage(path);

                if (oneImage != null)
                {
                    // For a compound image the system serial number is used instead of the single
                    // camera's serial.
                    if (_projectManager.PathAnalyzer.IsCompoundImage(UniqueID))
                    {
                        serialNo = oneImage.Metadata.SystemSerialNumber;
                    }
                    else
                    {
                        serialNo = oneImage.Metadata.CameraSerialNo;
                    }
                }
                else
                {
                    Logger.LogError($"ImageData: failed getting camera serial number from IIQ for {NiceName}.");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError($"ImageData: failed getting camera serial number from IIQ for {NiceName}. {ex.Message}");
            }

            return serialNo;
        }

        /// <summary>
        /// Like GetSerialNoFromIIQ, but it picks the left or right raw file and always reads
        /// CameraSerialNo, never the system serial.
        /// </summary>
        string GetSerialNoFrom280IIQ(bool left = true)
        {
            string serialNo = "";
            try
            {
                Logger.LogDebug($"ImageData: try getting camera serial number from IIQ for {NiceName}");

                string path = "";

                if (left)
                {
                    path = _projectManager.PathAnalyzer.PathToLeftRawFile(UniqueID);
                }
                else
                {
                    path = _projectManager.PathAnalyzer.PathToRightRawFile(UniqueID);
                }
                if (String.IsNullOrEmpty(path))
                {
                    Logger.LogWarning($"ImageData: failed getting camera serial number from IIQ for {NiceName}. path is null or empty");
                    return serialNo;
                }

                if (!File.Exists(path))
                {
                    Logger.LogWarning($"ImageData: failed getting camera serial number from IIQ for {NiceName}. {path} does not exist");
                    return serialNo;
                }
                IRawImage oneImage = ImageEngine.Contract.EntryPoint.CreateImage(path);

                if (oneImage != null)
                {
                    serialNo = oneImage.Metadata.CameraSerialNo;
                }
                else
                {
                    Logger.LogError($"ImageData: failed getting camera serial number from IIQ for {NiceName}.");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError($"ImageData: failed getting camera serial number from IIQ for {NiceName}. {ex.Message}");
            }

            return serialNo;
        }
        /// <summary>
        /// Lookup order: the stored value (Int32.MinValue means none), then the logged ISO
        /// (Int32.MinValue means none), then the raw file. It returns 0 if the file cannot be read.
        /// </summary>
        public int ISO
        {
            get
            {
                if (StoredIso != Int32.MinValue)
                {
                    return StoredIso;
                }

                if (LoggedImage?.ISO != Int32.MinValue)
                    return LoggedImage.ISO;

                // _iso stays 0 until a raw file read succeeds. A successful read also stores the
                // value, so later calls return from the first branch.
                if (_iso == 0)
                {
                    if (!GetDataFromIIQ())
                        return 0;

                    return _iso;
                }

                return _iso;
            }
        }

        /// <summary>
        /// Lookup order: the stored value when non-zero, then the logged aperture when it is a
        /// positive number, then the raw file. It returns NaN when the file cannot be read.
        /// </summary>
        public double Aperture
        {
            get
            {
                if (StoredAperture != 0)
                {
                    return StoredAperture;
                }
                if (LoggedImage != null)
                {
                    if (!double.IsNaN(LoggedImage.Aperture) && LoggedImage.Aperture > 0)
                        return LoggedImage.Aperture;
                }
                if (double.IsNaN(_aperture))
                {
                    if (!GetDataFromIIQ())
                        return Double.NaN;

                    return _aperture;
                }
                return _aperture;
            }
        }

        /// <summary>
        /// Same order as Aperture: the stored value, then a positive logged value, then the raw
        /// file, with NaN on failure. The value is the exposure time in seconds as computed in
        /// GetDataFromIIQ, for example 1/520.
        /// </summary>
        public double ShutterSpeed
        {
            get
            {
                if (StoredShutterSpeed != 0)
                {
                    return StoredShutterSpeed;
                }
                if (LoggedImage != null)
                {
                    if (!double.IsNaN(LoggedImage.ShutterSpeed) && LoggedImage.ShutterSpeed > 0)
                        return LoggedImage.ShutterSpeed;
                }
                if (double.IsNaN(_shutterSpeed))
                {
                    if (!GetDataFromIIQ())
                        return Double.NaN;

                    return _shutterSpeed;
                }
                return _shutterSpeed;
            }
        }

        /// <summary>
        /// No log source for the lens. If nothing is stored, one raw file read fills _lens, and a
        /// read failure returns "".
        /// </summary>
        public string Lens
        {
            get
            {
                if (StoredLensName != "")
                {
                    return StoredLensName;
                }

                if (String.IsNullOrEmpty(_lens))
                {
                    if (!GetDataFromIIQ())
                        return "";

                    return _lens;
                }

                return _lens;
            }
        }

        /// <summary>
        /// Same pattern as Lens. The stored text is the cleaned firmware string produced in
        /// GetDataFromIIQ.
        /// </summary>
        public string Firmware
        {
            get
            {
                if (StoredFirmwareVersion != "")
                {
                    return StoredFirmwareVersion;
                }

                if (String.IsNullOrEmpty(_firmware))
                {
                    if (!GetDataFromIIQ())
                        return "";

                    return _firmware;
                }

                return _firmware;
            }
        }

        /// <summary>
        /// Rotation text such as "90°" from the left raw file's orientation tag. It returns "" when
        /// it cannot be read.
        /// </summary>
        public string RotationInMetadata
        {
            get
            {
                if (StoredRotationInMetadata != "")
                {
                    return StoredRotationInMetadata;
                }

                if (String.IsNullOrEmpty(_rotationInMetadata))
                {
                    if (!GetDataFromIIQ())
                        return "";

                    return _rotationInMetadata;
                }

                return _rotationInMetadata;
            }
        }
        /// <summary>
        /// The raw file is consulted only for compound images. For single images the cached field
        /// is returned, and for them it is only ever set in the compound branch of GetDataFromIIQ,
        /// so it stays "".
        /// </summary>
        public string RightRotationInMetadata
        {
            get
            {
                if (IsCompoundImage)
                {
                    if (StoredRightRotationInMetadata != "")
                    {
                        return StoredRightRotationInMetadata;
                    }

                    if (String.IsNullOrEmpty(_rightRotationInMetadata))
                    {
                        if (!GetDataFromIIQ())
                            return "";

                        return _rightRotationInMetadata;
                    }
                }
                

                return _rightRotationInMetadata;
            }
        }
        
        /// <summary>
        /// Reads the left raw file once and fills every metadata field that still holds its
        /// default, copying each value into the stored record. Compound images also read the right
        /// file for its rotation. It returns false on any failure, and values already filled before
        /// that failure remain set.
        /// </summary>
        bool GetDataFromIIQ()
        {
            try
            {
                var path = _projectManager.PathAnalyzer.PathToLeftRawFile(UniqueID);
                if (String.IsNullOrEmpty(path))
                {
                    Logger.LogWarning($"ImageData: failed getting data from IIQ for {NiceName}. path is null or empty");
                    return false;
                }

                if (!File.Exists(path))
                {
                    Logger.LogWarning($"ImageData: failed getting data from IIQ for {NiceName}. {path} does not exist");
                    return false;
                }

                IRawImage oneImage = ImageEngine.Contract.EntryPoint.CreateImage(path);
                if (oneImage == null)
                {
                    Logger.LogWarning($"ImageData: failed getting data from IIQ for {NiceName}. IIQ file cannot open");
                    return false;
                }

                ImageMetadata metadata = oneImage.Metadata;

                // Each field is filled only if it still holds its default, so values already
                // obtained elsewhere are not overwritten.
                if (_iso == 0)
                {
                    _iso = metadata.Iso;
                    StoredIso = _iso;
                }

                if (_lens == "")
                {
                    _lens = metadata.Lens;
                    StoredLensName = _lens;
                }

                if (_firmware == "")
                {
                    string firmware = metadata.Firmware;
                    // Keeps the second comma-separated part of the firmware text, removes the
                    // "(FWR)" and "(FWP)" markers and trims whitespace.
                    _firmware = firmware.Split(',')[1].Replace("(FWR)", "").Replace("(FWP)", "").Trim();
                    StoredFirmwareVersion = _firmware;
                }

                if (double.IsNaN(_aperture))
                {
                    _aperture = metadata.Aperture;
                    StoredAperture = _aperture;
                }

                if (double.IsNaN(_shutterSpeed))
                {
                    // The metadata shutter value is used as a base-2 exponent and rounded up to
                    // the next multiple of 10. For example 9 gives 2^9 = 512, which becomes 520,
                    // so the stored speed is 1/520. An exact multiple such as 1000 stays 1000.
                    int intSpeed = (int)Math.Pow(2, metadata.ShutterSpeed);
                    intSpeed = (intSpeed % 10) != 0 ? intSpeed + (10 - intSpeed % 10) : intSpeed;

                    _shutterSpeed = 1.0 / intSpeed;
                    StoredShutterSpeed = _shutterSpeed;
                }

                // Orientations other than the four listed leave the string "", and that empty
                // value is still stored.
                if (_rotationInMetadata == "")
                {
                    switch (metadata.Orientation)
                    {
                        case RawRotationAngle.Rotation0:
                            _rotationInMetadata = "0°";
                            break;
                        case RawRotationAngle.Rotation90:
                            _rotationInMetadata = "90°";
                            break;
                        case RawRotationAngle.Rotation180:
                            _rotationInMetadata = "180°";
                            break;
                        case RawRotationAngle.Rotation270:
                            _rotationInMetadata = "270°";
                            break;
                    }
                    StoredRotationInMetadata = _rotationInMetadata;
                }

                // The right file is read only after the left values were cached and stored. So a
                // missing right file returns false but keeps the left-side results.
                if (this.IsCompoundImage)
                {
                    var rightImgPath = _projectManager.PathAnalyzer.PathToRightRawFile(UniqueID);
                    if (String.IsNullOrEmpty(rightImgPath))
                    {
                        Logger.LogWarning($"ImageData: failed getting data from IIQ for {NiceName}. path is null or empty");
                        return false;
                    }

                    if (!File.Exists(rightImgPath))
                    {
                        Logger.LogWarning($"ImageData: failed getting data from IIQ for {NiceName}. {rightImgPath} does not exist");
                        return false;
                    }

                    IRawImage oneRightImage = ImageEngine.Contract.EntryPoint.CreateImage(rightImgPath);
                    if (oneRightImage == null)
                    {
                        Logger.LogWarning($"ImageData: failed getting data from IIQ for {NiceName}. IIQ file cannot open");
                        return false;
                    }

                    switch (oneRightImage.Metadata.Orientation)
                    {
                        case RawRotationAngle.Rotation0:
                            _rightRotationInMetadata = "0°";
                            break;
                        case RawRotationAngle.Rotation90:
                            _rightRotationInMetadata = "90°";
                            break;
                        case RawRotationAngle.Rotation180:
                            _rightRotationInMetadata = "180°";
                            break;
                        case RawRotationAngle.Rotation270:
                            _rightRotationInMetadata = "270°";
                            break;
                    }
                    StoredRightRotationInMetadata = _rightRotationInMetadata;
                }
            }
            catch (Exception e)
            {
                Logger.LogError($"ImageData: failed getting data from IIQ for {NiceName}. {e.Message}");
                return false;
            }
            return true;
        }

        //Project Data
        public int StoredIso
        {
            // The Stored properties pass straight through to _data, the persisted record. The
            // metadata getters above check them first, and GetDataFromIIQ writes into them.
            get => _data.Iso;
            set => _data.Iso = value;
        }
        public double StoredAperture
        {
            get => _data.Aperture;
            set => _data.Aperture = value;
        }
        public double StoredShutterSpeed
        {
            get => _data.ShutterSpeed;
            set => _data.ShutterSpeed = value;
        }

        public string StoredLensName
        {
            get => _data.LensName;
            set => _data.LensName = value;
        }
        public string StoredFirmwareVersion
        {
            get => _data.FirmwareVersion;
            set => _data.FirmwareVersion = value;
        }
        public string StoredRotationInMetadata
        {
            get => _data.RotationInMetadata;
            set => _data.RotationInMetadata = value;
        }
        public string StoredRightRotationInMetadata
        {
            get => _data.RightRotationInMetadata;
            set => _data.RightRotationInMetadata = value;
        }

        private bool _thumbnailOnMap = false;
        /// <summary>
        /// All map-display flags are read and written under lock(this), so they can be updated from
        /// threads other than the UI thread.
        /// </summary>
        public bool ThumbnailOnMap
        {
            get { lock (this) return _thumbnailOnMap; }
            private set
            {
                // The change is detected inside the lock, and the notification is raised after it
                // is released, so handlers never run while the lock is held.
                bool changed = false;
                lock (this)
                {
                    if (_thumbnailOnMap != value)
                    {
                        changed = true;
                        _thumbnailOnMap = value;
                    }
                }
                if (changed)
                    NotifyOfPropertyChange(nameof(ThumbnailOnMap));
            }
        }

        /// <summary>
        /// These request and on-map flags change only through ManageDisplayTypeOnMap. None of them
        /// raises a notification.
        /// </summary>
        private bool _requestThumbnailOnMap = false;
        public bool RequestThumbnailOnMap
        {
            get { lock (this) return _requestThumbnailOnMap; }
            private set { lock (this) _requestThumbnailOnMap = value; }
        }

        private bool _polygonOnMap = false;
        public bool PolygonOnMap
        {
            get { lock (this) return _polygonOnMap; }
            private set { lock (this) _polygonOnMap = value; }
        }

        private bool _requestPolygonOnMap = false;
        public bool RequestPolygonOnMap
        {
            get { lock (this) return _requestPolygonOnMap; }
            private set { lock (this) _requestPolygonOnMap = value; }
        }

        private bool _markerOnMap = false;
        public bool MarkerOnMap
        {
            get { lock (this) return _markerOnMap; }
            private set { lock (this) _markerOnMap = value; }
        }

        private bool _requestMarkerOnMap = false;
        public bool RequestMarkerOnMap
        {
            get { lock (this) return _requestMarkerOnMap; }
            private set { lock (this) _requestMarkerOnMap = value; }
        }

        /// <summary>
        /// Inclusion in processing, saved in _data. The comparison and the write happen under the
        /// same lock, and the notifications are raised only when the value actually changed.
        /// </summary>
        public FlightItem.IncludedType IncludedState
        {
            get { lock (this) return _data.IncludedState; }
            set
            {
                bool changed = false;
                lock (this)
                {
                    changed = _data.IncludedState != value;
                    _data.IncludedState = value;
                }

                if (changed)
                {
                    // Duplicate images with an active DuplicateState (-1 or 1) also raise
                    // OnImageStateChanged, so duplicate handling can react to the manual change.
                    if (IsDuplicate && DuplicateState != 0)
                    {
                        OnImageStateChanged?.Invoke();
                    }
                    OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("IncludedState"));
                    _parent.ChildChanged();
                    NotifyOfPropertyChange("IncludedState");
                    // Marks the project for saving after the pass has been told about the change.
                    _projectManager.DirtyFlag = true;
                }
            }
        }

        /// <summary>
        /// The highlight belongs to the parent pass, so setting it from one image affects every
        /// image in that pass.
        /// </summary>
        public bool ParentIsHighlighted
        {
            get
            {
                return _parent.IsHighLighted;
            }
            set
            {
                _parent.IsHighLighted = value;
            }
        }

        /// <summary>
        /// Writes to _data and raises only OnImageDataChanged. It does not call
        /// NotifyOfPropertyChange, ChildChanged or DirtyFlag.
        /// </summary>
        public override bool IsInROI
        {
            get => _data.IsInROI;
            set
            {
                _data.IsInROI = value;
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("IsInROI"));
            }
        }

        /// <summary>
        /// Same pattern as IsInROI: only the event is raised.
        /// </summary>
        public override bool IsDuplicate
        {
            get => _data.IsDuplicate;
            set
            {
                _data.IsDuplicate = value;
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("IsDuplicate"));
            }
        }

        public override bool IsDuplicateInWorkingSet
        {
            get => _data.IsDuplicateInWorkingSet;
            set
            {
                _data.IsDuplicateInWorkingSet = value;
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("IsDuplicateInWorkingSet"));
            }
        }

        /// <summary>
        /// -1 excludes the image, and 0 or 1 include it. Any other value leaves IncludedState
        /// unchanged. The IncludedState setter raises its own events first, so listeners see
        /// "IncludedState" before "DuplicateState".
        /// </summary>
        public override int DuplicateState
        {
            get => _data.DuplicateState;
            set
            {
                _data.DuplicateState = value;

                switch (value)
                {
                    case -1: IncludedState = FlightItem.IncludedType.Excluded; break;
                    case 0: IncludedState = FlightItem.IncludedType.Included; break;// Image is not an active duplicate
                    case 1: IncludedState = FlightItem.IncludedType.Included; break; // Image is an active duplicate

                }

                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("DuplicateState"));
                NotifyOfPropertyChange("DuplicateState");
            }
        }

        /// <summary>
        /// Notes are saved in _data and the pass is notified, but DirtyFlag is not set here.
        /// </summary>
        public override string Notes
        {
            get => _data.Notes;
            set
            {
                _data.Notes = value;
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("Notes"));
                _parent.ChildChanged();
            }
        }

        /// <summary>
        /// Ignores duplicates, so each tag appears at most once. TagsAsText is notified as well
        /// because it is derived from the same list.
        /// </summary>
        public void AddTag(string tag)
        {
            if (!_data.Tags.Contains(tag))
            {
                _data.Tags.Add(tag);
                NotifyOfPropertyChange("Tags");
                NotifyOfPropertyChange("TagsAsText");
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("Tags"));
                _parent.ChildChanged();
                _projectManager.DirtyFlag = true;
            }
        }

        /// <summary>
        /// Nothing happens when the tag is absent, including no events and no dirty flag.
        /// </summary>
        public void RemoveTag(string tag)
        {
            if (_data.Tags.Contains(tag))
            {
                _data.Tags.Remove(tag);
                NotifyOfPropertyChange("Tags");
                NotifyOfPropertyChange("TagsAsText");
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("Tags"));
                _parent.ChildChanged();
                _projectManager.DirtyFlag = true;
            }
        }

        /// <summary>
        /// No events are raised when the list is already empty.
        /// </summary>
        public void ClearTags()
        {
            if (_data.Tags.Count > 0)
            {
                _data.Tags.Clear();
                NotifyOfPropertyChange("Tags");
                NotifyOfPropertyChange("TagsAsText");
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("Tags"));
                _parent.ChildChanged();
                _projectManager.DirtyFlag = true;
            }
        }

        /// <summary>
        /// Joins the tags with ", ", for example ["a","b"] gives "a, b". It returns "" for an empty
        /// list.
        /// </summary>
        public string TagsAsText
        {
            get
            {
                return String.Join(", ", _data.Tags);
            }
        }

        /// <summary>
        /// Replaces the whole list reference. Unlike the add, remove and clear methods, it does not
        /// notify TagsAsText or set DirtyFlag.
        /// </summary>
        public override List<string> Tags
        {
            get => _data.Tags;
            set
            {
                _data.Tags = value;
                NotifyOfPropertyChange("Tags");
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("Tags"));
                _parent.ChildChanged();
            }
        }

        // Problem Tags
        public void AddProblemTag(string tag)
        {
            // Problem tags follow the same add/remove rules as ordinary tags but are kept in a
            // separate stored list.
            if (!_data.ProblemTags.Contains(tag))
            {
                _data.ProblemTags.Add(tag);
                NotifyOfPropertyChange("ProblemTags");
                NotifyOfPropertyChange("ProblemTagsAsText");
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("ProblemTags"));
                _parent.ChildChanged();
                _projectManager.DirtyFlag = true;
            }
        }

        public void RemoveProblemTag(string tag)
        {
            if (_data.ProblemTags.Contains(tag))
            {
                _data.ProblemTags.Remove(tag);
                NotifyOfPropertyChange("ProblemTags");
                NotifyOfPropertyChange("ProblemTagsAsText");
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("ProblemTags"));
                _parent.ChildChanged();
                _projectManager.DirtyFlag = true;
            }
        }
        public string ProblemTagsAsText
        {
            get
            {
                return string.Join(", ", _data.ProblemTags);
            }
        }

        /// <summary>
        /// Plain pass-through, so assigning a new list raises no events.
        /// </summary>
        public List<string> ProblemTags
        {
            get => _data.ProblemTags;
            set => _data.ProblemTags = value;
        }

        /// <summary>
        /// Not stored in _data, so it is not saved with the project, unlike the footprint GSDs
        /// below.
        /// </summary>
        public double GsdFromCamera { get; set; }

        public double GsdFromFootprint
        {
            get => _data.GsdFromFootprint;
            set => _data.GsdFromFootprint = value;
        }

        public double RightImgGsdFromFootprint
        {
            get => _data.RightImgGsdFromFootprint;
            set => _data.RightImgGsdFromFootprint = value;
        }
        public double LeftImgGsdFromFootprint
        {
            get => _data.LeftImgGsdFromFootprint;
            set => _data.LeftImgGsdFromFootprint = value;
        }

        /// <summary>
        /// The footprint geometry is stored in _data with plain pass-throughs. There are separate
        /// left and right sets for compound images, and setting any of them raises no event.
        /// </summary>
        public FootprintEdges FootprintEdges
        {
            get => _data.FootprintEdges;
            set => _data.FootprintEdges = value;
        }

        public FootprintEdges RightImgFootprintEdges
        {
            get => _data.RightImgFootprintEdges;
            set => _data.RightImgFootprintEdges = value;
        }

        public FootprintEdges LeftImgFootprintEdges
        {
            get => _data.LeftImgFootprintEdges;
            set => _data.LeftImgFootprintEdges = value;
        }

        public List<GeoPoint> FootPrintCorners
        {
            get => _data.FootPrintCorners;
            set => _data.FootPrintCorners = value;
        }

        public GeoPoint FootprintCenter
        {
            get => _data.FootprintCenter;
            set => _data.FootprintCenter = value;
        }

        public List<GeoPoint> RightImgFootPrintCorners
        {
            get => _data.RightImgFootPrintCorners;
            set => _data.RightImgFootPrintCorners = value;
        }

        public GeoPoint RightImgFootprintCenter
        {
            get => _data.RightImgFootprintCenter;
            set => _data.RightImgFootprintCenter = value;
        }

        public List<GeoPoint> LeftImgFootprintCorners
        {
            get => _data.LeftImgFootPrintCorners;
            set => _data.LeftImgFootPrintCorners = value;
        }

        public GeoPoint LeftImgFootprintCenter
        {
            get => _data.LeftImgFootprintCenter;
            set => _data.LeftImgFootprintCenter = value;
        }
        public FootPrintCalculator.CaptureVector CaptureVector
        {
            get => _data.CaptureVector;
            set => _data.CaptureVector = value;
        }

        /// <summary>
        /// Overlap objects are not persisted. Forward and backward overlaps start out null, and the
        /// sidelaps are created in the constructor.
        /// </summary>
        public Overlap ForwardOverlap { get; set; }

        public Overlap BackwardOverlap { get; set; }

        public Sidelap RightSidelap { get; set; }

        public Sidelap LeftSidelap { get; set; }

        /// <summary>
        /// Marks a capture made of a left and a right raw file. It switches which raw files
        /// GetDataFromIIQ and RightRotationInMetadata read.
        /// </summary>
        public bool IsCompoundImage { get; set; }

        public Overlap LeftImgForwardOverlap { get; set; }

        public Overlap LeftImgBackwardOverlap { get; set; }

        public Overlap RightImgForwardOverlap { get; set; }

        public Overlap RightImgBackwardOverlap { get; set; }

        /// <summary>
        /// A missing overlap counts as approved. Only the four main overlaps are checked, not the
        /// left- or right-image ones.
        /// </summary>
        public bool AllOverlapsApproved
        {
            get
            {
                if (ForwardOverlap != null && ForwardOverlap.Approved == false)
                    return false;

                if (BackwardOverlap != null && BackwardOverlap.Approved == false)
                    return false;

                if (RightSidelap != null && RightSidelap.Approved == false)
                    return false;

                if (LeftSidelap != null && LeftSidelap.Approved == false)
                    return false;

                return true;
            }
        }

        public int MissionNo
        {
            get
            {
                return _missionNo;
            }
        }


        /// <summary>
        /// Moves an existing id to the end instead of duplicating it. For example, [Original, A, B]
        /// plus A gives [Original, B, A], and A becomes LastPreviewSetId, the active set.
        /// </summary>
        public void AddPreviewSetId(string setId, bool notify = true)
        {
            //Remove then Add so that if Added Id already existed ( worst to be moved in array->List)
            if (_data.PreviewSetIds.Contains(setId))
                _data.PreviewSetIds.Remove(setId);

            _data.PreviewSetIds.Add(setId);

            if (notify)
            {
                NotifyPreviewChange();
            }
            // DirtyFlag is set even when notify is false. The caller then has to call
            // NotifyPreviewChange itself.
            _projectManager.DirtyFlag = true;
        }

        /// <summary>
        /// Tells views, listeners and the pass that the active preview set may have changed.
        /// </summary>
        public void NotifyPreviewChange()
        {
            NotifyOfPropertyChange("LastPreviewSetId");
            OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("LastPreviewSetId"));
            OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewSetIdsCount"));
            _parent.ChildChanged();
        }

        public void RemovePreviewSetId(string setId)
        {
            if (_data.PreviewSetIds.Contains(setId))
            {
                var index = _data.PreviewSetIds.IndexOf(setId);
                // LastPreviewSetId is announced only if the removed id was the active one at the
                // end of the list. The count event is raised in every case.
                var isLastProfileValueSelected = _data.PreviewSetIds.Count - 1 == index;

                _data.PreviewSetIds.Remove(setId);
                _parent.ChildChanged();
                _projectManager.DirtyFlag = true;

                if (isLastProfileValueSelected)
                {
                    NotifyOfPropertyChange("LastPreviewSetId");
                    OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("LastPreviewSetId"));
                }

                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewSetIdsCount"));
            }
        }

        /// <summary>
        /// Activates an id only if it is already known. AddPreviewSetId then puts it at the end,
        /// notifies and marks the project dirty. Unknown ids are ignored.
        /// </summary>
        public void SetPreviewSetId(string setId)
        {
            if (_data.PreviewSetIds.Contains(setId))
            {
                _data.PreviewSetIds.Remove(setId);
                AddPreviewSetId(setId);
            }
        }

        public bool HasSetId(string setId)
        {
            return _data.PreviewSetIds.Contains(setId);
        }

        public int PreviewSetIdsCount
        {
            get
            {
                return _data.PreviewSetIds.Count();
            }
        }

        /// <summary>
        /// Returns "" when no preview sets exist.
        /// </summary>
        public string LastPreviewSetId
        {
            get
            {
                return _data.PreviewSetIds.LastOrDefault() ?? string.Empty;
            }
        }

        /// <summary>
        /// Stores the serialized configuration as given, without validating it. GetConvertConfig
        /// deserializes it later.
        /// </summary>
        public void SetConvertConfig(string convertConfig)
        {
            _data.SerializedConfigData = convertConfig;
            _parent.ChildChanged();
        }

        /// <summary>
        /// Returns the stored text when present, otherwise the serialized default from the
        /// provider.
        /// </summary>
        public string GetSerializedConvertConfig()
        {
            try
            {
                if (!string.IsNullOrEmpty(_data.SerializedConfigData))
                    return _data.SerializedConfigData;
                else
                    return DefaultConfig.Serialize();
            }
            catch (Exception ex)
            {
                Logger.LogError("ImageData: failed deserializing the convert config, will use the default. " + NiceName + "." + ex.Message);
                return DefaultConfig.Serialize();
            }
        }

        /// <summary>
        /// When nothing is stored, or the stored text fails to deserialize, the provider's default
        /// configuration is returned. A failure is logged.
        /// </summary>
        public ConvertConfig GetConvertConfig()
        {
            try
            {
                if (!string.IsNullOrEmpty(_data.SerializedConfigData))
                    return ConvertConfig.Deserialize(_data.SerializedConfigData);
                else
                    return DefaultConfig;
            }
            catch (Exception ex)
            {
                Logger.LogError("ImageData: failed deserializing the convert config, will use the default. " + NiceName + "." + ex.Message);
                return DefaultConfig;
            }
        }

        /// <summary>
        /// True when nothing is stored or when the stored text matches the default's serialization
        /// exactly, so a config equal to the default counts as default.
        /// </summary>
        public bool HasDefaultConvertConfig()
        {
            if (_data.SerializedConfigData == "" || DefaultConfig.Serialize() == _data.SerializedConfigData)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when this image holds the project's adjustments preview set id anywhere in its
        /// stack, not only as the active set.
        /// </summary>
        public bool IsColorAdjusted
        {
            get { return HasSetId(_projectManager.AdjustmentsPreviewSetId); }
        }

        /// <summary>
        /// True if either the preview-analysis or the proof-read set id is in the stack.
        /// </summary>
        public bool IsColorBalanced
        {
            get
            {
                return (HasSetId(_projectManager.PreviewAnalysisPreviewSetId) || HasSetId(_projectManager.ProofReadPreviewSetId));
            }
        }

        /// <summary>
        /// Raises only the event, so map listeners reload the thumbnail without changing
        /// RequestThumbnailToggle.
        /// </summary>
        public void RefreshThumbnail()
        {
            OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("RequestThumbnailToggle"));
        }

        /// <summary>
        /// Replacing the record swaps every stored property at once. The Key is stamped, then
        /// listeners and the pass are notified.
        /// </summary>
        public StoredImageData Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                // Links the record to this image's UniqueKey, which overwrites any key the
                // incoming record already had.
                _data.Key = UniqueKey;
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("Data"));
                _parent.ChildChanged();
            }
        }

        /// <summary>
        /// Reassigning the pass raises no events. Later ChildChanged calls go to the new parent.
        /// </summary>
        public CapturePointPass Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
            }
        }

        /// <summary>
        /// Not stored in _data. It starts true and is updated through the inherited Set helper
        /// before the event and the pass notification.
        /// </summary>
        public bool IsPositionOK
        {
            get => _isPositionOK;
            set
            {
                Set(ref _isPositionOK, value);
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("IsPositionOK"));
                _parent.ChildChanged();
            }
        }

        /// <summary>
        /// Stored, and notified to views, listeners and the pass, but DirtyFlag is not set.
        /// </summary>
        public bool IsRequiredPositionOK
        {
            get
            {
                return _data.IsRequiredPositionOK;
            }
            set
            {
                _data.IsRequiredPositionOK = value;
                NotifyOfPropertyChange(nameof(IsRequiredPositionOK));
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("IsRequiredPositionOK"));
                _parent.ChildChanged();
            }
        }

        /// <summary>
        /// Stored, notified everywhere, and the project is marked dirty.
        /// </summary>
        public bool IsPositionApproved
        {
            get
            {
                return _data.IsPositionApproved;
            }
            set
            {
                _data.IsPositionApproved = value;
                NotifyOfPropertyChange(nameof(IsPositionApproved));
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("IsPositionApproved"));
                _parent.ChildChanged();
                _projectManager.DirtyFlag = true;
            }
        }

        /// <summary>
        /// Writes the stored field named IsCheckImageApproved. true excludes the image and false
        /// includes it, through IncludedState and its own events.
        /// </summary>
        public bool IsCheckImageExcluded
        {
            get
            {
                return _data.IsCheckImageApproved;
            }
            set
            {
                _data.IsCheckImageApproved = value;

                if (value == true)
                {
                    IncludedState = FlightItem.IncludedType.Excluded;
                }
                else
                {
                    IncludedState = FlightItem.IncludedType.Included;
                }

                NotifyOfPropertyChange(nameof(IsCheckImageExcluded));
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("IsCheckImageExcluded"));
                _parent.ChildChanged();
                _projectManager.DirtyFlag = true;
            }
        }

        /// <summary>
        /// Plain stored value with no notifications.
        /// </summary>
        public CameraOrientation Rotation
        {
            get
            {
                return _data.Rotation;
            }
            set
            {
                _data.Rotation = value;
            }
        }

        /// <summary>
        /// Stored, notified everywhere, and the project is marked dirty.
        /// </summary>
        public bool IsProcessed
        {
            get
            {
                return _data.IsProcessed;
            }
            set
            {
                _data.IsProcessed = value;
                NotifyOfPropertyChange(() => IsProcessed);
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("IsProcessed"));
                _parent.ChildChanged();
                _projectManager.DirtyFlag = true;
            }
        }

        /// <summary>
        /// Stored. Only views are notified, not listeners or the pass.
        /// </summary>
        public List<Guid> ProcessJobIds
        {
            get
            {
                return _data.ProcessJobIds;
            }
            set
            {
                _data.ProcessJobIds = value;
                NotifyOfPropertyChange(() => ProcessJobIds);
            }
        }

        /// <summary>
        /// Stored flag, notified everywhere, and the project is marked dirty.
        /// </summary>
        public bool InvalidatePreview
        {
            get 
            { 
                return _data.InvalidatePreview;
            }
            set
            {
                _data.InvalidatePreview = value;
                NotifyOfPropertyChange(() => InvalidatePreview);
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("InvalidatePreview"));
                _parent.ChildChanged();
                _projectManager.DirtyFlag = true;
            }
        }

        /// <summary>
        /// Held in memory only. Replacing it does not dispose the previous bitmap.
        /// </summary>
        public Bitmap PreviewBitmap 
        { 
            get { return _previewBitmap; }
            set
            {
                _previewBitmap = value;
                NotifyOfPropertyChange(() => PreviewBitmap);
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewBitmap"));
            }
        }

        /// <summary>
        /// In-memory flag. Views and listeners are notified on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool RequestThumbnailToggle
        {
            get
            {
                return _requestThumbnailToggle;
            }
            set
            {
                _requestThumbnailToggle = value;
                NotifyOfPropertyChange(() => RequestThumbnailToggle);
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("RequestThumbnailToggle"));
            }
        }

        /// <summary>
        /// Asks the provider on every read, so each call may return a separate default
        /// configuration object.
        /// </summary>
        public ConvertConfig DefaultConfig
        {
            get
            {
                return _convertConfigProvider.GetDefaultConvertConfig();
            }
        }
        #region Optimize Thumbnail Display

        /// <summary>
        /// The thumbnail colour-balancing state below is held only in memory and is not saved with
        /// the project. ThumbnailAdjustments is the exception, since it lives in _data.
        /// </summary>
        private bool _requestThumbnailToggle;
        private ConvertConfigProvider _convertConfigProvider;
        private bool _isThumbnailColorbalancingSet = false;
        /// <summary>
        /// The gains start at 1, and the intensity and deviation start at 0.
        /// </summary>
        private double _thumbnailGain = 1;
        private double _thumbnailLineCorrectionGain = 1;
        private double _thumbnailAverageIntensity = 0;
        private double _thumbnailExposureDeviation = 0;
        /// <summary>
        /// Each coefficient array has three elements, all zero by default. The setters replace the
        /// array reference and do not copy it.
        /// </summary>
        private double[] _thumbnailCoefficientsX = new double[3];
        private double[] _thumbnailCoefficientsY = new double[3];
        /// <summary>
        /// Exposed only through a getter, so callers change the contents of this list in place.
        /// </summary>
        private List<ThumbnailAdjustments> _thumbnailAdjustmentsList = new List<ThumbnailAdjustments>();
        public bool IsThumbnailColorbalancingSet
        {
            get
            {
                return _isThumbnailColorbalancingSet;
            }
            set
            {
                _isThumbnailColorbalancingSet = value;
                NotifyOfPropertyChange(() => IsThumbnailColorbalancingSet);
            }
        }

        public double ThumbnailGain
        {
            get
            {
                return _thumbnailGain;
            }
            set
            {
                this._thumbnailGain = value;
                NotifyOfPropertyChange(() => ThumbnailGain);
            }
        }

        public double ThumbnailLineCorrectionGain
        {
            get
            {
                return _thumbnailLineCorrectionGain;
            }
            set
            {
                this._thumbnailLineCorrectionGain = value;
                NotifyOfPropertyChange(() => ThumbnailLineCorrectionGain);
            }
        }

        public double ThumbnailAverageIntensity
        {
            get
            {
                return _thumbnailAverageIntensity;
            }
            set
            {
                this._thumbnailAverageIntensity = value;
                NotifyOfPropertyChange(() => ThumbnailAverageIntensity);
            }
        }

        public double ThumbnailExposureDeviation
        {
            get
            {
                return _thumbnailExposureDeviation;
            }
            set
            {
                this._thumbnailExposureDeviation = value;
                NotifyOfPropertyChange(() => ThumbnailExposureDeviation);
            }
        }

        public double[] ThumbnailCoefficientsX
        {
            get
            {
                return _thumbnailCoefficientsX;
            }
            set
            {
                this._thumbnailCoefficientsX = value;
                NotifyOfPropertyChange(() => ThumbnailCoefficientsX);
            }
        }
        public double[] ThumbnailCoefficientsY
        {
            get
            {
                return _thumbnailCoefficientsY;
            }
            set
            {
                this._thumbnailCoefficientsY = value;
                NotifyOfPropertyChange(() => ThumbnailCoefficientsY);
            }
        }

        public List<ThumbnailAdjustments> ThumbnailAdjustmentsList
        {
            get
            {
                return _thumbnailAdjustmentsList;
            }
        }

        /// <summary>
        /// Stored in _data, and notified to views and listeners, but the pass is not notified and
        /// DirtyFlag is not set.
        /// </summary>
        public ThumbnailAdjustments ThumbnailAdjustments
        {
            get
            {
                return _data.ThumbnailAdjustments;
            }
            set
            {
                _data.ThumbnailAdjustments = value;
                NotifyOfPropertyChange(() => ThumbnailAdjustments);
                OnImageDataChanged?.Invoke(this, new PropertyChangedEventArgs("ThumbnailAdjustments"));
            }
        }

        /// <summary>
        /// Plain in-memory values with no notifications and no persistence.
        /// </summary>
        public float CorrectedGainLeft { get; set; }
        public float CorrectedGainRight { get; set; }

        #endregion

        private Bitmap _previewBitmap;
        private bool _isPositionOK = true;

        /// <summary>
        /// Its Data value chooses between low- and high-resolution previews in GetPreviewPath. true
        /// means high resolution.
        /// </summary>
        private readonly DataEvent<bool> _thumbnailResolutionEvent;
    }
}
