/*
 * Contract for showing dialogs that each return a Task completed with the button the user pressed.
 * The convenience methods fix the button set and which optional callbacks apply, and the content
 * variants show a supplied view model instead of plain text.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace iXProcess.UiMessageBox;

public interface IMessageBoxService
{
        /// <summary>
        /// Callbacks left null are simply not run.
        /// </summary>
        Task<MessageBoxResult> Show(string title, string message, MessageBoxButton buttons, Action? okAction = null, Action? cancelAction = null, Action? yesAction = null, Action? noAction = null, INotifyPropertyChanged? contentView = null, Window? parent = null);
        Task<MessageBoxResult> Show(string title, string message, Window window);
        Task<MessageBoxResult> ShowOK(string title, string message, Action? okAction, Window window);
        Task<MessageBoxResult> ShowOKCancel(string title, string message, Action? okAction, Action? cancelAction, Window window);
        Task<MessageBoxResult> ShowYesNo(string title, string message, Action? yesAction, Action? noAction, Window window);
        Task<MessageBoxResult> ShowYesNoCancel(string title, string message, Action? yesAction, Action? noAction, Action? cancelAction, Window window);

        Task<MessageBoxResult> ShowWithContent(string title, INotifyPropertyChanged ContentView, Window window);
        Task<MessageBoxResult> ShowYesNoWithContent(string title, INotifyPropertyChanged ContentView, Action yesAction, Action noAction, Window window);
        Task<MessageBoxResult> ShowOkWithContent(string title, INotifyPropertyChanged ContentView, Action okAction, Window window);
        Task<MessageBoxResult> ShowOkWithButton(string title, INotifyPropertyChanged ContentView, Window window);

        /// <summary>
        /// Shared by every implementation through the interface; MessageBoxService returns
        /// MessageBoxResult.None without showing anything while this is false.
        /// </summary>
        static bool AppIsReady { get; set; } = true;
}
