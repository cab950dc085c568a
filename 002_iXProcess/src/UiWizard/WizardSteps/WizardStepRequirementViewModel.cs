/*
 * Builds the two text summaries for the requirements step of the wizard. The first covers
 * attitude, altitude, GSD, sun angle and speed limits; the second covers overlap and side-lap.
 * Each requirement has a flag and a value in the project event group, and a line appears only when
 * its flag is set. Distance and speed values are converted into the units chosen in the UI
 * configuration. The summaries are rebuilt when the step becomes active and on matching data
 * events, and they can be copied to the clipboard or opened in a context menu taken from the
 * attached view.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.Utils;
using DalveRix.DataEvents;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiWizard.WizardSteps
{
    /// <summary>
    /// The class implements IViewAware itself so that OnPopup can reach the view's resources
    /// through GetView.
    /// </summary>
    internal class WizardStepRequirementViewModel : WizardStepViewModel, IViewAware
    {
        private string _summary1;
        private string _summary2;

        private object			_view;
        
        private ProjectManager _projectManager;
        private UiConfigurationEventGroup _uiConfigurationEventGroup;

        /// <summary>
        /// Both units are read from the UI configuration at the start of each UpdateRequirements
        /// call.
        /// </summary>
        private DistanceUnit _distanceUnit;
        private SpeedUnit _speedUnit;

        public WizardStepRequirementViewModel(ProjectManager projectManager, ProjectEventGroup projectEventGroup, UiConfigurationEventGroup uiConfigurationEventGroup, Action<ActionId> actionDelegate)
            : base("Requirements", projectEventGroup, actionDelegate)
        {
            _projectManager = projectManager;
            _uiConfigurationEventGroup = uiConfigurationEventGroup;

            // Hides the base class's status indicator for this step.
            ShowIndicator = false;

            // Every value and flag that feeds the summaries, plus the unit settings below, is
            // subscribed so that a change can reach HandleDataEvent. These calls pass no client
            // id, and the handler refreshes only for kUpdateRequirements.
            _projectEventGroup.RequiredNadirOverlap.Subscribe(_dataEventDispatcher);
            _projectEventGroup.RequiredNadirSidelap.Subscribe(_dataEventDispatcher);
            _projectEventGroup.RequiredObliqueOverlap.Subscribe(_dataEventDispatcher);
            _projectEventGroup.RequiredObliqueSidelap.Subscribe(_dataEventDispatcher);
            _projectEventGroup.RequiredMaxPitchDeviation.Subscribe(_dataEventDispatcher);
            _projectEventGroup.RequiredMaxRollDeviation.Subscribe(_dataEventDispatcher);
            _projectEventGroup.RequiredMaxYawDeviation.Subscribe(_dataEventDispatcher);
            _projectEventGroup.RequiredMaxAltitude.Subscribe(_dataEventDispatcher);
            _projectEventGroup.RequiredMinAltitude.Subscribe(_dataEventDispatcher);
            _projectEventGroup.RequiredMinSunAngle.Subscribe(_dataEventDispatcher);
            _projectEventGroup.RequiredMaxSpeed.Subscribe(_dataEventDispatcher);
            _projectEventGroup.RequiredMaxGsd.Subscribe(_dataEventDispatcher);
            _projectEventGroup.RequiredMinGsd.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsRequiredMaxPitchDeviation.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsRequiredMaxRollDeviation.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsRequiredMaxYawDeviation.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsRequiredMaxAltitude.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsRequiredMinAltitude.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsRequiredMinSunAngle.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsRequiredMaxSpeed.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsRequiredNadirOverlap.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsRequiredNadirSidelap.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsRequiredObliqueOverlap.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsRequiredObliqueSidelap.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsRequiredMaxGsd.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsRequiredMinGsd.Subscribe(_dataEventDispatcher);
            _projectEventGroup.RequiredCameraSystem.Subscribe(_dataEventDispatcher);
            _projectEventGroup.IsProjectAnalyzed.Subscribe(_dataEventDispatcher);

            _uiConfigurationEventGroup.AltitudeUnitDataEvent.Subscribe(_dataEventDispatcher);
            _uiConfigurationEventGroup.SpeedUnitDataEvent.Subscribe(_dataEventDispatcher);
        }

        #region IViewAware Interface

        public void AttachView(object view, object context = null)
        {
	        // The view is kept for GetView. ViewAttached is raised with null arguments, so its
	        // handlers must not rely on them.
	        _view = view;
	        // Fire the event
	        this.ViewAttached?.Invoke(this, null);
        }

        public object GetView(object context = null)
        {
	        return _view;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;
        #endregion

        public void OnOpenRequirementsTool()
        {
	        // Does nothing when no delegate was supplied.
	        _actionDelegate?.Invoke(ActionId.kActionOpenRequirementsTool);
        }

        protected override void OnStepActiveChanged(bool isActive)
        {
            base.OnStepActiveChanged(isActive);
            
            if (isActive)
            {
                // The summaries are rebuilt every time the step becomes active; deactivation
                // leaves them as they are.
                UpdateRequirements();
            }
        }

        protected override void HandleDataEvent(int clientId)
        {
            // Any other client id, including kIsProjectLoaded, which the base class handles,
            // leaves the summaries unchanged.
            if (clientId == (int)EventId.kUpdateRequirements)
            {
                UpdateRequirements();
            }
        }

        private void UpdateRequirements() 
        {
            StringBuilder builder = new StringBuilder();

			//Get Units
            _distanceUnit = _uiConfigurationEventGroup.AltitudeUnitDataEvent.Data;
            _speedUnit = _uiConfigurationEventGroup.SpeedUnitDataEvent.Data;

            // GSD is shown in a finer unit than altitude: centimetres normally, and inches when
            // altitude is shown in feet.
            DistanceUnit gsdUnit = DistanceUnit.Centimeter;
            if (_distanceUnit == DistanceUnit.Foot)
            {
                gsdUnit = DistanceUnit.Inch;
            }

			//Attitude requirements
            bool showNone = false;

            builder.AppendLine("Attitude Requirements:");
            if (_projectEventGroup.IsRequiredMaxPitchDeviation.Data)
            {
				builder.AppendLine($"- Pitch: ±{_projectEventGroup.RequiredMaxPitchDeviation.Data}°");

                showNone = true;
			}

            if (_projectEventGroup.IsRequiredMaxRollDeviation.Data)
            {
				builder.AppendLine($"- Roll: ±{_projectEventGroup.RequiredMaxRollDeviation.Data}°");

                showNone = true;
			}

            if (_projectEventGroup.IsRequiredMaxYawDeviation.Data)
            {
				builder.AppendLine($"- Yaw: ±{_projectEventGroup.RequiredMaxYawDeviation.Data}°");

                showNone = true;
			}

            if (_projectEventGroup.IsRequiredMaxAltitude.Data)
            {
				// Altitudes are converted into the UI distance unit and rounded to a whole number,
				// so a converted 121.6 prints as 122. The GSD lines below keep two decimals
				// instead.
				builder.AppendLine($"- Max Altitude: {Math.Round(StandardToUiUnitConverter.GetDistance(_projectEventGroup.RequiredMaxAltitude.Data, _distanceUnit))} {StandardToUiUnitConverter.GetDistanceUnitText(_distanceUnit)}");

                showNone = true;
			}

            if (_projectEventGroup.IsRequiredMinAltitude.Data)
            {
				builder.AppendLine($"- Min Altitude: {Math.Round(StandardToUiUnitConverter.GetDistance(_projectEventGroup.RequiredMinAltitude.Data, _distanceUnit))} {StandardToUiUnitConverter.GetDistanceUnitText(_distanceUnit)}");

                showNone = true;
            }

            if (_projectEventGroup.IsRequiredMaxGsd.Data)
            {
				builder.AppendLine($"- Max GSD: {Math.Round(StandardToUiUnitConverter.GetDistance(_projectEventGroup.RequiredMaxGsd.Data, gsdUnit), 2)} {StandardToUiUnitConverter.GetDistanceUnitText(gsdUnit)}");

                showNone = true;
            }

            if (_projectEventGroup.IsRequiredMinGsd.Data)
            {
				builder.AppendLine($"- Min GSD: {Math.Round(StandardToUiUnitConverter.GetDistance(_projectEventGroup.RequiredMinGsd.Data, gsdUnit), 2)} {StandardToUiUnitConverter.GetDistanceUnitText(gsdUnit)}");

                showNone = true;
            }

			if (_projectEventGroup.IsRequiredMinSunAngle.Data)
            {
				builder.AppendLine($"- Min Sun Angle: {_projectEventGroup.RequiredMinSunAngle.Data}°");

                showNone = true;
			}

            if (_projectEventGroup.IsRequiredMaxSpeed.Data)
            {
				// Speed is converted into the UI speed unit and also rounded to a whole number.
				builder.AppendLine($"- Max Speed: {Math.Round(StandardToUiUnitConverter.GetSpeedInUnit(_projectEventGroup.RequiredMaxSpeed.Data, _speedUnit))} {StandardToUiUnitConverter.GetSpeedUnitText(_speedUnit)}");

                showNone = true;
            }

            if (!showNone)
            {
                builder.AppendLine("None");
            }
			
            Summary1 = builder.ToString();


            // The same builder and flag are reset and reused for the second section.
            builder.Clear();
            showNone = false;

            builder.AppendLine("Overlap and Side-lap Requirements:");
            //Overlap and sidelap requirements
            if (_projectEventGroup.IsRequiredNadirOverlap.Data)
            {
                builder.AppendLine($"- Nadir Overlap: {_projectEventGroup.RequiredNadirOverlap.Data}%");

                showNone = true;
            }

            if (_projectEventGroup.IsRequiredNadirSidelap.Data)
            {
                builder.AppendLine($"- Nadir Side-lap: {_projectEventGroup.RequiredNadirSidelap.Data}%");

                showNone = true;
            }

            // Oblique overlap and side-lap are listed only when _projectManager.AnyOblique is
            // true; otherwise their flags are never read.
            if (_projectManager.AnyOblique)
            {
                if (_projectEventGroup.IsRequiredObliqueOverlap.Data)
                {
                    builder.AppendLine($"- Oblique Overlap: {_projectEventGroup.RequiredObliqueOverlap.Data}%");

                    showNone = true;
                }

                if (_projectEventGroup.IsRequiredObliqueSidelap.Data)
                {
                    builder.AppendLine($"- Oblique Side-lap: {_projectEventGroup.RequiredObliqueSidelap.Data}%");

                    showNone = true;
                }
            }

			if (!showNone)
            {
                builder.AppendLine("None");
            }

            Summary2 = builder.ToString();
        }

		public string Summary1
        {
            get { return _summary1; }
            set
            {
                // Set raises PropertyChanged only when the new string differs from the stored one.
                Set(ref _summary1, value, nameof(Summary1));
            }
        }

		public string Summary2
        {
            get { return _summary2; }
            set
            {
                Set(ref _summary2, value, nameof(Summary2));
            }
        }

        public void OnPopup(object sender)
		{
			// If no view is attached, or the view is not a FrameworkElement, element is null and
			// no menu opens. FindResource itself throws when no PopupMenu resource can be found.
			var element = GetView() as FrameworkElement;
			var contextMenu = element?.FindResource("PopupMenu") as ContextMenu;
			if (contextMenu != null)
			{
				// The menu opens at the mouse pointer, anchored to the element that made the call.
				contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
				contextMenu.PlacementTarget = sender as UIElement;
				contextMenu.IsOpen = true;
			}
		}

		public void OnCopyText()
		{
            // Both summaries already end in a line break from AppendLine, so the copied text has a
            // blank line between the sections.
            string text = "Summary: \n" + Summary1 + "\n" + Summary2 +"\n";

            System.Windows.Clipboard.SetText(text);
        }
    }
}
