/*
 * Defines a list popup control, a row type for it, and the view model holding the popup's message
 * and rows. Each row shows an optional button and checkbox, each visible only when its callback is
 * set, and passes clicks and check changes to those callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using P1WindowsFoundation.Utils;

namespace iXProcess.UiMessageBox;

/// <summary>
/// Interaction logic for PopupWithListView.xaml
/// </summary>
public partial class PopupWithListView : UserControl
{
    public PopupWithListView()
    {
        InitializeComponent();
    }
}

public class MessageBoxList
{
    public string MessageText { get; set; }
    public string ButtonText { get; set; }

    public Action ButtonAction { get; set; }
    public Action<bool> CheckBoxAction { get; set; }

    private bool _isChecked;
    public bool IsChecked
    {
        get
        {
            return _isChecked;
        }
        set
        {
            // The callback runs on every set, even when the value is unchanged.
            _isChecked = value;
            CheckBoxAction?.Invoke(value);
        }
    }

    ICommand _buttonCommand;
    public ICommand ButtonCommand => _buttonCommand ?? (_buttonCommand = new RelayCommand(_ =>
            {
                ButtonAction?.Invoke();
            }));

    /// <summary>
    /// Computed on read, and the class raises no change notification, so the callback should be
    /// assigned before the row is shown.
    /// </summary>
    public Visibility ShowButton
    {
        get
        {
            return ButtonAction == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    public Visibility ShowCheckBox
    {
        get
        {
            return CheckBoxAction == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }

}

public class PopupWithListViewModel : PropertyChangedBase
{

    public PopupWithListViewModel(string message, List<MessageBoxList> data)
    {
            Message = message;
            // Copies the given rows, so later changes to the passed list are not reflected.
            ActionList = new ObservableCollection<MessageBoxList>(data);
    }

    public string Message { get; set; }
    public ObservableCollection<MessageBoxList> ActionList { get; set; }
}
