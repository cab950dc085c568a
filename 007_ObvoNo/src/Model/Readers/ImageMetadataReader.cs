using System.Diagnostics;
using System.IO;
using ImageEngine.Contract;
using EngineUtils;
using P1.ImageSdk;
using VelvaTo.FlightManagement.Helpers;
using DalveRix.Logging;
using ObvoNo.Model.ImageLog;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using DalveRix;
using VelvaTo.CameraSystem;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.ProjectLog;

namespace ObvoNo.Model.Readers
{
    /// <summary>
    /// Reads metadata from IIQ files and creates ImageLogEntries from thes IIQ files.
    /// </summary>

    public class ImageMetadataReader
    {
        private P1WindowsFoundation.ProjectLog.ProjectLog? _projectLog;

        /// <summary>
        /// Every project log entry this class writes uses this source name. The report at the end
        /// of the IGI method uses "Time&amp;Place" and "Images" instead.
        /// </summary>
        private const string _projectSrc = "ImageMetadataReader";

        private DateTimeExtensions.TimestampSource _timestampSource;
        private bool _debugBypassIgiImages;

        public List<TimestampedImageLogEntry> ImageLogEntries = new();
        private object _lockImageSdk = new object();

        public List<CaptureInfo> AllCaptures { get; private set; }

        public List<string> ImageList = new List<string>();
        private const char PathSeparator = '|';

        /// <summary>
        /// This equals DateTime.MinValue, the value an unset GPS timestamp has.
        /// </summary>
        private DateTime kInitialTimestamp = new DateTime(1, 1, 1);


        /// <summary>
        /// The depth counts levels below each top folder. With 5, subfolders are passed 4, and
        /// recursion continues until the depth reaches -1, so five levels below the top folder are
        /// scanned.
        /// </summary>
        List<string> GetIIQFilePaths(List<string> folderPath, int maxFolderDepth = 5)
        {
            List<string> filePaths = new List<string>();

            foreach (var folder in folderPath)
            {
                if (!Directory.Exists(folder))
                {
                    Logger.LogInformation($"Invalid folder path: {folder}");
                    continue;
                }
                //start by finding any .IIQ files directly in the specified folder
                try
                {
                    var files = Directory.GetFiles(folder);
                    // ToUpper makes the extension test case-insensitive, so ".iiq" and ".IIQ" both
                    // match.
                    filePaths.AddRange(files.Where(file => Path.GetExtension(file).ToUpper() == ".IIQ").ToList());

                    //recursively find all sub-folders and add their images if we haven't found
                    //all the max number of levels
                    var subDirs = Directory.GetDirectories(folder);
                    if (subDirs.Length != 0)
                    {
                        foreach (var subDir in subDirs)
                        {
                            // An exception thrown inside the traversal ends at the catch below.
                            // The rest of that top folder is then skipped, but files already added
                            // are kept.
                            TraverseSubFolders(subDir, filePaths, maxFolderDepth - 1);
                        }
                    }

                    //if we haven't found any IIQ files after going through all the subfolders
                    if (filePaths.Count == 0)
                        Logger.LogInformation("No IIQs found!");
                }
                catch (Exception ex)
                {
                    Logger.LogInformation($"General error processing folder: {folder} - {ex.Message}");
                }
            }
            // Black reference files are removed after all folders have been scanned. The log line
            // reports how many were found, kept and excluded.
            var (results, blackFilePaths) = FilterBlackReferenceFiles(filePaths);
            Logger.LogInformation($"Of the {filePaths.Count} found, GetIIQFilePaths returned {results.Count} having excluded {blackFilePaths.Count} ");
            return results;
        }

        /// <summary>
        /// "Matching" here means kept. Any file whose name starts with "Black_ref", in any letter
        /// case, is returned in the second list instead.
        /// </summary>
        public static (List<string> matchingFiles, List<string> nonMatchingFiles) FilterBlackReferenceFiles(List<string> filePaths)
        {
            List<string> matchingFiles = new List<string>();
            List<string> nonMatchingFiles = new List<string>();

            foreach (var path in filePaths)
            {
                var fileName = Path.GetFileName(path);
                if (!fileName.StartsWith("Black_ref", StringComparison.OrdinalIgnoreCase))
                {
                    matchingFiles.Add(path);
                }
                else
                {
                    nonMatchingFiles.Add(path);
                }
            }

            return (matchingFiles, nonMatchingFiles);
        }

        /// <summary>
        /// Sub-folders are visited before the folder's own files, so deeper images appear earlier
        /// in the list. Only UnauthorizedAccessException from listing sub-folders is caught here.
        /// Errors from GetFiles reach the caller.
        /// </summary>
        void TraverseSubFolders(string folderPath, List<string> filePaths, int depth = 0)
        {
            // A depth of 0 is still scanned. Only negative depths stop the recursion.
            if (depth < 0)
                return;// we have done enough levels...
                       //first get the sub-sub folders

            try
            {
                foreach (var subDir in Directory.GetDirectories(folderPath))
                {
                    TraverseSubFolders(subDir, filePaths, depth - 1);
                }
            }
            catch (UnauthorizedAccessException ex) //this has never been seen but added as protection
            {
                Logger.LogInformation($"Permission error accessing folder: {folderPath} - {ex.Message}");
            }

            //then find .IIQ files in the sub folder
            foreach (var file in Directory.GetFiles(folderPath))
            {
                if (Path.GetExtension(file).ToUpper() == ".IIQ")
                {
                    filePaths.Add(file);
                }
            }
        }

        /// <summary>
        /// Reads the IIQ files in the folders and creates ImageLogEntries. 
        /// </summary>
        /// <param name="folderPaths">the folders to search for IIQ files in</param>
        public void ReadIIQMetadata(
            List<string> folderPaths,
            IProgressBarJobGroup jobGroup,
            CameraSystemConfiguration cameraSystemConfiguration,
            ProjectLog? projectLog)
        {
            _projectLog = projectLog;


            // An empty folder list leaves ImageLogEntries, ImageList and AllCaptures as they were.
            if (folderPaths.Count() == 0)
            {
                Logger.LogInformation("Folder path is useless!");
                return;
            }

            List<string> filePaths = GetIIQFilePaths(folderPaths, 5);

            // ImageList holds every non-black-reference path found, including images whose
            // metadata later fails to load.
            ImageList = filePaths;


            IProgressBar progressBar = jobGroup.AddJob("Read IIQ files");

            int localTotal = filePaths.Count();
            progressBar.SetMax(localTotal);


            // We keep a record of captureinformation accordong to the order
            // in which it is available
            List<CaptureInfo> allCaptures = new();
            //  capture info per SerialN. This we use for sorting purposes
            Dictionary<string, List<CaptureInfo>> captureDictionary = new Dictionary<string, List<CaptureInfo>>();

            // Used for multihaed cameras
            Dictionary<string, string> pairedCamerasMap = new Dictionary<string, string>();
            Dictionary<string, string> cameraToSystemMap = new();
            Dictionary<string, List<string>> systemToCameraMap = new();


            //Loop through all the found IIQ files and extract meta data from the image

            int nImagesRead = 0;
            bool isFirstImage = true;

            foreach (var serialPath in filePaths)
            {
                ImageMetadata metaData = new ImageMetadata();
                // Get metadata from the IIQ using GARTARO microengine
                try
                {
                    // The counter moves before the read, so failed images still advance the
                    // progress bar and the total always reaches localTotal.
                    Interlocked.Increment(ref nImagesRead);
                    progressBar.SetTextAndProgress($"Read {nImagesRead} of {localTotal} IIQ files", nImagesRead);
                    // The metadata reader doesn't seem to be able to handle generating metadata for multiple
                    // images simultaneously. We have to call CreateImage and Dispose the returned image to 
                    // ensure the next image's metadata can be succesfully read.
                    lock (_lockImageSdk)
                    {
                        // A continue inside the lock still releases it, because the lock statement
                        // always exits through a finally.
                        IRawImage rawImage = EntryPoint.CreateImage(serialPath);
                        if (rawImage != null)
                        {
                            metaData = rawImage.Metadata;
                            rawImage.Dispose();
                        }
                        else
                        {
                            _projectLog?.Add(LogEntry.Warning(_projectSrc, $"Could not load metadata from image {serialPath}"));

                            Logger.LogWarning($"Could not load metadata from image {serialPath}");
                            continue;
                        }
                    }
                }
                catch (Exception exp)
                {
                    _projectLog?.Add(LogEntry.Error(_projectSrc, $"Could not get metadata from image {serialPath}", exp.Message));

                    Logger.LogError($"Could not get metadata for {serialPath}. {exp.Message}");
                    continue;  // go to the next image, we couldnt extract the metadata for this image
                }

                // The timestamp source is picked from the first image that loads and is then
                // applied to every later image, even if a later image has a different set of
                // timestamps.
                if (isFirstImage)
                {
                    isFirstImage = false;

                    _timestampSource = DateTimeExtensions.GetValidTimestampSource(metaData);

                    Logger.LogInformation(_timestampSource.GetTimestampSourceStatus());
                }




                DateTime timestamp = metaData.GetDateTimeFromTimestampSource(_timestampSource);

                // Only the seconds of the week go into the CaptureInfo. The week count is ignored
                // here.
                DateTimeExtensions.GpsWeeksAndSeconds(timestamp, out uint gwOut, out double gwsOut);


                // The fourth argument, -1, marks that the line number is unknown until EO data is
                // loaded.
                CaptureInfo captureInfo = new("",
                    metaData.GpsEventId,
                    (int)metaData.CaptureNumber,
                    -1, //line IG### get updated with imagenr from the image name when we load the IGI eo data
                    metaData.CameraSerialNo,
                    gpsWeekSeconds: gwsOut,
                    timestamp,
                    metaData.Latitude,
                    metaData.Longitude,
                    metaData.Altitude,
                    metaData.Pitch,
                    metaData.Roll,
                    metaData.Yaw
                    )
                {
                    ImageCollectionIndex = 1,
                    SensorUnitNumber = metaData.SensorUnitNumber,
                    DualHeadCameraSide = GetDualHeadCameraSide(metaData.SensorUnitNumber)
                };
                _projectLog?.Add(LogEntry.Information(_projectSrc, $"Image {Path.GetFileName(serialPath)}: SensorUnit: {metaData.SensorUnitNumber} Dual Head Side: {captureInfo.DualHeadCameraSide}", metaData.CameraSerialNo));


                //We need to store the results of sorting the captures so we can later look it up to
                //determine if the capture(s) exist in the SBET EO file, and also be able to handle multi-head captures


                allCaptures.Add(captureInfo);

                string serialNumber = metaData.CameraSerialNo;
                // The first time a head serial is seen it is registered in all three maps. Because
                // of this guard, cameraToSystemMap.Add can never see a duplicate key.
                if (!captureDictionary.ContainsKey(metaData.CameraSerialNo))
                {
                    captureDictionary[metaData.CameraSerialNo] = new List<CaptureInfo>();
                    cameraToSystemMap.Add(metaData.CameraSerialNo, metaData.SystemSerialNumber);
                    if (!systemToCameraMap.ContainsKey(metaData.SystemSerialNumber)) systemToCameraMap[metaData.SystemSerialNumber] = new List<string>();
                    systemToCameraMap[metaData.SystemSerialNumber]
                        .Add(metaData.CameraSerialNo);

                }
                captureDictionary[metaData.CameraSerialNo].Add(captureInfo);


                // A sensor unit number above 0 marks one head of a multi-head camera.
                if (metaData.SensorUnitNumber > 0)
                {
                    // This is a significantly complicated solution, but none of it is true right now
                    //(dual head camera aren't yet supported on the sdk level) 
                    //AND
                    //we might find a less complicated way to determine which CaptureInfo is realted toanother

                    // We need to know which captures are related to others, we store this as a
                    // map from the cameraSerial of one of a dual-head cameras to the cameraSerial of the other
                    // Ordering is interesting, but if we generate a map from both to both then we can do a 
                    // lookup meaning we dont need to care which is master or slave, as long as we can assume
                    // each relationship between two cameras is unique

                    // add whether this capture is part of a dual head camera here, but we need to get
                    // the list of results so we can lookup subsequently
                    if (!pairedCamerasMap.ContainsKey(metaData.CameraSerialNo))
                    {
                        pairedCamerasMap.Add(metaData.CameraSerialNo, "");
                        _projectLog?.Add(LogEntry.Information(_projectSrc, $"Multi-headed camera detected", metaData.CameraSerialNo));
                    }

                    // We use the system serial number for comparisons

                    // attempt to add a correpsonding SensorUnit from the serials with the same
                    // system, excluding the current in the event this is the first

                    if (systemToCameraMap.TryGetValue(metaData.SystemSerialNumber, out var css))
                    {
                        if (css.Any())
                        {

                            // The system's serial list is in first-seen order. SkipWhile skips
                            // only leading entries equal to the current serial. For example, with
                            // [A, B], A finds B, and B finds A because A does not match B. With
                            // only one serial seen so far, the result is null and pairing waits
                            // for the other head.
                            var other = css.SkipWhile(cs => cs == metaData.CameraSerialNo).FirstOrDefault();

                            if (other != null)
                            {
                                pairedCamerasMap[metaData.CameraSerialNo] = other;

                                pairedCamerasMap[other] = metaData.CameraSerialNo;

                                _projectLog?.Add(LogEntry.Information(_projectSrc, $"Multi-headed camera paired", metaData.CameraSerialNo + " - " + other));

                            }
                        }
                    }


                    // usually we use the camera SerialNumber to identify which camera was used, but in
                    // multihead cameras this is not good as the same camera has multiple serial numbers
                    serialNumber = metaData.SystemSerialNumber;

                    _projectLog?.Add(LogEntry.Information(_projectSrc, $"System Serial No found " + serialNumber, "Camera: " + metaData.CameraSerialNo + "\r\nSystem" + metaData.SystemSerialNumber));

                }

                // Get the camera configuration from an IIQ file and the paths of associated IIQ files.
                CreateHwCameraConfigurationFromIIQ(metaData, metaData.SensorUnitNumber != 0, out CameraConfiguration cameraConfiguration);
                if (cameraConfiguration.HwCameraConfiguration != null)
                {
                    // A matching camera in the system configuration overrides the placeholder ID,
                    // name, colour, position and angles. Without a match, the defaults from
                    // CreateHwCameraConfigurationFromIIQ stay in place.
                    if ((cameraSystemConfiguration != null) &&
                        cameraSystemConfiguration.Cameras.Any(c => c.HwCameraSerial == serialNumber))
                    {
                        var systemConfigCamera = cameraSystemConfiguration.Cameras.FirstOrDefault(c => c.HwCameraSerial == serialNumber);
                        cameraConfiguration.Id = systemConfigCamera.Id;
                        cameraConfiguration.Name = systemConfigCamera.Name;
                        cameraConfiguration.ColorType = systemConfigCamera.ColorType;
                        cameraConfiguration.Position = systemConfigCamera.Position;
                        cameraConfiguration.Orientation = systemConfigCamera.Orientation;
                        cameraConfiguration.Pitch = systemConfigCamera.Pitch;
                        cameraConfiguration.Yaw = systemConfigCamera.Yaw;
                        cameraConfiguration.Roll = systemConfigCamera.Roll;

                    }

                    // The image ID comes from the capture number, while the event ID comes from
                    // the GPS event. Line and in-line numbers are left at 0 in this path.
                    ImageLogEntry imageLogEntry = new()
                    {
                        ImageID = (int)metaData.CaptureNumber,
                        NumInLine = 0,
                        LineNum = 0,
                        EventId = (int)metaData.GpsEventId,
                        RawFilePath = serialPath,
                        CameraModel = metaData.Model,
                        CameraSerialNo = serialNumber,
                        Aperture = metaData.Aperture,
                        ISO = metaData.Iso,
                        ShutterSpeed = GetShutter(metaData.ShutterSpeed),
                        State = "Good",
                        Position = new Position()
                        {
                            Latitude = metaData.Latitude,
                            Longitude = metaData.Longitude,
                            Altitude = metaData.Altitude,
                            Pitch = metaData.Pitch,
                            Roll = metaData.Roll,
                            Yaw = metaData.Yaw,
                        },

                        Time = new BasicLogLineParser.Time()
                        {
                            Day = metaData.GpsTimeStampUTC.Day,
                            Month = metaData.GpsTimeStampUTC.Month,
                            Year = metaData.GpsTimeStampUTC.Year,
                            GPSHours = Convert.ToByte(metaData.GpsTimeStampUTC.Hour),
                            GPSMinutes = Convert.ToByte(metaData.GpsTimeStampUTC.Minute),
                            GPSSeconds = Convert.ToDouble(metaData.GpsTimeStampUTC.Second),
                            GPSWeekSeconds = Convert.ToDouble(CalculateGPSWeekSeconds(metaData.GpsTimeStampUTC)),
                            GpsWeeks = CalculateGpsWeeks(metaData.GpsTimeStampUTC),
                        },

                        CameraConfiguration = cameraConfiguration
                    };

                    var logEntry = new TimestampedImageLogEntry()
                    {
                        TimeString = metaData.GpsTimeStampUTC.ToString("HH:mm:ss.fff"),

                        ImageLogEntry = imageLogEntry,
                    };
                    // This link is what HandlePairedCaptures and GenerateCameraIDs later read and
                    // change. The same object is also in ImageLogEntries, so those changes show up
                    // there.
                    captureInfo.LogEntry = logEntry;


                    ImageLogEntries.Add(logEntry);

                    string desc = $"IIQ: {imageLogEntry.ImageID}\r\n" +
                                  $"SerialNo: {imageLogEntry.CameraSerialNo}\r\n" +
                                  $"Date: {imageLogEntry.Time.ShortDateAndTime()}\r\n";

                    _projectLog?.Add(LogEntry.Information(_projectSrc, "IIQ " + imageLogEntry.RawFilePath, desc));

                }
            }


            //Reorder list of captures
            allCaptures = allCaptures.OrderBy(c => c.EventId).ToList();

            // Pairing must happen before ID and name assignment, because it nulls the right-hand
            // LogEntry and GenerateCameraIDs then skips that capture.
            HandlePairedCaptures(pairedCamerasMap, captureDictionary, _projectLog);

            // IDs are generated only when there is no system configuration, or it lists no
            // cameras. Otherwise the configured IDs set above are kept.
            if (cameraSystemConfiguration == null || (cameraSystemConfiguration.Cameras.Count == 0))
            {
                GenerateCameraIDs(captureDictionary, systemToCameraMap);
            }




            AssignCameraNames(captureDictionary);

            progressBar.Close();

            // AllCaptures is replaced only at the end, so it still holds the previous run's list
            // until this method finishes.
            AllCaptures = allCaptures;
        }

        public void UpdateIgiCaptureInfosWithMetadata(
            List<CaptureInfo> captureInfos,
            List<string> imageFolderPaths,
            IProgressBarJobGroup? jobGroup,
            CameraSystemConfiguration? cameraSystemConfiguration,
            ProjectLog? projectLog)

        {

            _projectLog = projectLog;


            // When the bypass is set, nothing is read and AllCaptures keeps its previous value.
            if (_debugBypassIgiImages)
                return;

            if (imageFolderPaths.Count() == 0)
            {
                Logger.LogInformation("Folder path is useless!");
                return;
            }

            // Unlike ReadIIQMetadata, this clears the earlier entries, so its results replace
            // previous ones rather than being added to them.
            ImageLogEntries.Clear();
            List<string> filePaths = GetIIQFilePaths(imageFolderPaths, 5);

            ImageList = filePaths;

            IProgressBar progressBar = jobGroup.AddJob("Read IIQ files");

            int localTotal = filePaths.Count();
            progressBar.SetMax(localTotal);


            // We keep a record of captureinformation accordong to the order
            // in which it is available
            List<CaptureInfo> allCaptures = new();
            //  capture info per SerialN. This we use for sorting purposes
            Dictionary<string, List<CaptureInfo>> captureDictionary = new Dictionary<string, List<CaptureInfo>>();

            // Used for multihaed cameras
            Dictionary<string, string> pairedCamerasMap = new Dictionary<string, string>();
            Dictionary<string, string> cameraToSystemMap = new();
            Dictionary<string, List<string>> systemToCameraMap = new();

            Dictionary<string, string> imageNameToImagePath = new(localTotal);
            Dictionary<string, ImageMetadataStatus> imageNameToStatus = new(localTotal);
            // We create a dicitory of all the IMAGES with their status.

            foreach (var image in filePaths)
            {
                string imageName = Path.GetFileNameWithoutExtension(image);

                // If the same file name exists in several folders, only the first path found is
                // recorded.
                if (!imageNameToImagePath.ContainsKey(imageName))
                {
                    imageNameToImagePath.Add(imageName, image);
                    imageNameToStatus.Add(imageName, ImageMetadataStatus.ImageUnused);
                }
            }


            //Loop through all the found IIQ files and extract meta data from the image
            int nImagesRead = 0;

            List<CameraOrientationType> uniqueTypes = new List<CameraOrientationType>();

            foreach (var imagePath in filePaths)
            {
                string fileNameAsRawEventId = Path.GetFileNameWithoutExtension(imagePath);



                // A file matches the first capture whose raw event ID appears anywhere in the file
                // name. That is a substring test, not an equality test.
                CaptureInfo captureInfo = captureInfos.FirstOrDefault(c => fileNameAsRawEventId.Contains(c.IgiRawEventId));
                if (captureInfo != null)
                {
                    // Get metadata from the IIQ using GARTARO microengine

                    Interlocked.Increment(ref nImagesRead);
                    progressBar.SetTextAndProgress($"Read {nImagesRead} of {localTotal} IIQ files", nImagesRead);

                    ImageMetadata metaData = new();


                    lock (_lockImageSdk)
                    {
                        IRawImage rawImage = EntryPoint.CreateImage(imagePath);
                        if (rawImage != null)
                        {
                            metaData = rawImage.Metadata;
                            rawImage.Dispose();
                        }
                        else
                        {
                            // The status dictionary is written with IgiRawEventId as the key. That
                            // only updates the file's own entry when the ID equals the file name;
                            // otherwise a new key is added.
                            imageNameToStatus[captureInfo.IgiRawEventId] = ImageMetadataStatus.MetadataInacessible;
                            Logger.LogWarning("Could not load metadata from image " + captureInfo.IgiRawEventId);
                            continue;
                        }
                    }

                    // Note:
                    // SOME of the columns from the features in the SBET eo will not get captured from the image
                    // Those exceptions are sensorUnitNumber, device etc

                    CaptureInfo newInfo = new CaptureInfo(captureInfo);
                    newInfo.FieldStatuses.Add(new CaptureFieldStatus()
                    { FieldName = "Latitude", FieldRelevance = FieldRelevance.Essential, SourceEntity = SourceEntity.IgiEoLog });

                    newInfo.Aperture = metaData.Aperture;
                    newInfo.CameraConfigColorType = metaData.ColorType;
                    newInfo.CameraModel = metaData.Model;
                    // For multi-head cameras the system serial identifies the camera, so both
                    // heads report the same serial.
                    newInfo.CameraSerialNo = metaData.SensorUnitNumber > 0 ? metaData.SystemSerialNumber : metaData.CameraSerialNo;
                    newInfo.ISO = metaData.Iso;
                    newInfo.SensorHeightMm = metaData.SensorHeightMm;
                    newInfo.SensorWidthMm = metaData.SensorWidthMm;
                    newInfo.SensorPixelSizeUm = metaData.PixelSizeUm;
                    newInfo.SensorPixelsHeight = metaData.ImageActiveHeight;
                    newInfo.SensorPixelsWidth = metaData.ImageActiveWidth;
                    newInfo.ShutterSpeed = GetShutter(metaData.ShutterSpeed);
                    newInfo.ImageCollectionIndex = 1L;
                    newInfo.SensorUnitNumber = metaData.SensorUnitNumber;
                    newInfo.FieldStatuses.Add(new CaptureFieldStatus()
                    { FieldName = "SensorUnitNumber", FieldRelevance = FieldRelevance.Essential, SourceEntity = SourceEntity.ImageMeta });

                    newInfo.DualHeadCameraSide = GetDualHeadCameraSide(newInfo.SensorUnitNumber);

                    _projectLog?.Add(LogEntry.Information(_projectSrc, $"Image {Path.GetFileName(imagePath)}: SensorUnit: {metaData.SensorUnitNumber} Dual Head Side: {newInfo.DualHeadCameraSide}", metaData.CameraSerialNo));

                    //We need to store the results of sorting the captures so we can later look it up to
                    //determine if the capture(s) exist in the SBET EO file, and also be able to handle multi-head captures
                    allCaptures.Add(newInfo);

                    string serialNumber = metaData.CameraSerialNo;
                    if (!captureDictionary.ContainsKey(metaData.CameraSerialNo))
                    {
                        captureDictionary[metaData.CameraSerialNo] = new List<CaptureInfo>();
                        cameraToSystemMap.Add(metaData.CameraSerialNo, metaData.SystemSerialNumber);
                        if (!systemToCameraMap.ContainsKey(metaData.SystemSerialNumber)) systemToCameraMap[metaData.SystemSerialNumber] = new List<string>();
                        systemToCameraMap[metaData.SystemSerialNumber]
                            .Add(metaData.CameraSerialNo);

                    }
                    captureDictionary[metaData.CameraSerialNo].Add(newInfo);

                    if (metaData.SensorUnitNumber > 0)
                    {
                        // This is a significantly complicated solution, but none of it is true right now
                        //(dual head camera aren't yet supported on the sdk level) 
                        //AND
                        //we might find a less complicated way to determine which CaptureInfo is realted toanother

                        // We need to know which captures are related to others, we store this as a
                        // map from the cameraSerial of one of a dual-head cameras to the cameraSerial of the other
                        // Ordering is interesting, but if we generate a map from both to both then we can do a 
                        // lookup meaning we dont need to care which is master or slave, as long as we can assume
                        // each relationship between two cameras is unique

                        // add whether this capture is part of a dual head camera here, but we need to get
                        // the list of results so we can lookup subsequently
                        if (!pairedCamerasMap.ContainsKey(metaData.CameraSerialNo))
                        {
                            pairedCamerasMap.Add(metaData.CameraSerialNo, "");
                            _projectLog?.Add(LogEntry.Information(_projectSrc, $"Multi-headed camera detected", metaData.CameraSerialNo));
                        }

                        // We use the system serial number for comparisons

                        // attempt to add a correpsonding SensorUnit from the serials with the same
                        // system, excluding the current in the event this is the first

                        if (systemToCameraMap.TryGetValue(metaData.SystemSerialNumber, out var css))
                        {
                            if (css.Any())
                            {

                                var other = css.SkipWhile(cs => cs == metaData.CameraSerialNo).FirstOrDefault();

                                if (other != null)
                                {
                                    pairedCamerasMap[metaData.CameraSerialNo] = other;

                                    pairedCamerasMap[other] = metaData.CameraSerialNo;

                                    _projectLog?.Add(LogEntry.Information(_projectSrc, $"Multi-headed camera paired", metaData.CameraSerialNo + " - " + other));

                                }
                            }
                        }


                        // usually we use the camera SerialNumber to identify which camera was used, but in
                        // multihead cameras this is not good as the same camera has multiple serial numbers
                        serialNumber = metaData.SystemSerialNumber;

                        _projectLog?.Add(LogEntry.Information(_projectSrc, $"System Serial No found " + serialNumber, "Camera: " + metaData.CameraSerialNo + "\r\nSystem" + metaData.SystemSerialNumber));
                    }

                    // An empty serial counts as missing metadata, even when the image itself
                    // loaded.
                    imageNameToStatus[captureInfo.IgiRawEventId] = newInfo.CameraSerialNo.Length > 0 ? ImageMetadataStatus.MetadataExtracted : ImageMetadataStatus.MetadataMissing;

                    // Get the camera configuration from an IIQ file and the paths of associated IIQ files.
                    CreateHwCameraConfigurationFromIIQ(metaData, metaData.SensorUnitNumber != 0, out CameraConfiguration cameraConfiguration);
                    if (cameraConfiguration.HwCameraConfiguration != null)
                    {

                        if ((cameraSystemConfiguration != null) && cameraSystemConfiguration.Cameras.Any(c => c.HwCameraSerial == serialNumber))
                        {
                            var systemConfigCamera = cameraSystemConfiguration.Cameras.FirstOrDefault(c => c.HwCameraSerial == serialNumber);
                            cameraConfiguration.Id = systemConfigCamera.Id;
                            cameraConfiguration.Name = systemConfigCamera.Name;
                            cameraConfiguration.ColorType = systemConfigCamera.ColorType;
                            cameraConfiguration.Position = systemConfigCamera.Position;
                            cameraConfiguration.Orientation = systemConfigCamera.Orientation;
                            cameraConfiguration.Pitch = systemConfigCamera.Pitch;
                            cameraConfiguration.Yaw = systemConfigCamera.Yaw;
                            cameraConfiguration.Roll = systemConfigCamera.Roll;

                        }
                        else
                        { // Infer the position based on the CaptureInfo, which was inferred from the IIQ filename
                            // Without a configured camera, the ID and name come from the
                            // orientation and position letter in the CaptureInfo. The ID is the
                            // enum value.
                            cameraConfiguration.Id = (int)newInfo.CameraOrientationType;
                            cameraConfiguration.Name = newInfo.CameraPositionLetter;
                            cameraConfiguration.ColorType = 
                                (metaData.ColorType == "RGB")
                                ? CameraColor.RGB : CameraColor.NIR;
                            cameraConfiguration.Position = ConvertCameraOrientationToPosition(newInfo.CameraOrientationType);
                        }

                        // uniqueTypes collects the distinct orientations seen in this run.
                        if (!uniqueTypes.Contains(newInfo.CameraOrientationType))
                            uniqueTypes.Add(newInfo.CameraOrientationType);

                        // Postprocessing classes expect timestamps of the form: contain HH MM SS msec
                        // old data has jsut 4 x zeros so we must handle this
                        //ensure hte data is the correct type
                        var longTimestampUTC = (metaData.GpsTimeStampUTC.Equals(kInitialTimestamp)) ? newInfo.DateTime : metaData.GpsTimeStampUTC;


                        ImageLogEntry imageLogEntry = new()
                        {
                            ImageID = (int)(newInfo.EventId),
                            NumInLine = newInfo.IgiNumberInLine, // we have a new clean feature for this now that reads the file name
                            LineNum = newInfo.IgiLineNumber,  // from the file name, use that rather than infer it from thefolder path
                            EventId = (int)newInfo.EventId,
                            RawFilePath = imagePath,
                            CameraModel = newInfo.CameraModel,
                            CameraSerialNo = newInfo.CameraSerialNo,
                            Aperture = newInfo.Aperture,
                            ISO = newInfo.ISO,
                            ShutterSpeed = GetShutter(metaData.ShutterSpeed),
                            State = "Good",
                            Position = new Position()
                            {
                                Latitude = newInfo.Latitude,
                                Longitude = newInfo.Longitude,
                                Altitude = newInfo.Altitude,
                                Pitch = newInfo.Pitch,
                                Roll = newInfo.Roll,
                                Yaw = newInfo.Yaw,
                            },

                            Time = new BasicLogLineParser.Time()
                            {

                                Day = longTimestampUTC.Day,
                                Month = longTimestampUTC.Month,
                                Year = longTimestampUTC.Year,
                                GPSHours = Convert.ToByte(longTimestampUTC.Hour),
                                GPSMinutes = Convert.ToByte(longTimestampUTC.Minute),
                                GPSSeconds = Convert.ToDouble(longTimestampUTC.Second),
                                GPSWeekSeconds = Convert.ToDouble(CalculateGPSWeekSeconds(longTimestampUTC)),
                                GpsWeeks = CalculateGpsWeeks(longTimestampUTC)
                            },
                            CameraConfiguration = cameraConfiguration
                        };

                        var logEntry = new TimestampedImageLogEntry()
                        {
                            TimeString = newInfo.DateTime.ToString("HH:mm:ss.fff"),

                            ImageLogEntry = imageLogEntry,
                        };
                        string desc = newInfo.GetCaptureInfoStatus();

                        projectLog?.Add(LogEntry.Information("Time&Place", "Camera properties for " + imagePath, desc, LogEntry.EntryType.CameraProperty));

                        newInfo.LogEntry = logEntry;

                        ImageLogEntries.Add(logEntry);
                    }


                }
                else
                    Logger.LogInformation("IIQ image " + fileNameAsRawEventId + " is missing!");

            }

            //Reorder list of captures
            allCaptures = allCaptures.OrderBy(c => c.EventId).ToList();

            HandlePairedCaptures(pairedCamerasMap, captureDictionary, _projectLog);

            if (cameraSystemConfiguration == null || (cameraSystemConfiguration.Cameras.Count == 0))
            {
                GenerateCameraIDs(captureDictionary, systemToCameraMap);
            }

            AssignCameraNames(captureDictionary);

            var results = GetImageNamesByStatus(imageNameToStatus);
            foreach (var kv in results)
                Trace.WriteLine($"Status: {kv.Key}, Image count: ({kv.Value.Count}):");


            int nExtractedMetaData = 0;
            if (results.ContainsKey(ImageMetadataStatus.MetadataExtracted))
            {
                nExtractedMetaData = results[ImageMetadataStatus.MetadataExtracted].Count();
            }

            int nCaptureInfos = captureInfos.Count;
            // Only images with status MetadataExtracted are counted, so unreadable or serial-less
            // images show up as a shortfall here.
            if (nExtractedMetaData < nCaptureInfos)
                Logger.LogWarning($"Metadata for only {nExtractedMetaData} images was extracted for {nCaptureInfos} logged events");

            int nImageLogEntries = ImageLogEntries.Count;
            if (nImageLogEntries < nCaptureInfos)
                Logger.LogWarning($"ImageLogEntries for only {nImageLogEntries} were made for {nCaptureInfos} logged events");


            var unmatchedCaptureInfos = new List<CaptureInfo>(captureInfos);

            // Update unmatched CaptureInfos if we handled the CaptureInfo above, remove
            // it from the unmatched list. what reamins are system CaptureInfos for which no image metadata exists
            foreach (var imageIDtoStatus in imageNameToStatus)
            {
                string imageId = imageIDtoStatus.Key.ToString();
                // This is a linear search for each image, so the reconciliation cost grows with
                // images times entries.
                var imageLogEntry = ImageLogEntries.FirstOrDefault(ile => Path.GetFileNameWithoutExtension(ile?.ImageLogEntry.RawFilePath) == imageId);
                var capture = unmatchedCaptureInfos.FirstOrDefault(c => c.IgiRawEventId == imageId);
                if (capture != null)
                {
                    unmatchedCaptureInfos.Remove(capture);
                    if (imageLogEntry == null)
                    {
                        projectLog?.Add(LogEntry.Warning("Images", "Image not included: " + imageId + ".iiq", "Meta data found, but failed using it"));
                    }
                }
                else
                {
                    projectLog?.Add(LogEntry.Warning("Images", "Image not included: " + imageId + ".iiq", "No meta data found in neither IIQ file, nor EO file"));
                }
            }
            foreach (var capture in unmatchedCaptureInfos)
                projectLog?.Add(LogEntry.Warning("Images", "Image not found " + capture.IgiRawEventId + ".iiq", "No IIQ file matching EO data"));



            progressBar.Close();

            AllCaptures = allCaptures;
        }



        private static double GetShutter(double shutter)
        {
            // The shutter value is used as a base-2 exponent and the result is rounded up to the
            // next multiple of ten before inverting. For example, 9.0 gives 2^9 = 512, which
            // rounds up to 520, so the method returns 1/520. A value of 3.33 gives 2^3.33 ≈ 10.06,
            // which truncates to 10; that is already a multiple of ten, so the result is 1/10.
            int intShutter = (int)(Math.Pow(2, shutter));
            intShutter =
                (intShutter % 10 != 0) ?
                intShutter + (10 - intShutter % 10) :
                intShutter;
            return ((double)1 / intShutter);
        }
        /// <summary>
        /// Nadir maps to Front. Forward, unknown, tilted and unused orientations all become Center.
        /// </summary>
        private static CameraPosition ConvertCameraOrientationToPosition(CameraOrientationType type)
        {
            switch (type)
            {
                case CameraOrientationType.Nadir:
                    return CameraPosition.Front;
                case CameraOrientationType.Back:
                    return CameraPosition.Back;
                case CameraOrientationType.Left:
                    return CameraPosition.Left;
                case CameraOrientationType.Right:
                    return CameraPosition.Right;
                //for forward, unknown, tilted, and unused
                default:
                    return CameraPosition.Center;
            }
        }


        private static Dictionary<ImageMetadataStatus, List<string>> GetImageNamesByStatus(Dictionary<string, ImageMetadataStatus> imageNameToStatus)
        {
            var result = new Dictionary<ImageMetadataStatus, List<string>>();

            foreach (var kvp in imageNameToStatus)
            {
                if (!result.ContainsKey(kvp.Value))
                {
                    result[kvp.Value] = new List<string>();
                }
                result[kvp.Value].Add(kvp.Key);
            }

            return result;
        }
        public enum ImageMetadataStatus
        {
            ImageUnused = 0,
            MetadataExtracted = 1,
            MetadataMissing = 2,
            MetadataInacessible = 3
        }

        #region HwCameraConfiguration
        private bool CreateHwCameraConfigurationFromIIQ(ImageMetadata metaData, bool isCompound, out CameraConfiguration cameraConfiguration)
        {
            cameraConfiguration = null;
            const CameraColor kColorTypeRGB = CameraColor.RGB;
            const CameraColor kColorTypeIR = CameraColor.NIR;

            // Any colour type other than exactly "RGB" is treated as IR. That includes an empty or
            // unexpected string.
            CameraColor colorType = (metaData.ColorType == "RGB") ? kColorTypeRGB : kColorTypeIR;

            string cameraName = "C";
            if (colorType == kColorTypeIR)
            {
                cameraName = "I";
            }

            //SHOULD be any ID gt 0   - leet for export      
            cameraConfiguration = new CameraConfiguration(null)
            {
                Id = 100,
                Name = cameraName,
                Position = CameraPosition.Center,
                ColorType = colorType,
                Yaw = 0,
                Pitch = 90,
                Roll = 0
            };

            // The cameras we're using currently produce 16 bit compound imagery, i.e.
            // when the camera movesit takes mutliple images at each position at different
            // shutter speeds that are then combined into one huge image, and then later
            // radiommetrically corrected.

            // The whole image is termed the composite, and the image parts are 
            // termed IFD(s) image frame directories?
            //
            // We want the composite image size so that's what we use in this method
            int CompoundImageWidth(double pixelSize)
            {
                // The constant is divided by a pixel size in millimetres, so it acts as the
                // composite width in millimetres, rounded to the nearest whole pixel. For example,
                // 3.76 µm is 0.00376 mm, and 75.764 / 0.00376 ≈ 20150.0, which gives 20150 pixels.
                return (int)(75.764 / pixelSize + 0.5);
            }

            int CompoundImageHeight(double pixelSize)
            {
                // This works like the width: 53.084 / 0.00376 ≈ 14117.9, and adding 0.5 before
                // truncating gives 14118 pixels.
                return (int)(53.084 / pixelSize + 0.5);
            }

            double SizeInMm(int size)
            {
                // This multiplies µm per pixel by pixels and divides by 1000 to get millimetres,
                // then floors the result. For example, 3.76 * 20150 / 1000 = 75.764, which floors
                // to 75 mm.
                return (Math.Floor(metaData.PixelSizeUm * size / 1000));
            }


            // The local functions expect millimetres, so µm is divided by 1000 here. Only compound
            // (dual-head) images use the computed composite size. Single-head images keep the
            // width and height reported in their metadata.
            int imageWidth = isCompound ? CompoundImageWidth(metaData.PixelSizeUm / 1000) : metaData.Width;
            int imageHeight = isCompound ? CompoundImageHeight(metaData.PixelSizeUm / 1000) : metaData.Height;

            Sensor sensor = new(metaData.PixelSizeUm, SizeInMm(imageWidth), SizeInMm(imageHeight), imageWidth, imageHeight);
            FieldOfView fov = new(sensor, metaData.FocalLength);
            HwCameraConfiguration cameraConfig = new(
                                    metaData.Model,
                                    fov,
                                    sensor,
                                    metaData.FocalLength);

            // HwCameraConfiguration is always set on this path, so the callers' null checks on it
            // always pass for configurations built here.
            cameraConfiguration.HwCameraConfiguration = cameraConfig;

            return true;
        }
        #endregion

        #region Multi-headed cameras

        /// <summary>
        /// Each pair is stored in both directions, so every camera pair is visited twice. On the
        /// second visit the R capture's LogEntry is already null, so the guard below skips a second
        /// merge and the paths are joined only once.
        /// </summary>
        public static void HandlePairedCaptures(Dictionary<string, string> pairedCamerasMap,
                                       Dictionary<string, List<CaptureInfo>> cameraToCapturesMap,
                                        ProjectLog? projectLog)
        {
            // for all paired cameras


            foreach (var pair in pairedCamerasMap)
            {
                // A camera that was detected but never paired keeps an empty partner serial. That
                // key normally has no captures, so it lands in the "incomplete pairing" log
                // branch.
                if (cameraToCapturesMap.TryGetValue(pair.Key, out var captures1) &&
                    cameraToCapturesMap.TryGetValue(pair.Value, out var captures2))
                {

                    if ((captures1.Count > 0) && (captures2.Count > 0))
                    {
                        //sort them based on event ID for comparability
                        captures1.Sort((x, y) => x.EventId.CompareTo(y.EventId));
                        captures2.Sort((x, y) => x.EventId.CompareTo(y.EventId));

                        int indexA = 0, indexB = 0;

                        // This is a merge walk over two lists sorted by EventId. Only equal event
                        // IDs are paired, and whichever side has the smaller ID advances. For
                        // example, IDs [1,2,4] and [2,3,4] pair 2 with 2 and 4 with 4, and leave 1
                        // and 3 unpaired.
                        while (indexA < captures1.Count && indexB < captures2.Count)
                        {
                            var captureInfoM = captures1[indexA];
                            var captureInfoS = captures2[indexB];

                            if (captureInfoM.EventId == captureInfoS.EventId)
                            {
                                // this pair - both are paired to each other
                                captureInfoM.PairedCapture = captureInfoS;
                                captureInfoS.PairedCapture = captureInfoM;

                                // they are supposed to be stored in LR order
                                CaptureInfo captureInfoL;
                                CaptureInfo captureInfoR;

                                // Only an explicit "L" on the first capture keeps it on the left.
                                // Any other side, including an empty one, makes it the right-hand
                                // capture.
                                if (captureInfoM.DualHeadCameraSide == "L")
                                {
                                    captureInfoL = captureInfoM;
                                    captureInfoR = captureInfoS;
                                }
                                else
                                {
                                    captureInfoR = captureInfoM;
                                    captureInfoL = captureInfoS;
                                }


                                // Only the left capture keeps a LogEntry, and it carries both file
                                // paths. The right capture drops its LogEntry, so no separate
                                // image log entry is made for it.
                                if ((captureInfoL.LogEntry != null) && (captureInfoR.LogEntry != null))
                                {

                                    // Store the file names in the masters LogEntry with a | delimiter, and null out the details in the other
                                    var path = CreateCompoundImagePath(captureInfoL.LogEntry.ImageLogEntry.RawFilePath,
                                                                       captureInfoR.LogEntry.ImageLogEntry.RawFilePath);
                                    captureInfoL.LogEntry.ImageLogEntry.RawFilePath = path;
                                    captureInfoR.LogEntry = null;


                                }

                                indexA++;
                                indexB++;
                            }
                            else if (captureInfoM.EventId < captureInfoS.EventId)
                            {
                                indexA++;
                            }
                            else
                            {
                                indexB++;
                            }
                        }
                    }

                }
                else
                    Logger.LogInformation("Missed capture? Incomplete pairing for camera pair '" + pair.Key + "' - '" + pair.Value);
            }

        }

        private string GetDualHeadCameraSide(uint sensorUnitNumber)
        {
            // Sensor unit 1 is the left head and 2 is the right head. Any other number, including
            // 0 for single-head cameras, gives an empty side.
            if (sensorUnitNumber == 1)
                return "L";
            else if (sensorUnitNumber == 2)
                return "R";
            else
                return "";

        }
        public static string CreateCompoundImagePath(string masterPath, string slavePath)
        {
            // The result has the form "left|right". '|' is not allowed in Windows file names, so
            // splitting on PathSeparator recovers both paths.
            return $"{masterPath}{PathSeparator}{slavePath}";
        }


        #endregion

        #region CameraSystem and IDs





        /// <summary>
        /// IDs follow the dictionary's enumeration order. Captures that lack a LogEntry,
        /// ImageLogEntry, CameraConfiguration or HwCameraConfiguration are skipped and do not use
        /// up an ID.
        /// </summary>
        public static void GenerateCameraIDs(
        Dictionary<string, List<CaptureInfo>> cameraToCapturesMap,
        Dictionary<string, List<string>> systemToCameraMap)
        {
            int sharedCameraId = 0;

            // Systems with an empty serial are left out. Only the first remaining system's camera
            // list is checked below when sharing an ID.
            var dualHeadCameraAssociationLists = systemToCameraMap
                    .Where(k => !string.IsNullOrEmpty(k.Key))
                    .Select(v => v.Value).ToList();


            bool isCameraIdAssigned = false;
            int cameraId = 1;
            int highestCameraId = 0;
            // enumerate each camera - note that if it is a dual headed
            // camera then is will be present twice, with same serial 
            // because we identify the camerawith serial and not the
            // system serual


            foreach(var cl in cameraToCapturesMap)
            {
                foreach (var ci in cl.Value)
                {
                    if (ci.LogEntry == null)
                    {
                        Logger.LogInformation($"No LogEntry exists for capture ImageID {ci.ImageID}");
                        continue;
                    }
                    if (ci.LogEntry.ImageLogEntry == null)
                    {
                        Logger.LogInformation($"No ImageLogEntry exists for capture ImageID {ci.ImageID}");
                        continue;
                    }
                    if (ci.LogEntry.ImageLogEntry.CameraConfiguration == null)
                    {
                        Logger.LogInformation($"No CameraConfiguration exists for capture ImageID {ci.ImageID}");
                        continue;
                    }
                    if (ci.LogEntry.ImageLogEntry.CameraConfiguration.HwCameraConfiguration == null)
                    {
                        Logger.LogInformation($"No HwCameraConfiguration exists for capture ImageID {ci.ImageID}");
                        continue;
                    }

                    // For example, if serials A and B belong to the first system and C is a third
                    // camera, A gets 1 and the counter moves to 2. B then resets the counter to
                    // the shared 1, and it moves back to 2 afterwards. C gets 2.
                    if ((dualHeadCameraAssociationLists.Count > 0) &&
                        dualHeadCameraAssociationLists
                        .FirstOrDefault()
                        .Contains(cl.Key))
                    {
                        if (sharedCameraId == 0)
                        {
                            // We are setting the other captures with this ID agn=ain
                            sharedCameraId = cameraId;
                        }
                        else
                        {
                            // we set the id back to the one of the first paired camera serial
                            cameraId = sharedCameraId;
                        }
                    }

                    // This is the first time this CameraID is encoded into a LogEntry!!!!!
                    // Be sure to set up the CaptureInfo ID fields first

                    // The following sets IDs on three separate, but not necessarily the same cameras
                    ci.CameraId = cameraId;

                    ci.CameraConfigId = cameraId;
                    // The nulls here and on the hardware configuration are assigned on every pass,
                    // so any earlier value is cleared.
                    ci.HwCameraConfigCameraId = null; // not used
                                                    // here is the only place it is set in the ImageLog class
                    ci.LogEntry.ImageLogEntry.CameraConfiguration.Id = cameraId;

                    ci.LogEntry.ImageLogEntry.CameraConfiguration.HwCameraConfiguration.CameraId = null; // not used

                    isCameraIdAssigned = true;
                }

                // The counter moves only once per camera serial, and only if at least one of its
                // captures was given the ID.
                if (isCameraIdAssigned)
                {
                    highestCameraId = Math.Max(highestCameraId, cameraId);
                    cameraId = highestCameraId + 1; // move on to the next id once this camera has been given one
                    isCameraIdAssigned = false;
                }
            }
        }


        /// <summary>
        /// The name is taken from the first capture's configuration and copied into
        /// CameraConfigName on every capture of that serial. RenameDuplicateCameras appends to
        /// CameraConfigName, so this method must run first.
        /// </summary>
        public static void AssignCameraNames(Dictionary<string, List<CaptureInfo>> cameraToCapturesMap)
        {

            foreach (var kvp in cameraToCapturesMap)
            {
                string cameraID = kvp.Key;
                List<CaptureInfo> captures = kvp.Value;

                // A serial with no captures gets no name and is also skipped during duplicate
                // renaming.
                if (captures == null || !captures.Any())
                {
                    Logger.LogInformation("No captures exist for camera SerialNo " + kvp.Key);
                    continue;
                }

                CaptureInfo captureInfo = captures[0];


                // It is possible for captures with the same cameraID to have different camera names
                // for different captures. However, we can't tell that until we examine all the captures
                // available. We know the name is commonToi the camera

                if (captureInfo.LogEntry != null && captureInfo.LogEntry.ImageLogEntry != null)
                {
                    var name = captureInfo.LogEntry.ImageLogEntry.CameraConfiguration.Name;
                    foreach (var c in captures)
                    {
                        c.CameraConfigName = name;
                        captureInfo.LogEntry.ImageLogEntry.CameraConfiguration.Name = name;
                    }
                }

            }
            // Rename the cameras which end up with the same name as somethign else

            // relies on cameras with the same ID to get the same name (only those)
            // and on name being among the imagelog entry

            RenameDuplicateCameras(cameraToCapturesMap);

        }



        /// <summary>
        /// Names are grouped by serial key, not by camera ID. Two heads of one system that share an
        /// ID and a name still get different suffixes.
        /// </summary>
        public static void RenameDuplicateCameras(Dictionary<string, List<CaptureInfo>> captureDictionary)
        {

            // Dictionary storing camera names as keys and a list of serial numbers as values
            Dictionary<string, List<string>> namesToSerialsMap = new Dictionary<string, List<string>>();

            foreach (var kvp in captureDictionary)
            {

                string cameraID = kvp.Key; // key is the capture serial number
                List<CaptureInfo> captures = kvp.Value;

                if (captures == null || !captures.Any())
                {
                    Logger.LogInformation("No captures exist for camera SerialNo " + kvp.Key);
                    continue;
                }

                CaptureInfo captureInfo = captures[0];



                // It is possible for captures with the same cameraID to have different camera names
                // for different captures. However, we can't tell that until we examine all the captures
                // available. We know the name is commonToi the camera

                if (captureInfo.LogEntry != null && captureInfo.LogEntry.ImageLogEntry != null)
                {
                    var name = captureInfo.LogEntry.ImageLogEntry.CameraConfiguration.Name;

                    // This uses the first capture's configuration name only, so it assumes every
                    // capture of a serial already carries the same name.
                    if (!namesToSerialsMap.ContainsKey(name))
                    {
                        namesToSerialsMap[name] = new List<string> { cameraID };
                    }
                    else
                    {
                        namesToSerialsMap[name].Add(cameraID);
                    }

                }
            }

            // Iterate over the dictionary to find and rename duplicates
            foreach (var kvp in namesToSerialsMap)
            {
                string cameraName = kvp.Key;
                List<string> serialNumbers = kvp.Value;
                // Suffixes start at 1 and follow the dictionary order of the serials. For example,
                // two serials both named "C" become "C1" and "C2". A name used by only one serial
                // is left unchanged.
                if (serialNumbers.Count > 1) // There are duplicates
                {
                    // Start renaming from 1 for each duplicate
                    int counter = 1;
                    foreach (string serialNumber in serialNumbers)
                    {
                        // We iterate over the captures dictionary that we used to figure out the dupealites
                        // in the first place

                        if (captureDictionary.TryGetValue(serialNumber, out var captures))
                        {
                            // Append counter to differentiate
                            foreach (var ci in captures)
                            {
                                // The suffix is appended rather than replacing the name, so
                                // running this twice would give names like "C11".
                                ci.CameraConfigName += $"{counter}";
                                if (ci.LogEntry?.ImageLogEntry?.CameraConfiguration != null)
                                    ci.LogEntry.ImageLogEntry.CameraConfiguration.Name = ci.CameraConfigName;
                            }
                            counter++;
                        }

                    }
                }
            }

        }
        #endregion


        #region GPS Conversion
        public static DateTime DateTimeFromGPSWeekAndSeconds(int gpsWeek, double gpsWeekSeconds)
        {
            // initial date for the GPS week count on the calendar
            var initialDate = new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc);

            // the missing piece to the puzzle
            var utcFromWeekSeconds = gpsWeekSeconds * 10_000_000;

            // GPS time counts whole weeks from its epoch plus seconds into the week. One tick is
            // 100 ns, which is why seconds are multiplied by 10,000,000. The +0.5 rounds to the
            // nearest tick. For example, week 1 with 0.5 s gives the epoch plus 7 days plus
            // 5,000,000 ticks.
            return initialDate
              .AddDays(gpsWeek * 7)
              .AddTicks((long)(utcFromWeekSeconds + 0.5));
        }

        public static long CalculateGPSWeekSeconds(DateTime gpsTimestampUTC)
        {
            DateTimeExtensions.GpsWeeksAndSeconds(gpsTimestampUTC, out uint gpsWeeks, out double gpsWeekSeconds);
            // This rounds to whole seconds, so fractional time is lost. For example, 345600.6
            // becomes 345601.
            return (long)Math.Round(gpsWeekSeconds);
        }

        public static ushort CalculateGpsWeeks(DateTime gpsTimestampUTC)
        {
            DateTimeExtensions.GpsWeeksAndSeconds(gpsTimestampUTC, out uint gpsWeeks, out double gpsWeekSeconds);
            // The ushort cast keeps only the low 16 bits, so week counts above 65535 would wrap.
            return (ushort)gpsWeeks;
        }
        #endregion


        #region Infernce Functions From Poss Import
        const float kYawThreshold = 45;
        const float kPitchThresholdLow = -30;
        const float kRollThresholdHigh = 30;
        const float kRollThresholdLow = -30;

        public enum CameraPlacement
        {
            Unknown,
            Left,
            Right,
            Forward,
            Back,
            Nadir,
            Center
        }

        public static CameraPlacement InferCameraPlacement(float yaw, float pitch, float roll)
        {
            // Normalize yaw to be within the [0, 360) range
            yaw = ((yaw % 360) + 360) % 360;

            // Handle Nadir and Center positions
            if (pitch < kPitchThresholdLow)
            {
                return CameraPlacement.Nadir;
            }

            if (yaw < 360 - kYawThreshold && yaw >= 270)
            {
                return CameraPlacement.Left;
            }

            if (yaw > kYawThreshold && yaw <= 90)
            {
                return CameraPlacement.Right;
            }

            // Roll is only considered when neither yaw band matched.
            if (roll > kRollThresholdHigh)
            {
                return CameraPlacement.Back;
            }

            if (roll < kRollThresholdLow)
            {
                return CameraPlacement.Forward;
            }

            // None of the conditions match
            return CameraPlacement.Center;
        }

        /// <summary>
        /// Forward and Unknown both fall through to "U". Nadir uses a two-letter name.
        /// </summary>
        public static string InferDefaultCameraName(CameraPlacement cameraPlacement)
        {
            switch (cameraPlacement)
            {
                case CameraPlacement.Left:
                    return "L";
                case CameraPlacement.Right:
                    return "R";
                case CameraPlacement.Nadir:
                    return "ND";
                case CameraPlacement.Center:
                    return "C";
                case CameraPlacement.Back:
                    return "B";
                // Unknown & Forward
                default:
                    return "U";
            }
        }
        #endregion

        #region Json Dump metadata dump code

        /// <summary>
        /// The recursion indents each nested list by one more level. Each metadata object is logged
        /// with its type and value.
        /// </summary>
        private void DumpMetaData(MetaListIterator metaIter, int tab)
        {
            metaIter.Begin();
            while (!metaIter.IsLast())
            {
                for (int real = 0; real < tab; ++real)
                {
                    Logger.LogInformation("  ");
                }
                Logger.LogInformation(string.Format("{0}", metaIter.GetName()));
                MetaListIterator listIter = metaIter.GetListIterator();
                DumpMetaData(listIter, tab + 1);

                MetaDataIterator dataIter = metaIter.GetMetaDataIterator();
                dataIter.Begin();
                while (!dataIter.IsLast())
                {
                    for (int real = 0; real < tab + 1; ++real)
                    {
                        Logger.LogInformation("  ");
                    }
                    Logger.LogInformation(string.Format("obj: {0}", dataIter.GetName()));

                    bool bSuccess = false;
                    MetaObject obj = dataIter.GetObject();
                    Logger.LogInformation(string.Format(" Type: {0} Count: {1} IsReadOnly: {2} IsDisabled: {3} IsValid: {4}",
                        obj.GetType(), obj.GetCount(), obj.IsReadOnly(), obj.IsDisabled(), obj.IsValid()));

                    switch (obj.GetType())
                    {
                        case MetaObject.DataType.UByte:
                            Logger.LogInformation(string.Format(" UByte : {0}", obj.GetUByte(ref bSuccess)));
                            break;
                        case MetaObject.DataType.Ascii:
                            Logger.LogInformation(string.Format(" Ascii: {0}", obj.GetString(ref bSuccess)));
                            break;
                        case MetaObject.DataType.UWord:
                            Logger.LogInformation(string.Format(" UWord : {0}", obj.GetUWord(ref bSuccess)));
                            break;
                        case MetaObject.DataType.ULong:
                            Logger.LogInformation(string.Format(" ULong : {0}", obj.GetULong(ref bSuccess)));
                            break;
                        case MetaObject.DataType.URational:
                            Logger.LogInformation(string.Format(" URat : {0}/{1}", obj.GetURational(ref bSuccess).nom, obj.GetURational(ref bSuccess).denom));
                            break;
                        case MetaObject.DataType.SByte:
                            Logger.LogInformation(string.Format(" SByte: {0}", obj.GetUByte(ref bSuccess)));
                            break;
                        case MetaObject.DataType.Undef:
                            Logger.LogInformation(string.Format(" Undef: ---"));
                            break;
                        case MetaObject.DataType.SWord:
                            Logger.LogInformation(string.Format(" SWord: {0}", obj.GetSWord(ref bSuccess)));
                            break;
                        case MetaObject.DataType.SLong:
                            Logger.LogInformation(string.Format(" SLong: {0}", obj.GetSLong(ref bSuccess)));
                            break;
                        case MetaObject.DataType.SRational:
                            Logger.LogInformation(string.Format(" SRat : {0}/{1}", obj.GetSRational(ref bSuccess).nom, obj.GetSRational(ref bSuccess).denom));
                            break;
                        case MetaObject.DataType.Float:
                            Logger.LogInformation(string.Format(" Float: {0}", obj.GetFloat(ref bSuccess)));
                            break;
                        case MetaObject.DataType.Double:
                            Logger.LogInformation(string.Format(" Doubl: {0}", obj.GetDouble(ref bSuccess)));
                            break;
                        case MetaObject.DataType.IFD:
                            Logger.LogInformation(string.Format(" IFD  : ---"));
                            break;
                        default:
                            Logger.LogInformation(string.Format(" Unknown type: {0}", obj.GetType()));
                            break;
                    }
                    Logger.LogInformation("");

                    dataIter.Next();
                }
                metaIter.Next();
            }
        }
        private void TestMetaData(ref MetaDataBase metaDb, ref ConvertConfig config)
        {
            {
                bool bSuccess = false;
                ushort[] arrOut = metaDb.GetObject("exif:0x0102").GetUWords(ref bSuccess);
                Logger.LogInformation(string.Format("Can i get object type1: {0} {1} {2}", arrOut[0], arrOut[1], arrOut[2]));
            }
            Logger.LogInformation(string.Format("Setting object: {0}", metaDb.GetObject("xmp:exif:GPSLatitude").SetString("This is new")));
            {
                bool bSuccess = false;
                string strOut = metaDb.GetObject("xmp:exif:GPSLatitude").GetString(ref bSuccess);
                if (!bSuccess)
                {
                    Logger.LogInformation(string.Format("V1: {0}", strOut));
                }
                else
                {
                    Logger.LogInformation("Could not get V1");
                }
            }
            {
                bool bSuccess = false;
                URational URatOut = metaDb.GetObject("exif:0x011B").GetURational(ref bSuccess);
                if (!bSuccess)
                {
                    Logger.LogInformation(string.Format("V2: {0} / {1}", URatOut.nom, URatOut.denom));
                }
                else
                {
                    Logger.LogInformation("Could not get V2");
                }
            }
            {
                bool bSuccess = false;
                ushort usExpProg = metaDb.GetObject("exif:0x8827").GetUWord(ref bSuccess);
                if (!bSuccess)
                {
                    Logger.LogInformation(string.Format("V3: {0}", usExpProg));
                }
                else
                {
                    Logger.LogInformation("Could not get V3");
                }
            }
            {
                bool bSuccess = false;
                URational rat = metaDb.GetObject("exif:0x920A").GetURational(ref bSuccess);//might be null
                if (!bSuccess)
                {
                    Logger.LogInformation(string.Format("V4: {0} / {1}", rat.nom, rat.denom));
                }
                else
                {
                    Logger.LogInformation("Could not get V4");
                }
            }
            Logger.LogInformation(string.Format("Set:Rat: {0}", metaDb.GetObject("exif:0x920A").SetURational(new URational(900, 10))));
            Logger.LogInformation(string.Format("Return value: {0}", metaDb.CreateObject("exif:0x9401").SetURational(new URational(437, 10))));
            Logger.LogInformation(string.Format("Setting created object: {0}", metaDb.CreateObject("xmp:exif:MyOwnTag").SetString("Hello World")));


            {
                string strConvConfig = config.Serialize();
                if (strConvConfig.Length != 0)
                {
                    if (metaDb.CreateXmpNamespace("processing", "http://www.vendor.example/processing/"))
                    {
                        Logger.LogInformation("Setting created object in new namespace: {0}", metaDb.CreateObject("xmp:processing:ConvertConfig").SetString(strConvConfig));
                    }
                    else
                    {
                        Logger.LogInformation("Could not create xmp namespace");
                    }
                }
            }
            Logger.LogInformation("Does it exist: {0}", metaDb.Exist("xmp:gps"));
            Logger.LogInformation("Does it exist: {0}", metaDb.Exist("xmp:tiff"));
        }

        #endregion

    }
}
