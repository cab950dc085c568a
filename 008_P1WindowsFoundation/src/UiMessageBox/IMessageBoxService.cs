/*
 * Declares an asynchronous message-box contract. Every method returns a task that yields the
 * pressed button as a MessageBoxResult. Each call takes a message number, a title, either text or
 * a content view, optional callbacks per button, a parent window and a flag named localize.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace P1WindowsFoundation.UiMessageBox
{
    using Window = System.Windows.Window;
	public interface IMessageBoxService
	{
		/// <summary>
		/// This is -1, the value a caller passes as messageNo when a message has no number.
		/// </summary>
		const int NoMessageNumber = -1;

		/// <summary>
		/// This static property is declared on the interface itself, so one value is shared by
		/// every implementation and every caller.
		/// </summary>
		static bool AppIsReady { get; set; }

		/// <summary>
		/// This is the general overload. All callbacks, the content view and the parent default to
		/// null, and localize defaults to true. The narrower methods below take fixed button sets
		/// and pass everything explicitly.
		/// </summary>
		Task<MessageBoxResult> Show(int messageNo, string title, string message, MessageBoxButton buttons, Action okAction = null, Action cancelAction = null, Action yesAction = null, Action noAction = null, INotifyPropertyChanged contentView = null, Window parent = null, bool localize = true);
		Task<MessageBoxResult> Show(int messageNo, string title, string message, Window window, bool localize);
		Task<MessageBoxResult> ShowOK(int messageNo, string title, string message, Action okAction, Window window, bool localize);
		Task<MessageBoxResult> ShowOKCancel(int messageNo, string title, string message, Action okAction, Action cancelAction, Window window, bool localize);
		Task<MessageBoxResult> ShowYesNo(int messageNo, string title, string message, Action yesAction, Action noAction, Window window, bool localize);
		Task<MessageBoxResult> ShowYesNoCancel(int messageNo, string title, string message, Action yesAction, Action noAction, Action cancelAction, Window window, bool localize);
		Task<MessageBoxResult> ShowWithContent(int messageNo, string title, INotifyPropertyChanged contentView, Window window, bool localize);
		Task<MessageBoxResult> ShowYesNoWithContent(int messageNo, string title, INotifyPropertyChanged contentView, Action yesAction, Action noAction, Window window, bool localize);
		Task<MessageBoxResult> ShowOkWithContent(int messageNo, string title, INotifyPropertyChanged contentView, Action okAction, Window window, bool localize);
		Task<MessageBoxResult> ShowOkWithButton(int messageNo, string title, INotifyPropertyChanged contentView, Window window, bool localize);
	}
}
