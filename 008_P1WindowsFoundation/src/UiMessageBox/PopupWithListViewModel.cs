/*
 * Provides the row and container models for a popup that lists messages. Each row can have a
 * button and a check box that call back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using P1WindowsFoundation.Utils;

namespace P1WindowsFoundation.UiMessageBox
{
	public class MessageBoxList
	{
		private bool _isChecked;
		private ICommand? _buttonCommand;

		public string MessageText { get; set; }
		public string? ButtonText { get; set; }
		public Action? ButtonAction { get; set; }
		public Action<bool>? CheckBoxAction { get; set; }
		public bool IsChecked
		{
			get => _isChecked;
			set
			{
				_isChecked = value;
				// The callback runs on every assignment, including one with the unchanged value.
				CheckBoxAction?.Invoke(value);
			}
		}

		public ICommand ButtonCommand => 
			_buttonCommand ??= new RelayCommand(_ =>
			{
				ButtonAction?.Invoke();
			});

		/// <summary>
		/// No change notification is raised, so these reflect the actions present when a binding
		/// reads them.
		/// </summary>
		public Visibility ShowButton => ButtonAction == null ? Visibility.Collapsed : Visibility.Visible;
		
		public Visibility ShowCheckBox => CheckBoxAction == null ? Visibility.Collapsed : Visibility.Visible;
	}

	public class PopupWithListViewModel : PropertyChangedBase
	{
		public PopupWithListViewModel(string message, List<MessageBoxList> data)
		{
			Message = message;
			// Copies the rows, so later changes to data do not reach the popup.
			ActionList = new ObservableCollection<MessageBoxList>(data);
		}

		public string Message { get; set; }
		public ObservableCollection<MessageBoxList> ActionList { get; set; }
	}
}
