/*
 * Wraps one ImageData for a position list row, exposing a label built from mission, line, pass and
 * image number plus an orientation, a reason string joined from parallel lists, and an Approved
 * flag stored on the image itself. The constructor subscribes to the image's change event, so a
 * change to IsPositionApproved from anywhere refreshes Approved in the view and signals the
 * position event group. UpdateName switches the orientation source and refreshes Description.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using iXProcess.Project;

namespace iXProcess.UiInfo.UiPositionInfo
{
	class PositionViewModel : PropertyChangedBase
	{
		private bool _isSelected;
		private readonly ImageData _imageData;
		private readonly bool _showApproved;
		private readonly EventGroups.PositionEventGroup _positionEventGroup;
		private bool _isPhysicalCameraOrientation = false;

		public PositionViewModel(ImageData imageData, bool showApproved, List<string> positionList, EventGroups.PositionEventGroup positionEventGroup, List<string> valueList, List<string> unitList, bool isPhysicalCameraOrientation)
		{
			_imageData = imageData;
			_showApproved = showApproved;
			_positionEventGroup = positionEventGroup;
			_isPhysicalCameraOrientation = isPhysicalCameraOrientation;
			if (positionList != null && valueList != null)
			{
				// Zip stops at the shortest sequence, so positions ["X","Y"], values ["1","2"] and
				// units ["m"] give only "X 1m".
				var merged = positionList.Zip(valueList, (first, second) => first + " " + second)
					.Zip(unitList, (first, second) => first + second);
				Why = string.Join(", ", merged);
			}
			else
			{
				Why = "";
			}

			imageData.OnImageDataChanged += OnImageDataChanged;
		}

		private void OnImageDataChanged(ImageData imageData, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(ImageData.IsPositionApproved))
			{
				// The name must match the Approved property below, or the binding will not
				// refresh.
				NotifyOfPropertyChange("Approved");
				_positionEventGroup.ImageApprovedChanged.Signal();
			}
		}
		public void UpdateName(bool isPhysicalCameraOrientation)
		{
			_isPhysicalCameraOrientation = isPhysicalCameraOrientation;
			// Tell the binding to update the Description
			NotifyOfPropertyChange(() => Description);
		}

		public string Description
		{
			get
			{
				// The physical orientation is the camera configuration's name; otherwise the image
				// reports a geographic orientation.
				string camOrientation = _isPhysicalCameraOrientation
					? _imageData.Configuration.Name
					: _imageData.GetGeographicalOrientation();
				// For example, mission 2, line 5, pass 1, image 17 gives "M2-L5-GARTARO-17-"
				// followed by the orientation.
				string desc = $"M{_imageData.MissionNo}-L{_imageData.LineNo}-P{_imageData.LinePass}-{_imageData.NoInLine}-{camOrientation}";
				
				return desc;
			}
		}

		public string Why { get; }

		public bool Approved
		{
			get
			{
				return _imageData.IsPositionApproved;
			}
			set
			{
				// Writing to the image raises its change event, which comes back through
				// OnImageDataChanged to notify the view.
				_imageData.IsPositionApproved = value;
			}
		}

		public bool ShowApproved
		{
			get
			{
				return _showApproved;
			}
		}

		public ImageData Image
		{
			get
			{
				return _imageData;
			}
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				NotifyOfPropertyChange("IsSelected");
			}
		}
	}


}
