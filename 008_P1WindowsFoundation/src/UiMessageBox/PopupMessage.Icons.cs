/*
 * Icon-first overloads of the PopupMessage dialogs: each forwards its title, message, button
 * callbacks, owner window and localize flag unchanged to the overload of the same button set that
 * takes a message number, passing IMessageBoxService.NoMessageNumber, and returns that overload's
 * task.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace P1WindowsFoundation.UiMessageBox
{
    using Window = System.Windows.Window;

    // The icon-first forms that callers use: they carry no message number (shown as -1, no "Id:")
    // and the message box view has no icon, so the icon value only names the kind of message.

    public enum PopupMessageLevel { Warning }
    /// <summary>
    /// Enum names that callers pass as the icon argument; because the parameter is typed Enum, a
    /// value of any of these, or of any other enum, is accepted.
    /// </summary>
    public enum UiMessageBoxIcon { Warning, Error }
    public enum UiMessageImages { None, Error }
    public enum FormMessageIcon { Error }
    public enum PopupMessageStyle { kOk }
    public enum ActionButton { Ok }

    public sealed partial class PopupMessage
    {
        /// <summary>
        /// Nested sets of names, reached as PopupMessage.IconType and the like, which the Enum icon
        /// argument accepts as well.
        /// </summary>
        public enum IconType { NoIcon, Warning }
        public enum DialogIcon { Error }
        public enum Severity { kInformation }
        public enum PopupMessages { OK }

        /// <summary>
        /// Nothing is awaited here: the returned task is the forwarded overload's, so the caller
        /// gets the user's MessageBoxResult by awaiting it.
        /// </summary>
        public static Task<MessageBoxResult> Show(Enum icon, string title, string message, Window? window = null, bool localize = true)
        {
            return Show(IMessageBoxService.NoMessageNumber, title, message, window, localize);
        }

        public static Task<MessageBoxResult> ShowOK(Enum icon, string title, string message, Action? okAction = null,
                                                    Window? window = null, bool localize = true)
        {
            return ShowOK(IMessageBoxService.NoMessageNumber, title, message, okAction!, window, localize);
        }

        public static Task<MessageBoxResult> ShowOKCancel(Enum icon, string title, string message, Action? okAction = null,
                                                          Action? cancelAction = null, Window? window = null, bool localize = true)
        {
            return ShowOKCancel(IMessageBoxService.NoMessageNumber, title, message, okAction, cancelAction, window, localize);
        }

        public static Task<MessageBoxResult> ShowYesNo(Enum icon, string title, string message, Action? yesAction = null,
                                                       Action? noAction = null, Window? window = null, bool localize = true)
        {
            return ShowYesNo(IMessageBoxService.NoMessageNumber, title, message, yesAction!, noAction, window, localize);
        }

        /// <summary>
        /// The three callbacks are passed on in the order they arrive, yes, no, then cancel, with a
        /// null callback left as null.
        /// </summary>
        public static Task<MessageBoxResult> ShowYesNoCancel(Enum icon, string title, string message, Action? yesAction = null,
                                                             Action? noAction = null, Action? cancelAction = null,
                                                             Window? window = null, bool localize = true)
        {
            return ShowYesNoCancel(IMessageBoxService.NoMessageNumber, title, message, yesAction, noAction, cancelAction, window, localize);
        }
    }
}
