using System;
using System.Collections.Generic;
using System.Linq;
using iXProcess.UiImageTree;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using DalveRix.Logging;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;

namespace iXProcess.Project
{

    /// <summary>
    /// Represents a point at which a group of camera take a photo with a pass.
    /// Generally this corresponds to one trigger event
    /// </summary>
    class CapturePointPass : FlightItem
    {
        public CapturePointPass(int linePassId, int imageNo, int passNo, CameraConfiguration activeConfiguration, bool isObliqueSwapped) : base("Point", $"Point {imageNo}",imageNo, activeConfiguration)
        {
            LinePassId = linePassId;
            ImageNo = imageNo;
            PassNo = passNo;

            Images = new Dictionary<int,ImageData>();
            IsObliqueSwapped = isObliqueSwapped;
            // Setting this runs the ActiveOrientation setter, which needs Images to already exist.
            // That is why Images is created first.
            ActiveOrientation = activeConfiguration.Id;
            foreach (var orientation in CameraSystemConfiguration.Cameras)
            {
                var camera = new TreeViewCameraItem() 
                {
                    Name = orientation.Name ,
                    ShowCamera = true,
                    CameraConfiguration = orientation, 
                    GeographicalName = GetGeographicalOrientation(orientation)};                  
                // GeographicalName depends on IsObliqueSwapped, which is assigned just above the
                // loop.
                UpdateItemColors(camera);
                TreeViewCameras.Add(camera);
            }
        }

        public string CreatedIn { get; set; } = "";

        /// <summary>
        /// Add an image a point
        /// </summary>
        /// <param name="cameraConfiguration">The camera that took the image</param>
        /// <param name="image">The image</param>
        public virtual void Add(CameraConfiguration cameraConfiguration, ImageData image)
        {
            // Null images are ignored and do not set TriggerPosition.
            if (image == null)
            {
                return;
            }

            // Images is keyed by camera Id. A second image for the same camera is logged and
            // dropped, so the first one wins.
            if(Images.ContainsKey(cameraConfiguration.Id) == true)
            {
                Logger.LogWarning($"Two images with same orientation {cameraConfiguration.Id}");
            }
            else
            {
                Images.Add(cameraConfiguration.Id, image);
            }
                      
            // The trigger position comes from the first non-null image added and is never
            // overwritten afterwards.
            if(TriggerPosition == null)
            {
                TriggerPosition = image.TriggerPosition;
            }
        }

        public override string GetCorrectedCameraConfigurationName(CameraConfiguration cameraConfiguration)
        {
            var correctedOrientationId = GetCorrectedCameraOrientation(cameraConfiguration);
            // Returns an empty string when the corrected Id matches no configured camera.
            var correctedOrientation = CameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == correctedOrientationId);
            if(correctedOrientation != null)
            {
                return correctedOrientation.Name;
            }

            return "";
        }

        /// <summary>
        /// This flips the interpretation of the orientation order when we have oblique cameras
        /// e.g. when combining center/west/east from back to front 1, 3, 2 => 2, 3, 1
        /// </summary>
        /// <param name="cameraConfiguration"></param>
        public override int GetCorrectedCameraOrientation(CameraConfiguration cameraConfiguration)
        {
            // UsePhysicalCameraOrientation overrides the swap, so image lookups key on the
            // physical camera Id.
            if (IsObliqueSwapped && !UsePhysicalCameraOrientation)
            {
                return GetLogicalCameraOrientation(cameraConfiguration).Id;
            }
            return cameraConfiguration.Id;
        }

        /// <summary>
        /// Returns the orientation name that this camera "appears" to be.
        /// This is the same for nadirs but not for oblique cameras which are flipped in their orientation
        /// E.g. look at a plane like a 747, the left wing oblique is on the right hand side of the picture, but is has an direction of west on its left hand side
        /// </summary>
        /// <param name="cameraConfiguration"></param>
        public override CameraConfiguration GetLogicalCameraOrientation(CameraConfiguration cameraConfiguration)
        {            
            if (IsObliqueSwapped)
            {
                var sameOrientationGroupCams = new List<CameraConfiguration>();
                // Anything that is not mono is grouped with color cameras only, so a colour type
                // other than mono or color gives an empty group here.
                if(cameraConfiguration.ColorType == CameraColor.NIR)
                {
                    sameOrientationGroupCams = CameraSystemConfiguration.Cameras.Where(cam => cam.Position == cameraConfiguration.Position && cam.ColorType == CameraColor.NIR).ToList();
                }
                else
                {
                    sameOrientationGroupCams = CameraSystemConfiguration.Cameras.Where(cam => cam.Position == cameraConfiguration.Position && cam.ColorType == CameraColor.RGB).ToList();
                }
                

                // The index-mirroring path only runs when several cameras of this colour share the
                // position.
                if (sameOrientationGroupCams.Count() > 1)
                {
                    //This is complicated as multiple cams can share the same physical orientation position (e.g. the nadirs or winged
                    //So we need to establish which positions are the same physical position and then their equivalent positions in the logical coordinates
                    var newSameOrientationNames = new List<CameraConfiguration>();
                    switch (cameraConfiguration.Position)
                    {
                        case CameraPosition.Front:
                            newSameOrientationNames = CameraSystemConfiguration.Cameras.Where(cam => cam.Position == CameraPosition.Back && cam.ColorType == cameraConfiguration.ColorType).ToList();
                            break;
                        case CameraPosition.Back:
                            newSameOrientationNames = CameraSystemConfiguration.Cameras.Where(cam => cam.Position == CameraPosition.Front && cam.ColorType == cameraConfiguration.ColorType).ToList();
                            break;
                        case CameraPosition.Left:
                            newSameOrientationNames = CameraSystemConfiguration.Cameras.Where(cam => cam.Position == CameraPosition.Right && cam.ColorType == cameraConfiguration.ColorType).ToList();
                            break;
                        case CameraPosition.Right:
                            newSameOrientationNames = CameraSystemConfiguration.Cameras.Where(cam => cam.Position == CameraPosition.Left && cam.ColorType == cameraConfiguration.ColorType).ToList();
                            break;
                        case CameraPosition.Center:
                            newSameOrientationNames = CameraSystemConfiguration.Cameras.Where(cam => cam.Position == CameraPosition.Center && cam.ColorType == cameraConfiguration.ColorType).ToList();
                            break;
                    }

                    //E.g. for a three camera system: - only collect the ones with the same colour as the target.
                    //Original camera positions 3(winged center),1(N),2(winged east)                    
                    //New still images: 2(winged center), 3(winged east), 1(N)
                    //
                    //Where we start with the initial case where nadir is considered 1:
                    //Cameras are in positions: 3,1,2
                    //                              3
                    //                             23W
                    //                              1N
                    //
                    //Corrected case if the oblique cams changed orientation:  1N, 3W, 2E       
                    //
                    //For a camera in position 2, this method will return whichever camera is the 3W camera from the second set                    
                    //We've found the index for the original camera in the original set (sameOrientationGroupCams) as = 2
                     int indexForOrientation = 0;
                    for (int i = 0; i < sameOrientationGroupCams.Count; i++)
                    {
                        if (sameOrientationGroupCams[i].Id == cameraConfiguration.Id)
                        {
                            indexForOrientation = i;
                            break;
                        }
                    }

                    //Now we know e.g. from the corrected case that if (sameOrientationGroupCams.Count()) = 3,
                    //we choose the third camera as the camera in the corrected orientation group (CameraSystemConfiguration.Cameras)                    
                    var setLength = sameOrientationGroupCams.Count();
                    // Mirror the index inside the group: with 3 cameras at one position, index 0
                    // maps to 2, 1 to 1 and 2 to 0. This reverses the order of same-position
                    // cameras when the obliques are swapped.
                    var otherSetIndex = setLength - indexForOrientation - 1;
                    // When the opposite position has fewer cameras of this colour, clamp to its
                    // last one. If the opposite group is empty, the index is -1 and this throws.
                    if (otherSetIndex > newSameOrientationNames.Count()-1)
                    {
                        return newSameOrientationNames[newSameOrientationNames.Count() - 1];
                    }
                    else
                    {
                           return newSameOrientationNames[otherSetIndex];
                    }
                }
                else
                {
                    // Single-camera case: swap to the first camera at the opposite position of any
                    // colour, not just the same colour. Center and other positions map to
                    // themselves.
                    var orientation = cameraConfiguration.Position switch
                    {
                        CameraPosition.Front => CameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Position == CameraPosition.Back),
                        CameraPosition.Back => CameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Position == CameraPosition.Front),
                        CameraPosition.Left => CameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Position == CameraPosition.Right),
                        CameraPosition.Right => CameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Position == CameraPosition.Left),
                        _ => cameraConfiguration
                    };
                    // If no camera exists at the opposite position, the physical camera is
                    // returned unchanged.
                    if (orientation != null)
                    {
                        cameraConfiguration = orientation;

                    }
                }
            }
            return cameraConfiguration;
        }


        /// <summary>
        /// returns the geographical compass orientation that an image is in
        /// for a camera which is E of the nadir look but then flipped upside down
        /// then even when combining nadir and oblique it will be numbered E not E1 or W
        /// </summary>
        public override string GetGeographicalOrientation(CameraConfiguration cameraConfiguration)
        {            
            if (IsObliqueSwapped)
            {
                var geographicalCam = GetLogicalCameraOrientation(cameraConfiguration);
                // Re-fetch from the configured list so the IndexOf below compares against an
                // instance from the same list.
                cameraConfiguration = CameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == geographicalCam.Id);
            }

            var orientationName = "";
            if (cameraConfiguration != null)
            {
                // Same-position, same-colour cameras ordered by Id give the numeric suffix. For
                // example, two mono left cameras become W1 and W2.
                var orientation = CameraSystemConfiguration.Cameras.Where(cam => cam.Position == cameraConfiguration.Position && cam.ColorType == cameraConfiguration.ColorType).OrderBy(cam => cam.Id).ToList();

                // Colour cameras keep their configured name, and only mono cameras get a compass
                // letter.
                if (cameraConfiguration.ColorType == CameraColor.RGB)
                {
                    orientationName = cameraConfiguration.Name;
                }
                else
                {
                    switch (cameraConfiguration.Position)
                    {
                        case CameraPosition.Front:
                            orientationName = "N";
                            break;
                        case CameraPosition.Left:
                            orientationName = "W";
                            break;
                        case CameraPosition.Center:
                            orientationName = "C";
                            break;
                        case CameraPosition.Right:
                            orientationName = "E";
                            break;
                        case CameraPosition.Back:
                            orientationName = "S";
                            break;
                        default:
                            orientationName = "?";
                            break;
                    }

                }



                // The suffix is only added when the position group has more than one camera.
                // IndexOf returns -1 if the instance is not in the list, which gives a suffix of
                // 0.
                if (orientation.Count() > 1)
                {
                 
                    // IndexOf uses the default equality of CameraConfiguration against the list
                    // built above.
                    var clickedCamIndex = orientation.IndexOf(cameraConfiguration);
                    orientationName = orientationName + $"{clickedCamIndex + 1}";
                }
            }
            return orientationName;
        }


        public virtual void ClearOverlaps()
        {
            foreach (var image in Images.Values)
            {
                image.ForwardOverlap = null;
                image.BackwardOverlap = null;
                image.RightSidelap.ClearOverlaps();
                image.LeftSidelap.ClearOverlaps();
            }
        }

        public Position TriggerPosition { get; private set; }
        public int LinePassId { get; private set; }
        public int ImageNo { get; private set; }
        public int PassNo { get; private set; }

        /// <summary>
        /// If true we have a system in which the oblique cameras are flipped their orientation name too
        /// so center actually points to pilot left
        /// </summary>
        public bool IsObliqueSwapped { get; private set; }

        /// <summary>
        /// Represents all the images that exist for this point, must match number of orientations (eg nadir+8+4)
        /// </summary>
        public Dictionary<int, ImageData> Images { get; private set; }

        public ImageData GetImage(CameraConfiguration orientation)
        {
            // The lookup is keyed by the corrected Id, so with swapped obliques this may return
            // another camera's image.
            Images.TryGetValue(GetCorrectedCameraOrientation(orientation), out var image);
            return image;
        }

        public ImageData GetGeographicalImage(CameraConfiguration orientation)
        {
            // This always applies the logical swap when IsObliqueSwapped is set, regardless of
            // UsePhysicalCameraOrientation.
            Images.TryGetValue(GetLogicalCameraOrientation(orientation).Id, out var image);
            return image;
        }

        
        
        /// <summary>
        /// Sets the incluseState
        /// </summary>
        /// <param name="newState"></param>
        public void SetIncludeStateForPoint(IncludedType newState)
        {
            IncludedState = newState;
            // Every image in the point receives the state, not just the active camera's image.
            foreach (var item in Images)
            {
                item.Value.IncludedState = newState;
            }
        }



        public string FullName => Parent.Name + " " + Name;

        public virtual string FullNameCompact 
        { 
            get
            {
                if(Images.Values.Any())
                {
                    // Dictionary order is not guaranteed, so any image may be chosen. Mission,
                    // line and pass are expected to be shared by all images of a point.
                    var image = Images.Values.ElementAt(0);
                    return $"M{image.MissionNo}-L{image.LineNo}-P{image.LinePass}-{image.NoInLine}";
                }
                return FullName;
            }
        }
     

        private ImageData GetImage(string cameraConfigName)
        {
            // Matches by configuration name, so the first image whose configuration has that name
            // is used.
            return Images.Values.FirstOrDefault(img => img.Configuration.Name == cameraConfigName);
        }
        public override void ChildChanged()
        {
            var image = GetImage(ActiveConfiguration);
            if (image != null)
            {
                // The backing field is written directly to avoid the setter, which would notify
                // the parent and recurse back into ChildChanged.
                _includedState = image.IncludedState;
            }

            UpdateUi();

            Parent?.ChildChanged();
        }


        public override int ActiveOrientation
        {
            get { return _activeOrientation; }
            set
            {
                // Deselect the old camera's image before switching, and reselect the new one
                // afterwards, so the highlight follows the active camera.
                if (IsHighLighted)
                {
                    UpdateIsSelected(false);
                }

                // Clear any leftover selection on all images, not just the previously active one.
                foreach (var camera in Images)
                {
                    if (camera.Value.IsSelected)
                    {
                        camera.Value.IsSelected = false;
                    }
                }

                _activeOrientation = value;

                ActiveConfiguration = CameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == _activeOrientation);

                if (IsHighLighted)
                {
                    UpdateIsSelected(true);
                }

                // This defaults to Included when the newly active camera has no image at this
                // point.
                _includedState = IncludedType.Included;

                var image = GetImage(ActiveConfiguration);
                if (image != null)
                {
                    _includedState = image.IncludedState;
                }

                // Tag visibility depends on the active camera's image, so it must be re-evaluated
                // after the switch.
                ApplyTagFilter();

                NotifyOfPropertyChange("IncludedState");
                NotifyOfPropertyChange("IncludedStateText");
            }
        }

        public override IncludedType IncludedState
        {
            get { return _includedState; }
            set
            {
                // When the active camera has no image, the state is kept only on the point.
                _includedState = value;
                var image = GetImage(ActiveConfiguration);
                if (image != null)
                {
                    image.IncludedState = _includedState;
                }
                NotifyOfPropertyChange("IncludedState");
                NotifyOfPropertyChange("IncludedStateText");
                // The parent recomputes its own state from its children after the change.
                Parent?.ChildChanged();
            }
        }

        public override string Notes
        {
            get
            {
                var image = GetImage(ActiveConfiguration);
                // An empty note is reported as null, so the tree shows nothing.
                if (image != null && image.Notes != "")
                {
                    return image.Notes;
                }

                return null;

            }
        }

        public override string TagsAsText
        {
            get
            {
                var image = GetImage(ActiveConfiguration);
                if (image != null)
                {                   
                    return image.TagsAsText;
                }
                return null;
            }          
        }

        public override string ProblemTagsAsText
        {
            get
            {
                var image = GetImage(ActiveConfiguration);
                if (image != null)
                {        
                    return image.ProblemTagsAsText;
                }
                return null;
            }
        }

        /// <summary>
        /// returns Bad if image flagged as bad
        /// </summary>
        public override string MarkedAsBad
        {
            get
            {
                var image = GetImage(ActiveConfiguration);
                if (image != null)
                {
                    // Returns the state name only when the logged image is marked Bad, and null
                    // otherwise.
                    if(image?.LoggedImage?.State == BasicLogLineParser.LoggedImageState.Bad)
                    {
                        return image.LoggedImage?.State.ToString();
                    }
                }
                return null;
            }
        }

        override protected void ApplyTagFilter()
        {
            // A null filter shows everything. A non-null empty filter hides every point.
            if(_tagFilter == null)
            {
                IsVisible = true;
                return;
            }

            var image = GetImage(ActiveConfiguration);

            if (image!=null)
            {
                foreach (var tag in _tagFilter)
                {
                    // A point is visible if its active image has any one of the filter tags.
                    if(image.Tags.Contains(tag))
                    {
                        IsVisible = true;
                        return;
                    }
                }
            }

            // Points with no image for the active camera are hidden whenever a filter is set.
            IsVisible = false;
        }

        override protected void UpdateIsSelected(bool isHighLighted)
        {
            var image = GetImage(ActiveConfiguration);
            if (image != null)
            {
                image.IsSelected = isHighLighted;
            }            
        }
    }
}
