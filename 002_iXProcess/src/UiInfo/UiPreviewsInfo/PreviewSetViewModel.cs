/*
 * Tracks, for one preview set, the IDs of images that belong to it and of "active" images whose
 * last preview set is this one. SetImages may run on a background task, so every change to the two
 * hash sets happens under one lock. Change notifications for Description and Visibility are raised
 * after the lock is released. The commands forward to ImageSelection and PreviewsManager.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using iXProcess.PreviewsManagement;
using iXProcess.Project;
using P1WindowsFoundation.UiProgressBar;

namespace iXProcess.UiInfo.UiPreviewsInfo
{
	class PreviewSetViewModel : PropertyChangedBase
	{
		private readonly PreviewsManager _previewsManager;
		private readonly ProjectManager _projectManager;
		private readonly IProgressBar _progress;
		private ImageSelection _imageSelection;

		private readonly object _lock = new object();
		private readonly HashSet<string> _images = new HashSet<string>();
		private readonly HashSet<string> _activeImages = new HashSet<string>();

		public PreviewSetViewModel(string setId, string setName, PreviewsManager previewsManager, ProjectManager projectManager, IProgressBar progress, ImageSelection imageSelection)
		{
			SetId = setId;
			SetName = setName;
			_previewsManager = previewsManager;
			_projectManager = projectManager;
			_progress = progress;
			_imageSelection = imageSelection;
		}
		public void OnSelectActiveImages()
		{
			List<string> activeImages;
			lock (_lock)
			{
				// Copies the IDs under the lock, so SelectImages works on a snapshot outside it.
				activeImages = _activeImages.ToList();
			}
			_imageSelection.SelectImages(activeImages);
			// An empty ID is passed so that no image is focused after the selection.
			_imageSelection.SetFocusedImage("");
		}
		public void OnSetPreviewSetToImages()
		{
			_previewsManager.SetPreviewSet(SetId, _progress);
		}

		public void SetImages(IEnumerable<ImageData> images)
		{
			lock (_lock)
			{
				// Only _images is cleared, so active IDs added by earlier calls stay in
				// _activeImages.
				_images.Clear();
				foreach (var img in images)
				{
					_images.Add(img.UniqueID);
					if (img.LastPreviewSetId == SetId)
					{
						_activeImages.Add(img.UniqueID);
					}
				}
			}

			NotifyOfPropertyChange("Description");
			NotifyOfPropertyChange("Visibility");
		}

		public void CheckForImageAdded(ImageData image)
		{
			lock (_lock)
			{
				// Callers invoke this only when the image's last preview set is this one, so the
				// image is both a member and active.
				if (!_activeImages.Contains(image.UniqueID))
				{
					_activeImages.Add(image.UniqueID);
				}

				if (!_images.Contains(image.UniqueID))
				{
					_images.Add(image.UniqueID);
				}
			}

			NotifyOfPropertyChange("Description");
			NotifyOfPropertyChange("Visibility");
		}

		public void CheckForActiveImageRemoved(ImageData image)
		{
			lock (_lock)
			{
				if (_activeImages.Contains(image.UniqueID))
				{
					_activeImages.Remove(image.UniqueID);
				}
			}

			// The lock is reentrant, so a nested call from this thread does not block. If the
			// image lost this set, it is dropped from _images and this method runs again; that
			// second pass finds the ID in neither set and stops.
			CheckForImageRemoved(image);

			NotifyOfPropertyChange("Description");
			NotifyOfPropertyChange("Visibility");
		}

		private void CheckForImageRemoved(ImageData image)
		{
			// "Original" stands for the full image list, so an image never leaves it through
			// HasSetId.
			if (SetId == "Original")
			{
				return;
			}

			lock (_lock)
			{
				if (!image.HasSetId(SetId) && _images.Contains(image.UniqueID))
				{
					_images.Remove(image.UniqueID);
					CheckForActiveImageRemoved(image);
				}
			}
		}

		public string SetId { get; }

		public string SetName { get; }

		public string Description
		{
			get
			{
				return $"{_numOfImages} images, {_numOfActiveImages} active images";
			}
		}

		public bool Visibility
		{
			get
			{
				// A set with no images is hidden.
				return _numOfImages > 0;
			}
		}

		private int _numOfImages
		{
			get
			{
				return _images.Count;
			}
		}

		private int _numOfActiveImages
		{
			get
			{
				return _activeImages.Count;
			}
		}
	}
}
