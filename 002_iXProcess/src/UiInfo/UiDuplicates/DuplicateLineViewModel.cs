/*
 * Models one row of duplicate images and lets the user choose which of them is used:
 * DuplicateState 1 marks the chosen image, -1 the others, and 0 means no choice. The constructor
 * wraps each ImageData in a DuplicateImage for ImageList and subscribes to its
 * OnImageStateChanged, so include changes made elsewhere can reset the choice. Mouse handlers read
 * an image's unique ID from the sender Grid's Tag. They then either change the choice or report
 * focus through the owner's callbacks. After every state write, the owner's duplicate-state
 * callback runs once per image with that image's unique ID.
 */
using Caliburn.Micro;
using iXProcess.Project;
using iXProcess.UiImageTree;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static iXProcess.UiImageTree.FlightItem;

namespace iXProcess.UiInfo.UiDuplicates
{
    internal class DuplicateLineViewModel : PropertyChangedBase, IViewAware
    {
        public ObservableCollection<DuplicateImage> ImageList { get; set; } = new ObservableCollection<DuplicateImage>();

        private object? _view;
        private string _title;
        private bool _isInFocus;
        /// <summary>
        /// Set to true only while UseDuplicateImage rewrites states, so that OnPropertyChanged
        /// ignores any image state events raised during that window.
        /// </summary>
        private bool _duplicateUpdateInProgress = false;
        private List<ImageData> _images;


        /// <summary>
        /// Receives an image's unique ID after each DuplicateState write; a single choice change
        /// calls it once for every image in the row.
        /// </summary>
        private Action<string> _onDuplicateStateChanged;
        private Action<DuplicateLineViewModel, int> _onFocusChanged; //image index -1 means focus the title
        private Action<ImageData> _onUseEntireLine;
        private Action<ImageData> _onSelectEntireLine;
        private Action _onShowImageInTreeview;

        public DuplicateLineViewModel(string title, List<ImageData> images, Action<string> onDuplicateStateChanged, Action<DuplicateLineViewModel, int> onFocusChange,
            Action<ImageData> onUseEntireLine, Action<ImageData> onSelectEntireLine, Action onShowImageInTreeview)
        {
            Title = title;
            _images = images;
            _onDuplicateStateChanged = onDuplicateStateChanged;
            _onFocusChanged = onFocusChange;
            _onUseEntireLine = onUseEntireLine;
            _onSelectEntireLine = onSelectEntireLine;
            _onShowImageInTreeview = onShowImageInTreeview;

            foreach (ImageData image in _images)
            {
                ImageList.Add(new DuplicateImage(image, this));

                // Any state change on one image re-checks the whole row in OnPropertyChanged.
                image.OnImageStateChanged += OnPropertyChanged;
            }

            // When the list is non-empty, this replaces the title argument with the first image's
            // GeographicNiceName; with an empty list the passed title stays.
            UpdateTitle();
        }

        public void UpdateTitle()
        {
            if (_images.Count > 0)
            {
                Title = _images[0].GeographicNiceName + ": ";
            }
        }

        private void OnPropertyChanged()
        {
            // While Shift is held the user is making a choice by Shift-click or Shift-drag, so the
            // check is skipped and that choice stands.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                return;
            }

            if (_duplicateUpdateInProgress == true)
            {
                return;
            }

            int numAll = _images.Count;
            int numIncluded = _images.Count(i => i.IncludedState == IncludedType.Included);
            int numActive = _images.Count(i => i.DuplicateState == 1);

            // The choice is cleared when some images are active but fewer than are included, or
            // when every image is included. Example: 3 images, 2 included, 1 active gives 1 < 2
            // and clears; 1 included with 1 active is kept.
            if ((numActive < numIncluded && numActive != 0) || numIncluded == numAll)
            {
                UseNoDuplicateImages();
            }
        }

        public void AttachView(object view, object context = null)
        {
            _view = view;
            // ViewAttached is raised with null event args.
            ViewAttached?.Invoke(this, null);
        }

        public object GetView(object? context = null)
        {
            return _view;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        //--------------------

        public bool UseImageWithSameLinePass(ImageData image)
        {
            // If linepass already exists, set that as the active one which will include it

            foreach (ImageData img in _images)
            {
                // Matches on MissionNo, LineNo and LinePass together. The first match becomes the
                // chosen image and the rest get -1; with no match nothing changes and false is
                // returned.
                if (img.MissionNo == image.MissionNo &&
                    img.LineNo == image.LineNo &&
                    img.LinePass == image.LinePass)
                {
                    UseDuplicateImage(img.UniqueID);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same three-field match as UseImageWithSameLinePass, but only returns the first
        /// hit or null, without touching any state.
        /// </summary>
        public ImageData? GetImageWithSameLinePass(ImageData image)
        {
            foreach (ImageData img in _images)
            {
                if (img.MissionNo == image.MissionNo &&
                    img.LineNo == image.LineNo &&
                    img.LinePass == image.LinePass)
                {
                    return img;
                }
            }

            return null;
        }

        public void OnMouseDownTitle(object sender, object context)
        {
            // Index -1 asks the owner to focus this row's title rather than an image.
            _onFocusChanged.Invoke(this, -1);
        }

        public void OnMouseDown(object sender, object context, System.Windows.Input.MouseButtonEventArgs args)
        {
            // Only left-button presses are handled, and the sender Grid's Tag is expected to hold
            // the image's unique ID.
            if (args.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                return;
            }

            System.Windows.Controls.Grid senderGrid = sender as System.Windows.Controls.Grid;
            if (senderGrid != null)
            {
                string imageUniqueID = senderGrid.Tag.ToString();
                // Shift plus left click chooses the clicked image; also holding Alt clears the
                // choice for the whole row instead.
                if (args.ChangedButton == System.Windows.Input.MouseButton.Left && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift)))
                {
                    if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt))
                    {
                        UseNoDuplicateImages();
                    }
                    else
                    {
                        //we clicked one of our images, and we are not holding down the alt key so use 'real click' to select which images to include in the avg

                        try
                        {
                            string uniqueId = senderGrid.Tag.ToString();
                            UseDuplicateImage(uniqueId);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogWarning("Unable to find unique id of duplicate image" + ex.Message);
                        }
                    }
                }
                else
                {
                    try
                    {
                        if (imageUniqueID == null)
                            return;
                        string uniqueId = imageUniqueID;
                        // Stays -1 when no image has this ID, so the callback gets the title
                        // index; if IDs repeat, the last match wins.
                        int imageIndex = -1;
                        for (int i = 0; i < Images.Count; i++)
                        {
                            if (Images[i].UniqueID == uniqueId)
                                imageIndex = i;
                        }

                        _onFocusChanged.Invoke(this, imageIndex);
                    }
                    catch (Exception)
                    {
                        Logger.LogWarning("Unexpected image unique id: " + imageUniqueID);
                    }
                }
            }
        }

        public void OnMouseEnter(object sender)
        {
            System.Windows.Controls.Grid senderGrid = sender as System.Windows.Controls.Grid;
            // Moving over an image with the left button and Shift held applies the same
            // choose-or-clear rule as a Shift-click, so one drag can move the choice along the
            // row.
            if (senderGrid != null && System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift)))
            {
                string imageUniqueID = senderGrid.Tag.ToString();

                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt))
                {
                    UseNoDuplicateImages();
                }
                else
                {
                    //we clicked one of our images, and we are not holding down the alt key so use 'real click' to select which images to include in the avg

                    try
                    {
                        string uniqueId = senderGrid.Tag.ToString();
                        UseDuplicateImage(uniqueId);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning("Unable to find unique id of duplicate image" + ex.Message);
                    }
                }
            }
        }

        public void OnMouseLeave(object sender)
        {

        }

        public void OnUseImage(DuplicateImage image)
        {
            UseDuplicateImage(image.UniqueID);
        }

        public void OnUseNoImage()
        {
            UseNoDuplicateImages();
        }

        public void OnUseEntireLine(ImageData image)
        {
            // Forwarded unchanged to the owner, and skipped when no callback was given.
            _onUseEntireLine?.Invoke(image);
        }

        public void OnSelectEntireLine(ImageData image)
        {
            _onSelectEntireLine?.Invoke(image);
        }

        public void ShowImageInTreeview()
        {
            _onShowImageInTreeview?.Invoke();
        }


        //----------------------------------------------------

        private void UseDuplicateImage(string uniqueId)
        {
            Logger.LogDebug("uniqueID=" + uniqueId);
            // Suppresses OnPropertyChanged while the states below are being written, so a
            // half-updated row is not judged and reset.
            _duplicateUpdateInProgress = true;

            foreach (ImageData image in _images)
            {
                if (uniqueId == image.UniqueID)
                {
                    // Only the image with this ID gets 1 and every other image gets -1, so an
                    // unknown ID leaves all images at -1.
                    image.DuplicateState = 1;
                    _onDuplicateStateChanged.Invoke(image.UniqueID);
                }
                else
                {
                    image.DuplicateState = -1;
                    _onDuplicateStateChanged.Invoke(image.UniqueID);
                }
            }

            _duplicateUpdateInProgress = false;
        }

        private void UseNoDuplicateImages()
        {
            foreach (ImageData image in _images)
            {
                // State 0 means no chosen image; the owner is notified once per image, and the
                // in-progress flag is not set here.
                image.DuplicateState = 0;
                _onDuplicateStateChanged.Invoke(image.UniqueID);
            }
        }

        public string Title
        {
            get { return _title; }
            // Set from PropertyChangedBase raises the change notification that the view binds to.
            set { Set(ref _title, value); }
        }

        public bool IsInFocus
        {
            get { return _isInFocus; }
            set { Set(ref _isInFocus, value); }
        }

        public List<ImageData> Images
        {
            // Returns the same list passed to the constructor, which OnMouseDown also uses to turn
            // an ID into a focus index.
            get { return _images; }
        }
    }
}
