/*
 * Steps a list-valued setting back and forth through its allowed values. SettingsList supplies the
 * ordered values and SettingsValue the current one, both read live from the IListDataObject.
 * OnPrev and OnNext move one position. The setter records the replaced value and enables undo. A
 * separate bool event gates whether the navigation buttons are enabled, and the constructor
 * subscribes it to the base handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DalveRix.DataEvents;
using DalveRix.DataObjects;
using DalveRix.Logging;


using iXProcess.EventGroups;
using iXProcess.Properties;
using iXProcess.UiSettings.DataObjectSettings;

namespace iXProcess.UiMainWindow
{
	internal class WorkflowStepViewModel : SettingsDataObjectBase<WorkflowStepView>
	{
		private IListDataObject _dataObject;
		/// <summary>
		/// Holds the value replaced by the most recent SettingsValue assignment.
		/// </summary>
		private string _previous;
		private readonly DataEvent<bool> _isWorkflowNavigationEnabled;

		public WorkflowStepViewModel(
			IListDataObject   dataObject,
			DataEvent<bool> isWorkflowNavigationEnabled)
			: base(dataObject.DataEventBase)
		{
			_dataObject = dataObject;
			Title = SettingsName;
			_isWorkflowNavigationEnabled = isWorkflowNavigationEnabled;
			_isWorkflowNavigationEnabled.Subscribe(DataEventHandler);
		}

		protected override void DataEventSignalled()
		{
			NotifyOfPropertyChange(nameof(SettingsValue));
			NotifyOfPropertyChange(nameof(IsNextEnabled));
			NotifyOfPropertyChange(nameof(IsPreviousEnabled));
			NotifyOfPropertyChange(nameof(IsWorkflowNavigationEnabled));
		}

		public void OnPreviewDrop()
		{
			NotifyOfPropertyChange(nameof(SettingsList));
		}

		public void OnPrev()
		{
			// IndexOf returns -1 for a value that is not in the list, so both index 0 and a
			// missing value log instead of moving. With [A,B,C] and B, the value becomes A.
			if(SettingsList.IndexOf(SettingsValue) > 0)
			{
				SettingsValue = SettingsList[SettingsList.IndexOf(SettingsValue) - 1];
			}
			else
			{
				Logger.LogWarning("Unexpected SettingsValue " + SettingsValue);
			}
		}

		public void OnNext()
		{
			// A missing value gives -1, so with [A,B,C] it moves to A. An empty list gives -1 <
			// -1, which is false, so it logs.
			if(SettingsList.IndexOf(SettingsValue) < SettingsList.Count - 1)
			{
				SettingsValue = SettingsList[SettingsList.IndexOf(SettingsValue) + 1];
			}
			else
			{
				Logger.LogWarning("Unexpected SettingsValue " + SettingsValue);
			}
		}

		// public
		public string           SettingsName    => _dataObject.Name;
		public List<string>     SettingsList    => _dataObject.ValueAsStringList;

		public string SettingsValue
		{
			get => _dataObject.ValueAsString;

			// Sets IsUndoMenuItemEnabled even when the new value equals the old one.
			set
			{
				_previous = _dataObject.ValueAsString;

				IsUndoMenuItemEnabled = true;
				_dataObject.ValueAsString = value;

				NotifyOfPropertyChange(nameof(SettingsValue));
				NotifyOfPropertyChange(nameof(IsNextEnabled));
				NotifyOfPropertyChange(nameof(IsPreviousEnabled));
			}
		}

		/// <summary>
		/// ToolTip "Step" with Unit "mm" gives "Step\nUnit: mm". When both are null the result is
		/// null.
		/// </summary>
		public string TooltipText
		{
			get
			{
				string tooltip = null;

				if (ToolTip != null)
				{
					tooltip = ToolTip;
				}

				if (Unit != null)
				{
					if (tooltip != null)
					{
						tooltip = $"{tooltip}\n";
					}

					tooltip = $"{tooltip}Unit: {Unit}";
				}

				return tooltip;
			}
		}

		/// <summary>
		/// Uses the same bounds as OnPrev plus the navigation flag. OnPrev and OnNext themselves do
		/// not check the flag.
		/// </summary>
		public bool IsPreviousEnabled
		{
			get
			{
				if (IsWorkflowNavigationEnabled && SettingsList.IndexOf(SettingsValue) > 0)
				{
					return true;
				}

				return false;
			}
		}

		public bool IsNextEnabled
		{
			get
			{
				if (IsWorkflowNavigationEnabled && SettingsList.IndexOf(SettingsValue) < SettingsList.Count() - 1)
				{
					return true;
				}

				return false;
			}
		}

		public bool IsWorkflowNavigationEnabled => _isWorkflowNavigationEnabled.Data;
	}
}
