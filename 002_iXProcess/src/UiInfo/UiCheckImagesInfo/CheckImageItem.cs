/*
 * Wraps one image record as a bindable row in the check-images list and pairs it with a problem
 * text. The constructor subscribes to the record's change event. When the record's exclusion flag
 * changes, the row raises a change for Excluded and signals the event group's exclude-changed
 * event. Excluded reads and writes that flag directly on the record.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using VelvaTo;
using DalveRix.DataEvents;
using System.ComponentModel;

namespace iXProcess.UiInfo.UiCheckImagesInfo
{
    /// <summary>
    /// Represents an <see cref="iXProcess.Project.ImageData" /> shown in the list of check images.
    /// </summary>
    internal class CheckImageItem : PropertyChangedBase
    {
        private bool _isSelected;
        private ImageData _imageData;
        private readonly CheckImagesEventGroup _checkImageEventGroup;

        /// <summary>
        /// Only this initializer sets the field, so ShowExcluded returns true.
        /// </summary>
        private bool _showExcluded = true;

        public CheckImageItem(
            ImageData image,
            string issue,
            CheckImagesEventGroup checkImageEventGroup)
        {
            Problem = issue;
            _checkImageEventGroup = checkImageEventGroup;
            _imageData = image;

            image.OnImageDataChanged += OnImageDataChanged;
        }

        private void OnImageDataChanged(ImageData imageData, PropertyChangedEventArgs args)
        {
            // Changes to other properties of the record are ignored. Only the exclusion flag
            // reaches the UI and the event group.
            if (args.PropertyName == nameof(iXProcess.Project.ImageData.IsCheckImageExcluded))
            {
                NotifyOfPropertyChange("Excluded");
                _checkImageEventGroup.ExcludeCheckedImagesChanged.Signal();
            }
        }

        /// <summary>
        /// ImageName is computed and raises no change of its own, so callers must call this after
        /// the record's name or pass changes.
        /// </summary>
        public void UpdateName()
        {
            NotifyOfPropertyChange(() => ImageName);
        }

        public string ImageName
        {
            // For example, a nice name "North" with pass 3 gives "North Pass 3".
            get => Image.GeographicNiceName + " Pass " + Image.LinePass;
        }

        public string Problem { get; set; }

        public ImageData Image
        {
            get => _imageData;
        }

        public bool Excluded
        {
            get => _imageData.IsCheckImageExcluded;
            set
            {
                _imageData.IsCheckImageExcluded = value;
                NotifyOfPropertyChange("Excluded");
            }
        }

        public bool ShowExcluded
        {
            get => _showExcluded;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange("IsSelected");
            }
        }
    }
}
