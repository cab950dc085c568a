using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows;

using System.Windows.Threading;
using iXProcess.UiMessageBox;
using DalveRix.Logging;
using Caliburn.Micro;

#nullable disable
namespace iXProcess.UiMessageBox;

/// <summary>
/// Queues dialogs so that only one is open at a time. Each dialog waits until the previous dialog's
/// completion source is set.
/// </summary>
public class MessageBoxService : IMessageBoxService
{
  private readonly IWindowManager _windowManager;
  /// <summary>
  /// Each item pairs a dialog with the completion source that its deactivation handler sets.
  /// </summary>
  private readonly ActionBlock<Tuple<MessageBoxViewModel, TaskCompletionSource<MessageBoxResult>>> _messageQueue;
  /// <summary>
  /// Holds the title+message keys of OK dialogs that are pending or open. Every access locks on the
  /// set itself.
  /// </summary>
  private readonly HashSet<string> _messageIdSet = new HashSet<string>();


  public MessageBoxService(IWindowManager windowManager)
  {
      _windowManager = windowManager;

      // With one item in flight at a time, awaiting source.Task holds the block until this dialog
      // deactivates, so the next queued dialog is not shown before then.
      _messageQueue = new ActionBlock<Tuple<MessageBoxViewModel, TaskCompletionSource<MessageBoxResult>>>(async (Tuple<MessageBoxViewModel, TaskCompletionSource<MessageBoxResult>> tuple) =>
  {
    var (vm, source) = tuple;
    if (Application.Current != null)
    {
      // Marshals the show onto the UI thread. The returned task is not awaited; waiting is done on
      // source.Task instead.
      Application.Current.Dispatcher.Invoke((Action) (() =>
      {
        _windowManager.ShowDialogAsync(vm);
      }));
    }
    await source.Task;
  }, new ExecutionDataflowBlockOptions()
  {
    MaxDegreeOfParallelism = 1,
    MaxMessagesPerTask = 1,
    SingleProducerConstrained = false
  });
  }

  /// <summary>
  /// Basic implementation to the old messagebox Show method.
  /// </summary>
  public Task<MessageBoxResult> Show(
    string title,
    string message,
    MessageBoxButton buttons,
    Action? okAction = null,
    Action? cancelAction = null,
    Action? yesAction = null,
    Action? noAction = null,
    INotifyPropertyChanged? contentView = null,
    Window? parent = null)
  {
      if (IMessageBoxService.AppIsReady is false)
      {
        return Task.FromResult(MessageBoxResult.None);
      }

      // The key is a plain concatenation, so "A"+"BC" and "AB"+"C" both give "ABC" and count as
      // the same message.
      string messageId = title + message;

      if (buttons == MessageBoxButton.OK && contentView is null)
      {
        // only add to HashSet if the buttons are OK
        lock (_messageIdSet)
        {
          // Add returns false when an identical OK message is already pending or open. The
          // duplicate is not shown, but its okAction still runs on a pool task.
          if (_messageIdSet.Add(messageId) == false)
          {
            // there is already this message pending and / or active 
            // we don't want to display the same message multiple times
            // so we log it and then terminate, leaving the current message active
            Task.Factory.StartNew(() => okAction?.Invoke());
            Logger.LogDebug($"MessageBoxService: message been compressed (not shown). {title}: {message}");
            return Task.FromResult(MessageBoxResult.OK);
          }
        }
      }

      MessageBoxViewModel vm;

      // This path passes no cancelAction to the dialog.
      if (contentView is not null)
      {
        vm = new MessageBoxViewModel(
          title,
          contentView,
          buttons,
          parent,
          yesAction,
          noAction,
          okAction);
      }
      else
      {
        vm = new MessageBoxViewModel(
          title,
          message,
          buttons,
          parent,
          okAction,
          cancelAction,
          yesAction,
          noAction);
      }

        TaskCompletionSource<MessageBoxResult> taskCompletionSource = new TaskCompletionSource<MessageBoxResult>();
        // The handler holds the view model only weakly, so the subscription does not keep it
        // alive.
        WeakReference<MessageBoxViewModel> vmWeakRef = new WeakReference<MessageBoxViewModel>(vm);

      // sequence to control closing of this messagebox window
      AsyncEventHandler<DeactivationEventArgs> onDeactivated = null;
      // Runs on close: unsubscribes so it fires once, completes the caller's task with the button
      // result, frees the key so the same message can be shown again, and reactivates the parent.
      onDeactivated = (sender, args) =>
        {
          if(vmWeakRef.TryGetTarget(out MessageBoxViewModel viewModel))
          {
            MessageBoxResult messageResult = MessageBoxResult.None;

            viewModel.Deactivated -= onDeactivated;

            messageResult = viewModel.MessageBoxResult;

            taskCompletionSource.TrySetResult(messageResult);

            lock (_messageIdSet)
            {
              // For non-OK and content dialogs the key was never added, so only plain OK dialogs free it.
              if (contentView is null) _messageIdSet.Remove(messageId);
            }

            if (viewModel.WindowParent is not null && !viewModel.WindowParent.IsActive)
            {
              viewModel.WindowParent.Activate();
            }
          }


          return Task.FromResult(true);
        };
      vm.Deactivated += onDeactivated;

        // Post returns immediately, so callers await the returned task instead.
        _messageQueue.Post(new Tuple<MessageBoxViewModel, TaskCompletionSource<MessageBoxResult>>(vm, taskCompletionSource));

        return taskCompletionSource.Task;
    }

    public Task<MessageBoxResult> Show(string title, string message, Window window)
    {
        return Show(title, message, MessageBoxButton.OK, null, null, null, null, null, window);
    }

    /// <summary>
    /// Basic implementation to the old messagebox Show method with only the OK option.
    /// </summary>
    /// <param name="title"></param>
    /// <param name="message"></param>
    /// <param name="okAction"></param>
    public Task<MessageBoxResult> ShowOK(string title, string message, Action? okAction, Window window)
    {
        return Show(title, message, MessageBoxButton.OK, okAction, null, null, null, null, window);
    }

    /// <summary>
    /// Basic implementation to the old messagebox Show method with only the OK Cancel option.
    /// </summary>
    /// <param name="title"></param>
    /// <param name="message"></param>
    /// <param name="okAction"></param>
    /// <param name="cancelAction"></param>
    public Task<MessageBoxResult> ShowOKCancel(string title, string message, Action? okAction, Action? cancelAction, Window window)
    {
        return Show(title, message, MessageBoxButton.OKCancel, okAction, cancelAction, null, null, null, window);
    }

    /// <summary>
    /// Basic implementation to the old messagebox Show method with only the Yes No option.
    /// </summary>
    /// <param name="title"></param>
    /// <param name="message"></param>
    /// <param name="yesAction"></param>
    /// <param name="noAction"></param>
    public Task<MessageBoxResult> ShowYesNo(string title, string message, Action? yesAction, Action? noAction, Window window)
    {
        return Show(title, message, MessageBoxButton.YesNo, null, null, yesAction, noAction, null, window);
    }

    /// <summary>
    /// Basic implementation to the old messagebox Show method with only the Yes No Cancel option.
    /// </summary>
    /// <param name="title"></param>
    /// <param name="message"></param>
    /// <param name="yesAction"></param>
    /// <param name="noAction"></param>
    /// <param name="cancelAction"></param>
    public Task<MessageBoxResult> ShowYesNoCancel(string title, string message, Action? yesAction, Action? noAction, Action? cancelAction, Window window)
    {
        return Show(title, message, MessageBoxButton.YesNoCancel, null, cancelAction, yesAction, noAction, null, window);
    }

    /// <summary>
    /// Show a message with content and an OK button
    /// </summary>
    /// <param name="title"></param>
    /// <param name="contentView">a Caliburn viewmodel</param>
    public Task<MessageBoxResult> ShowWithContent(string title, INotifyPropertyChanged contentView, Window window)
    {
        // The message is empty; content dialogs are not checked for duplicates, so each is shown.
        return Show(title, "", MessageBoxButton.OK, null, null, null, null, contentView, window);
    }

    public Task<MessageBoxResult> ShowYesNoWithContent(string title, INotifyPropertyChanged contentView, Action yesAction, Action noAction, Window window)
    {
        return Show(title, "", MessageBoxButton.YesNo, null, null, yesAction, noAction, contentView, window);
    }

    public Task<MessageBoxResult> ShowOkWithContent(string title, INotifyPropertyChanged contentView, Action okAction, Window window)
    {
        return Show(title, "", MessageBoxButton.OK, okAction, null, null, null, contentView, window);
    }
        


    /// <summary>
    /// Show a message with content and an OK button.
    /// </summary>
    /// <param name="title"></param>
    /// <param name="contentView">a Caliburn viewmodel</param>
    public Task<MessageBoxResult> ShowOkWithButton(string title, INotifyPropertyChanged contentView, Window window)
    {
        // Behaves the same as ShowWithContent.
        return Show(title, "", MessageBoxButton.OK, null, null, null, null, contentView, window);

    }
}
