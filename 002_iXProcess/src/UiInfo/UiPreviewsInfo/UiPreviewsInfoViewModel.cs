/*
 * Keeps the panel's list of preview sets in step with the project and the PreviewsManager, and
 * also serves as the progress bar that PreviewsManager uses while it generates previews. Project
 * load and save flags arrive through a DataEventDispatcher on the dispatcher of the constructing
 * thread. HandleDataEvent builds the list when both flags are set and clears it when the project
 * is unloaded. Events for created and removed sets add or drop set view models, and changes to an
 * image's preview set count are sent to every set. Each new set fills its membership on a
 * background task.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.PreviewsManagement;
using iXProcess.Project;
using DalveRix.DataEvents;
using P1WindowsFoundation.UiProgressBar;

namespace iXProcess.UiInfo.UiPreviewsInfo
{
	class UiPreviewsInfoViewModel : PropertyChangedBase, IDataEventHandler, IProgressBar
	{
		private string _progressText;
		private int _progress;
		private int _maxProgress;
		private bool _isProgressVisible;
		private readonly ProjectEventGroup _projectEventGroup;
		private readonly DataEventDispatcher _dataEventDispatcher;
		private readonly PreviewsManager _previewsManager;
		private readonly ProjectManager _projectManager;
		private ImageSelection _imageSelection;

		public ObservableCollection<PreviewSetViewModel> PreviewSets { get; } = new ObservableCollection<PreviewSetViewModel>();

		public UiPreviewsInfoViewModel(PreviewsManager previewsManager, ProjectManager projectManager, ProjectEventGroup projectEventGroup, ImageSelection imageSelection)
		{
			_projectEventGroup = projectEventGroup;
			_previewsManager = previewsManager;
			_projectManager = projectManager;
			_imageSelection = imageSelection;

			// CurrentDispatcher ties delivery to the thread that builds this object, so it must be
			// built on the UI thread.
			_dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher,
				DispatcherPriority.Normal);

			_projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kProjectLoaded);
			// Both flags use one client ID, so a change to either one makes HandleDataEvent check
			// both.
			_projectEventGroup.IsProjectStoredInFile.Subscribe(_dataEventDispatcher, (int)EventId.kProjectLoaded);

			_previewsManager.PreviewCreated += OnPreviewCreated;
			_previewsManager.SetCreated += OnSetCreated;
			_previewsManager.SetRemoved += OnSetRemoved;

			_projectManager.OnImageDataChanged += ImageDataChanged;

			_previewsManager.SetIProgressBarForPreviewsGeneration(this);
		}

		private void ImageDataChanged(ImageData image, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(ImageData.PreviewSetIdsCount))
			{
				foreach (var set in PreviewSets)
				{
					// The set matching the image's last preview set gains it as active. Every
					// other set drops it as active and drops it as a member if the image no longer
					// carries that set.
					if (image.LastPreviewSetId == set.SetId)
					{
						set.CheckForImageAdded(image);
					}
					else
					{
						set.CheckForActiveImageRemoved(image);
					}
				}
			}
		}

		private void OnSetRemoved(string setId)
		{
			var set = PreviewSets.FirstOrDefault((set) => set.SetId == setId);
			if (set != null)
			{
				PreviewSets.Remove(set);
				// ProgressText also serves as a status line for set changes.
				ProgressText = $"Removed Set \"{setId}\"";
			}
		}

		private void OnSetCreated(string setId)
		{
			var set = PreviewSets.FirstOrDefault((set) => set.SetId == setId);
			// The check prevents duplicates when a set already loaded by InitPreviewSets is
			// reported again.
			if (set == null)
			{
				IPreviewSet previewSet = _previewsManager.GetOrCreateSet(setId, "");
				CreateAndAddNewSetViewModel(previewSet);
			}
		}

		private void OnPreviewCreated(string setId, string imageUniqueId)
		{
		}


		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			if (clientId == (int)EventId.kProjectLoaded)
			{
				if (_projectEventGroup.IsProjectLoaded.Data &&
					_projectEventGroup.IsProjectStoredInFile.Data)
				{
					// A reload calls this again, and the duplicate checks in the add methods skip
					// sets already listed.
					InitPreviewSets();
				}
				else if (!_projectEventGroup.IsProjectLoaded.Data)
				{
					// A project that is loaded but not yet stored in a file leaves the list
					// unchanged.
					PreviewSets.Clear();
				}

				NotifyOfPropertyChange("ShowContent");
			}
		}

		private void InitPreviewSets()
		{
			foreach (var setId in _previewsManager.GetAllSets())
			{
				CreateAndAddNewSetViewModel(setId);
			}

			CreateAndAddOriginalSet();
		}

		private void CreateAndAddOriginalSet()
		{
			string setId = "Original";

			if (PreviewSets.Any((a) => a.SetId == setId))
			{
				return;
			}

			var vm = new PreviewSetViewModel(setId, setId, _previewsManager, _projectManager, this, _imageSelection);
			// Inserting at index 0 keeps "Original" at the top, above sets added earlier.
			PreviewSets.Insert(0, vm);

			ProgressText = $"Added Set: {setId}";

			// Filling runs off the UI thread and relies on SetImages taking its own lock.
			Task.Run(() =>
			{
				vm.SetImages(_projectManager.FullSet.Images.Values);
			});
		}

		private void CreateAndAddNewSetViewModel(IPreviewSet set)
		{
			if (PreviewSets.Any((a) => a.SetId == set.SetId))
			{
				return;
			}

			var vm = new PreviewSetViewModel(set.SetId, set.Name, _previewsManager, _projectManager, this, _imageSelection);
			PreviewSets.Add(vm);

			ProgressText = $"Added Set: {set.SetId}";

			Task.Run(() =>
			{
				// The Where query is lazy, so it is evaluated inside SetImages on the background
				// thread.
				var setImages = _projectManager.FullSet.Images.Values.Where((img) => img.HasSetId(set.SetId));
				vm.SetImages(setImages);
			});
		}	

		public void Close()
		{
			// Close is the only member that hides the bar again.
			IsProgressVisible = false;
			Progress = 0;
			ProgressText = "";
		}

		public Task SetTextAndProgress(string stepText, int step)
		{
			ProgressText = stepText;
			Progress = step;
			// The IProgressBar methods finish synchronously and return completed tasks.
			return Task.CompletedTask;
		}

		public Task UpdateProgress(int deltaStep, string stepText = null)
		{
			// A delta that takes Progress above 0 also makes the bar visible through the setter.
			Progress += deltaStep;
			if (stepText != null)
			{
				ProgressText = stepText;
			}
			return Task.CompletedTask;
		}

		public Task SetProgress(int step)
		{
			Progress = step;
			return Task.CompletedTask;
		}

		public Task IncrementProgress()
		{
			Progress += 1;
			return Task.CompletedTask;
		}

		public Task SetMax(int max)
		{
			MaxProgress = max;
			return Task.CompletedTask;
		}
		public int GetMax()
		{
			return MaxProgress;
		}

		public int GetProgress()
		{
			return Progress;
		}

		public string ProgressText
		{
			get
			{
				return _progressText;
			}
			set
			{
				Set(ref _progressText, value);
			}
		}

		public int Progress
		{
			get
			{
				return _progress;
			}
			set
			{
				Set(ref _progress, value);
				// Visibility is only ever switched on here, so SetProgress(0) leaves a bar that is
				// already visible on screen.
				if (_progress > 0)
				{
					IsProgressVisible = true;
				}
			}
		}

		public int MaxProgress
		{
			get
			{
				return _maxProgress;
			}
			set
			{
				Set(ref _maxProgress, value);
			}
		}

		public bool IsProgressVisible
		{
			get
			{
				return _isProgressVisible;
			}
			set
			{
				Set(ref _isProgressVisible, value);
			}
		}

		public bool ShowContent
		{
			get
			{
				// The content is shown while a project is loaded, even before it is stored in a
				// file.
				return _projectEventGroup.IsProjectLoaded.Data;
			}
		}

		private enum EventId
		{
			/// <summary>
			/// The single client ID shared by both project flag subscriptions.
			/// </summary>
			kProjectLoaded = 0,
		}
	}
}
