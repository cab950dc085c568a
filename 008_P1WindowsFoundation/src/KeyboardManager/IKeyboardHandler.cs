using System;
using System.Windows.Input;

namespace P1WindowsFoundation.KeyboardManager;

/// <summary>A receiver of the keys that no shortcut took.</summary>
public interface IKeyboardHandler
{
    void OnKeyDown(KeyEventArgs args);
    void OnKeyUp(KeyEventArgs args);
}

/// <summary>
/// The shared keyboard handler that windows pass their keys to: it sees keys first (preview),
/// holds the global shortcuts, and hands the rest on.
/// </summary>
public interface IPreviewKeyboardHandler
{
    void OnPreviewKeyDown(KeyEventArgs args);
    void OnPreviewKeyUp(KeyEventArgs args);
    void OnKeyDown(KeyEventArgs args);
    void OnKeyUp(KeyEventArgs args);
    void AddGlobalShortcut(string title, Key key, Action action, string helpText = "", ModifierKeys modifiers = ModifierKeys.None);
    void RemoveGlobalShortcut(string title);
}
