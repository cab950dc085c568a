/*
 * Models one node of the flight image tree as a bindable item that holds its children, its parent
 * and its own inclusion, highlight, quality and display state. Changes flow upward: setting
 * IncludedState or IsOK, or a highlight change, calls the parent's ChildChanged, which recomputes
 * the parent's aggregate and so notifies the next parent up. Highlighting is also tracked across
 * every tree in the static SelectedFlightItems and DirtyFlightItems sets. Camera colors depend on
 * OkMode: GetColor checks one camera image of a capture point, GetStrokeColor adds the selection
 * color, and UpdateItemColors writes the result into a TreeViewCameraItem. Children must be
 * attached through Add so that Parent is set and the upward propagation reaches them.
 */
using System.Collections.ObjectModel;
using iXProcess.Project;
using VelvaTo.CameraSystem;
using CameraConfiguration = VelvaTo.CameraSystem.CameraConfiguration;
using DalveRix.Logging;
using System;
using Caliburn.Micro;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace iXProcess.UiImageTree
{
	abstract class FlightItem: PropertyChangedBase
	{
		/// <summary>
		/// ChildChanged produces Mixed when children disagree; IncludedStateText shows Excluded as
		/// "-", Mixed as "±" and every other value as a blank.
		/// </summary>
		public enum IncludedType {Included, Excluded, Mixed, Deselected, None};
		/// <summary>
		/// The mode decides which image property IsCalculatedOK and GetColor test; it is stored per
		/// item, so different items can be judged under different modes.
		/// </summary>
		public enum OkModeType {Present, Duplicate, Overlap, Position, CheckImages, Adjustments, ProcessImages, ColorBalancing};
		/// <summary>
		/// Shared by all items: the Present check compares a capture point's image count with
		/// Cameras.Count, and UpdateItemColors hides camera items whose configuration is not in
		/// Cameras.
		/// </summary>
		public static CameraSystemConfiguration CameraSystemConfiguration { get; set; } = new CameraSystemConfiguration();

		public ObservableCollection<FlightItem> Children { get; } = new ObservableCollection<FlightItem>();

		/// <summary>
		/// Global across all trees and kept in step by the IsHighLighted setter, which adds an item
		/// when it becomes highlighted and removes it when it stops.
		/// </summary>
		public static HashSet<FlightItem> SelectedFlightItems = new HashSet<FlightItem>();
		/// <summary>
		/// Every highlight change adds the item here; nothing in this class removes entries.
		/// </summary>
		public static HashSet<FlightItem> DirtyFlightItems = new HashSet<FlightItem>();

		/// <summary>
		/// Keyed by the status codes used below plus 10 for the selection brush. It is static and
		/// filled from Application.Current.Resources by the first constructed item, so the
		/// application and its resources must exist before any item is created.
		/// </summary>
		private static readonly Dictionary<int, SolidColorBrush> _colorList = new Dictionary<int, SolidColorBrush>();
		private static readonly SolidColorBrush _transparentBrush = new SolidColorBrush(Colors.Transparent);
		private static readonly SolidColorBrush _blackBrush = new SolidColorBrush(Colors.Black);		// -1: capture point is bad    0: not evaluated
		private static readonly SolidColorBrush _whiteBrush = new SolidColorBrush(Colors.White);		// -2: image not present        1: capture point is good
		private static readonly Thickness _thickness1 = new Thickness(1);
		private static readonly Thickness _thickness2 = new Thickness(2);
		public BindableCollection<TreeViewCameraItem> TreeViewCameras { get; set; } = new BindableCollection<TreeViewCameraItem>();

		/// <summary>
		/// The backing field is assigned instead of ActiveOrientation because that setter calls
		/// UpdateUi, which would run virtual overrides before the derived constructor body has run.
		/// </summary>
		public FlightItem(string type, string name, int no, CameraConfiguration activeConfiguration)
		{
			Type = type;
			Name = name;
			Number = no;
			_activeOrientation = activeConfiguration.Id;
			ActiveConfiguration = activeConfiguration;

			// IsLine, IsMission and IsCapturePoint are get-only, so the constructor is the only
			// place they can be set; an item of any other runtime type leaves all three false.
			switch (this)
			{
				case LinePass _:
					IsLine = true;
					break;
				case Mission _:
					IsMission = true;
					break;
				case CapturePointPass _:
					IsCapturePoint = true;
					break;
			}

			if (_colorList.Count == 0)
			{
				_colorList.Add(0, Application.Current.Resources["ColorNoneBrush"] as SolidColorBrush);
				_colorList.Add(-2, Application.Current.Resources["ColorNotPresentBrush"] as SolidColorBrush);
				_colorList.Add(-1, Application.Current.Resources["ColorBadBrush"] as SolidColorBrush);
				_colorList.Add(1, Application.Current.Resources["ColorOKBrush"] as SolidColorBrush);
				_colorList.Add(10, Application.Current.Resources["SelectionBrush"] as SolidColorBrush);
			}
		}

		public virtual string GetCorrectedCameraConfigurationName(CameraConfiguration cameraConfiguration)
		{
			return cameraConfiguration.Name;
		}

		/// <summary>
		/// GetStrokeColor compares this result with ActiveConfiguration.Id to decide whether a
		/// camera may show the selection color; the base returns the Id unchanged.
		/// </summary>
		public virtual int GetCorrectedCameraOrientation(CameraConfiguration cameraConfiguration)
		{
			return cameraConfiguration.Id;
		}

		public virtual CameraConfiguration GetLogicalCameraOrientation(CameraConfiguration cameraConfiguration)
		{
			return cameraConfiguration;
		}

		/// <summary>
		/// UpdateGeographicalName stores this value as each camera item's GeographicalName; the
		/// base simply reuses the configuration name.
		/// </summary>
		public virtual string GetGeographicalOrientation(CameraConfiguration cameraConfiguration)
		{
			return cameraConfiguration.Name;
		}


		/// <summary>
		/// Re-runs the tag filter and raises change notifications for the computed properties so
		/// bindings re-read them; reading IsOK then recomputes it through IsCalculatedOK. Only
		/// capture points also recolor their camera items.
		/// </summary>
		public void UpdateUi()
		{
			ApplyTagFilter();
			NotifyOfPropertyChange("IncludedState");
			NotifyOfPropertyChange("IncludedStateText");
			NotifyOfPropertyChange("IsOK");
			NotifyOfPropertyChange("Notes");
			NotifyOfPropertyChange("TagsAsText");
			NotifyOfPropertyChange("ProblemTagsAsText");
			NotifyOfPropertyChange("MarkedAsBad");
			switch (this)
			{
				case CapturePointPass picture:
					foreach (var cameraItem in picture.TreeViewCameras)
					{
						UpdateItemColors(cameraItem);
					}
					break;
				case LinePass _:
					break;
			}
		}

		/// <summary>
		/// Brushes are compared by reference with the _colorList entries, which works because
		/// GetStrokeColor only returns those instances. Example: a bad camera gets the bad brush as
		/// stroke and background; a highlighted camera gets the selection stroke, a transparent
		/// background and thickness 2; any other gets thickness 1. Text is white in both branches.
		/// </summary>
		public void UpdateItemColors(TreeViewCameraItem item)
		{
			item.StrokeColor = GetStrokeColor(item.CameraConfiguration);
			item.ShowCamera = CameraSystemConfiguration.Cameras.Contains(item.CameraConfiguration);
			if (item.StrokeColor == _colorList[-1])  // bad
			{
				item.BackgroundColor = item.StrokeColor;
				item.TextColor = _whiteBrush;
			}
			else
			{
				item.BackgroundColor = _transparentBrush;
				item.TextColor = _whiteBrush;
			}

			if (item.StrokeColor == _colorList[10]) // highlighted
				item.StrokeThickness = _thickness2;
			else
				item.StrokeThickness = _thickness1;
			item.NotifyAll();
		}


		/// <summary>
		/// Aggregates the children into this item. Example: children Included, Included, Excluded
		/// give Mixed; all Excluded give Excluded. IsOK becomes false if any child reports false.
		/// With no children nothing changes. Both setters call the parent's ChildChanged
		/// (IncludedState only when its value changes), so a change climbs toward the root.
		/// </summary>
		public virtual void ChildChanged()
		{
			if (Children.Count == 0)
				return;

			IncludedType state = Children[0].IncludedState;
			foreach (FlightItem child in Children)
			{
				if (child.IncludedState != state)
				{
					state = IncludedType.Mixed;
					break;
				}
			}

			IncludedState = state;

			bool isOK = true;
			foreach (FlightItem child in Children)
			{
				if (!child.IsOK)
				{
					isOK = false;
					break;
				}
			}

			IsOK = isOK;
		}

		/// <summary>
		/// Descends into every child regardless; with ifHighlighted true only highlighted nodes
		/// change, so a highlighted grandchild under an unhighlighted parent is still set. Each
		/// change bubbles up, which can leave unhighlighted ancestors Mixed.
		/// </summary>
		public void SetIncludedStateForAll(IncludedType newState, bool ifHighlighted = false)
		{
			if (!ifHighlighted || IsHighLighted)
			{
				IncludedState = newState;
			}
			foreach (FlightItem child in Children)
			{
				child.SetIncludedStateForAll(newState, ifHighlighted);
			}
		}

		/// <summary>
		/// Passing false clears the whole global selection through SelectNone, including items
		/// outside this subtree; passing true highlights this item and all descendants.
		/// </summary>
		public void SetIsHighLightedForAll(bool value)
		{
			if (!value)
			{
                SelectNone();
            }
            else
			{
                IsHighLighted = value;

				foreach (FlightItem child in Children)
				{
					child.SetIsHighLightedForAll(value);
				}
			}
		}

        /// <summary>
        /// Unlike SetIsHighLightedForAll, false only clears this subtree and leaves highlighted
        /// items elsewhere untouched.
        /// </summary>
        public void SetIsHighLighted(bool value)
        {
			IsHighLighted = value;
            foreach (FlightItem child in Children)
            {
				child.SetIsHighLighted(value);
            }
        }

        public static void SelectNone()
        {
            // Iterates a copy because clearing IsHighLighted removes the item from
            // SelectedFlightItems, and changing a HashSet while enumerating it throws
            // InvalidOperationException.
            foreach (var flightItem in new HashSet<FlightItem>(SelectedFlightItems))
            {
                flightItem.IsHighLighted = false;
                flightItem.UpdateUi();
            }
        }

		/// <summary>
		/// Pre-order: the action runs on this item before any of its descendants.
		/// </summary>
		public void ExecuteForAll(Action<FlightItem> func)
		{
			func(this);
			foreach (FlightItem child in Children)
			{
				child.ExecuteForAll(func);
			}
		}

		/// <summary>
		/// Items that are not capture points return the value stored by ChildChanged or the IsOK
		/// setter. Capture points are judged for the current OkMode, and any image failing the
		/// check gives false; an empty image set passes in every mode other than Present. Example:
		/// Present with 3 images and 4 configured cameras gives false. ColorBalancing inspects only
		/// the image under ActiveOrientation and passes when that image is absent.
		/// </summary>
		private bool IsCalculatedOK()
		{
			CapturePointPass capturePoint = this as CapturePointPass;
			if (capturePoint == null)
				return _isOK;
			switch (_okMode)
			{
				case OkModeType.Present:
					if (capturePoint.Images.Count < CameraSystemConfiguration.Cameras.Count) return false;
					break;
				case OkModeType.Duplicate:
					foreach (var image in capturePoint.Images)
					{
						if (image.Value.IsDuplicateInWorkingSet && image.Value.DuplicateState == 0) return false;
					}
					break;
				case OkModeType.Position:       // deactivated in mission quality control, because 
					foreach (var image in capturePoint.Images)                  // multi stage alignment is not applciable to flight
					{
						if (!image.Value.IsPositionOK && !image.Value.IsPositionApproved) return false;
					}
					break;
				case OkModeType.CheckImages:
					foreach (var image in capturePoint.Images)
					{
						if (image.Value.ProblemTags.Any() && !image.Value.IsCheckImageExcluded) return false;
					}
					break;
				case OkModeType.Adjustments:
					foreach (var image in capturePoint.Images)
					{
						if (!image.Value.IsColorAdjusted) return false;
					}
					break;
				case OkModeType.Overlap:			// deactivated in mission quality control
					foreach (var image in capturePoint.Images.Values)
					{
						if (!image.AllOverlapsApproved) return false;
					}
					break;
				case OkModeType.ProcessImages:
					foreach (var image in capturePoint.Images)
					{
						if (!image.Value.IsProcessed) return false;
					}
					break;
                case OkModeType.ColorBalancing:	//We only check the input images
                    if (capturePoint.Images.ContainsKey(ActiveOrientation) && !capturePoint.Images[ActiveOrientation].IsColorBalanced)
                        return false;
                    break;
            }
			return true;
		}

		protected virtual void ApplyTagFilter() { }

		/// <summary>
		/// Non-capture items always get the none brush. A missing image shows as not present in
		/// every mode except Present, where it counts as bad; Overlap only checks presence, so an
		/// existing image is good there. Any mode-specific failure gives bad, otherwise good.
		/// </summary>
		public SolidColorBrush GetColor(int orientation)
		{
			CapturePointPass capturePoint = this as CapturePointPass;
			if (capturePoint == null)
				return _colorList[0];
			switch (_okMode)
			{
				case OkModeType.Present:
					if (!capturePoint.Images.ContainsKey(orientation))
						return _colorList[-1];		// bad
					break;
				case OkModeType.Duplicate:
					if (!capturePoint.Images.ContainsKey(orientation))
						return _colorList[-2];		// not present
					ImageData image = capturePoint.Images[orientation];
					if (image.IsDuplicateInWorkingSet && image.DuplicateState == 0)
						return _colorList[-1];		// bad
					break;
				case OkModeType.Overlap:			// deactivated in mission quality control
					if (!capturePoint.Images.ContainsKey(orientation))
						return _colorList[-2];

					break;
				case OkModeType.CheckImages:
					if (!capturePoint.Images.ContainsKey(orientation))
						return _colorList[-2];		// not present
					ImageData imageCheck = capturePoint.Images[orientation];
					if (imageCheck.ProblemTags.Any() && !imageCheck.IsCheckImageExcluded)
						return _colorList[-1];		// bad
					break;
				case OkModeType.Adjustments:
					if (!capturePoint.Images.ContainsKey(orientation))
						return _colorList[-2];		// not present
					if (!capturePoint.Images[orientation].IsColorAdjusted)
						return _colorList[-1];						//bad
					break;
				case OkModeType.Position:			// deactivated in mission quality control
					if (!capturePoint.Images.ContainsKey(orientation))
						return _colorList[-2];		// not present
					ImageData imagePosition = capturePoint.Images[orientation];
					if (!imagePosition.IsPositionOK && !imagePosition.IsPositionApproved)
						return _colorList[-1];		// bad
					break;
				case OkModeType.ProcessImages:
					if (!capturePoint.Images.ContainsKey(orientation))
						return _colorList[-2];		// not present
					if (!capturePoint.Images[orientation].IsProcessed)
						return _colorList[-1];		// bad
					break;
				case OkModeType.ColorBalancing:
                    if (!capturePoint.Images.ContainsKey(orientation))
                        return _colorList[-2];		// not present
                    if (!capturePoint.Images[orientation].IsColorBalanced)
                        return _colorList[-1];      // bad
                    break;
            }
			return _colorList[1];						//good
		}

        /// <summary>
        /// Return the stroke color for the camera of the given configuration.
        /// </summary>
        public SolidColorBrush GetStrokeColor(CameraConfiguration configuration)
        {
            // Highlighted non-capture items always show the selection brush. A highlighted capture
            // point shows it only on a camera whose image exists and whose corrected orientation
            // equals ActiveConfiguration.Id. Example: active Id 2 with images for Ids 1 and 2
            // gives camera 2 the selection brush and camera 1 its GetColor status. Hidden items
            // read as not highlighted and keep status colors.
            CapturePointPass capturePoint = this as CapturePointPass;
            int orientation = configuration.Id;
            if (capturePoint == null)
            {
                return IsHighLighted ? _colorList[10] : GetColor(orientation);
            }

			// capture point
			if (capturePoint.Images.ContainsKey(orientation) && GetCorrectedCameraOrientation(configuration) == ActiveConfiguration.Id)
			{
				return IsHighLighted ? _colorList[10] : GetColor(orientation);
			}

            return GetColor(orientation);
        }

        /// <summary>
        /// Hook called by the IsHighLighted setter after every change; the base does nothing.
        /// </summary>
        protected virtual void UpdateIsSelected(bool isHighLighted) { }
		public string Name { get; set; }
		public string Type { get; set; }
		public int Number { get; set; }

		protected string _info = "";
		public string Info
		{
			get => _info;
			set => Set(ref _info, value);
		}

		protected string _infoToolTip = "";
		public string InfoToolTip 
		{ 
			get => _infoToolTip;
			set => Set(ref _infoToolTip, value);
		}

		protected string _noOfSelections = "";

		public string NoOfSelections
		{
			get => _noOfSelections;
			set => Set(ref _noOfSelections, value);
		}

		protected string _noOfHidden = "";

		public string NoOfHidden
		{
			get => _noOfHidden;
			set => Set(ref _noOfHidden, value);
		}

		protected int _activeOrientation;
		/// <summary>
		/// The setter calls UpdateUi even when the value is unchanged and raises no notification
		/// for ActiveOrientation itself.
		/// </summary>
		public virtual int ActiveOrientation
		{
			get => _activeOrientation;
			set
			{
				_activeOrientation = value;
				UpdateUi();
			}
		}

		public virtual CameraConfiguration ActiveConfiguration { get; set; }

		public int Index { get; set; }

		private bool _isHighLighted;
		public bool IsHighLighted
		{
			// Reads false while the item is hidden, but the stored flag is kept, so the item
			// reports highlighted again once it becomes visible.
			get => _isHighLighted & _isVisible;
			set
			{
				// Set compares against the raw field, not the visibility-masked getter, and
				// returns true only on a change, so repeated assignments skip the bookkeeping
				// below.
				if (Set(ref _isHighLighted, value))
				{
                    // Exceptions here are only logged; the new flag stays stored and the steps
                    // after the failing one are skipped.
                    try
                    {
                        Parent?.ChildChanged();

                        if (_isHighLighted)
                        {
                            SelectedFlightItems.Add(this);
                        }
                        else
                        {
                            SelectedFlightItems.Remove(this);

                        }

                        DirtyFlightItems.Add(this);
                        UpdateIsSelected(_isHighLighted);
                    }
                    catch (Exception e)
                    {
						// Do not show the user, just logging is fine.
						Logger.LogWarning("Could not set IsHighlighted on flight item. " + e.Message);
                    }
                }
            }
		}

		private bool _isInFocus;
		public bool IsInFocus
		{
			get { return _isInFocus; }
			set { Set(ref _isInFocus, value); }
		}

		private bool _isProblematic;
		public bool IsProblematic
		{
			get { return _isProblematic; }
			set { Set(ref _isProblematic, value); }
		}

		private bool _isItemExpanded;
		public bool IsItemExpanded
		{
			get { return _isItemExpanded; }
			set { Set(ref _isItemExpanded, value); }
        }

		private bool _usePhysicalCameraOrientation;
		public virtual bool UsePhysicalCameraOrientation
		{
			get { return _usePhysicalCameraOrientation; }
			set
			{
				// For capture points each camera item is renamed to its physical configuration
				// name or its geographical name, and the list is then rebuilt sorted by that name.
				Set(ref _usePhysicalCameraOrientation, value);
				switch (this)
				{
					case CapturePointPass picture:
						foreach (TreeViewCameraItem cameraItem in picture.TreeViewCameras)
						{
							cameraItem.Name = _usePhysicalCameraOrientation ? cameraItem.CameraConfiguration.Name : cameraItem.GeographicalName;
							cameraItem.NotifyName();
						}
						// ToList takes a snapshot first; OrderBy is lazy, so without it the Clear
						// below would empty the source before AddRange reads it.
						IEnumerable<TreeViewCameraItem> treeViewCameras = TreeViewCameras.ToList().OrderBy(cam => cam.Name);
						TreeViewCameras.Clear();
						TreeViewCameras.AddRange(treeViewCameras);

						break;
					case LinePass _:
						break;
				}
			}
        }

        public string IncludedStateText
		{
			get
			{
				switch (IncludedState)
				{
					case(IncludedType.Excluded):
						return "-";
					case (IncludedType.Included):
						return " ";
					case (IncludedType.Mixed):
						return "±";
					default:
						return " ";
				}
			}
		}

		protected IncludedType _includedState;
		public virtual IncludedType IncludedState
		{
			get => _includedState;
			set
			{
				// Only an actual change notifies and calls the parent's ChildChanged, so
				// reassigning the same state does not bubble.
				if (_includedState != value)
				{
					Set(ref _includedState, value);
					NotifyOfPropertyChange("IncludedStateText");
					Parent?.ChildChanged();
				}
			}
		}

		private bool _showLineInfo;
		public bool ShowLineInfo
		{
			get { return _showLineInfo; }
			set { Set(ref _showLineInfo, value); }
		}

		private bool _showNotesInfo;
		public bool ShowNotesInfo
		{
			get { return _showNotesInfo; }
			set { Set(ref _showNotesInfo, value); }
		}

		private bool _showTagInfo;
		public bool ShowTagInfo
		{
			get { return _showTagInfo; }
			set { Set(ref _showTagInfo, value); }
		}

		private bool _showCameraInfo;
		public bool ShowCameraInfo
		{
			get { return _showCameraInfo; }
			set { Set(ref _showCameraInfo, value); }
		}

		private bool _showMarkedAsBadInfo;
		public bool ShowMarkedAsBadInfo
		{
			get { return _showMarkedAsBadInfo; }
			set { Set(ref _showMarkedAsBadInfo, value); }
		}

		/// <summary>
		/// These get-only virtual properties read as null unless a derived item overrides them;
		/// UpdateUi raises change notifications for them.
		/// </summary>
		public virtual string Notes
		{
			get;
		}

		public bool IsCapturePoint
		{
			get;
		}

		public bool IsLine
		{
			get;
		}

		public bool IsMission
		{
			get;
		}

		public virtual string TagsAsText
		{
			get;
		}

		public virtual string ProblemTagsAsText
		{
			get;
		}

		public virtual string MarkedAsBad
		{
			get;
		}

		/// <summary>
		/// Defaults to true. The setter stores the value and calls the parent's ChildChanged even
		/// when nothing changed; capture points ignore the stored value because the getter computes
		/// it from their images.
		/// </summary>
		private bool _isOK = true;
		public bool IsOK
		{
			 get { return IsCalculatedOK(); }
			set
			{
				Set(ref _isOK, value);
				Parent?.ChildChanged();
			}
		}

		private bool _isVisible = true;
		public bool IsVisible
		{
			get => _isVisible;
			// Only derived items can change visibility; it masks IsHighLighted.
			protected set => Set(ref _isVisible, value);
		}

		/// <summary>
		/// Write-only: storing a list immediately re-runs ApplyTagFilter, which derived items
		/// implement.
		/// </summary>
		public List<string> TagFilter
		{
			set
			{
				_tagFilter = value;
				ApplyTagFilter();
			}
		}

		protected List<string> _tagFilter;

		private OkModeType _okMode;
		/// <summary>
		/// Stored per item and not passed to children here. The setter notifies IsOK, recolors
		/// through UpdateUi and asks the parent to re-aggregate; the parent reads each child's IsOK
		/// under that child's own mode.
		/// </summary>
		public OkModeType OkMode
		{
			get => _okMode;
			set
			{
				Set(ref _okMode, value);
				NotifyOfPropertyChange("IsOK");
				UpdateUi();
				Parent?.ChildChanged();
			}
		}

		/// <summary>
		/// Every camera item of a capture point gets the same configuration; other items are left
		/// as they are.
		/// </summary>
		public void UpdateCameraConfiguration(CameraConfiguration configuration)
		{
			switch (this)
			{
				case CapturePointPass picture:
					foreach (TreeViewCameraItem cameraItem in picture.TreeViewCameras)
					{
						cameraItem.CameraConfiguration = configuration;
					}
					break;
				case LinePass _:
					break;
			}
		}

		public void UpdateGeographicalName()
		{
			switch (this)
			{
				case CapturePointPass picture:
					foreach (TreeViewCameraItem cameraItem in picture.TreeViewCameras)
					{
						cameraItem.GeographicalName = GetGeographicalOrientation(cameraItem.CameraConfiguration);
						cameraItem.NotifyGeographicalName();
					}
					break;
				case LinePass _:
					break;
			}
		}

		public virtual void SortChildren()
		{
			//noting to do
		}

		/// <summary>
		/// The sequence is materialized once so it is not enumerated twice. When the order already
		/// matches, the collection raises no notifications; otherwise it is cleared and refilled,
		/// which bound views see as a reset followed by one add per item. Parent is not reassigned.
		/// </summary>
		protected void ApplySortedChildren(IEnumerable<FlightItem> orderedChildren)
		{
			List<FlightItem> list = orderedChildren.ToList();

			// Only update if order actually changed
			if (Children.Count == list.Count &&
				Children.SequenceEqual(list))
				return;

			Children.Clear();

			foreach (var item in list)
				Children.Add(item);
		}

		public FlightItem Parent
		{
			get;
			set;
		}

		/// <summary>
		/// Setting Parent is what lets this child's state changes reach ChildChanged here; adding
		/// straight to Children skips that link.
		/// </summary>
		protected void Add(FlightItem child)
		{
			Children.Add(child);
			child.Parent = this;
		}
	}
}
