/*
 * Describes one key binding: the key and its modifiers, help text, the action to run, and whether
 * the binding is global.
 */
using System;
using System.Windows.Input;

namespace P1WindowsFoundation.KeyboardManager;

public class KeyList
{
    public Key Key { get; set; }
    public string HelpText { get; set; }
    public Action Action { get; set; }
    public ModifierKeys ModifierKeys { get; set; }
    public bool IsGlobal { get; set; }

    /// <summary>
    /// Field-by-field comparison of all five properties; Action uses delegate equality.
    /// </summary>
    public bool Equals(KeyList other)
    {
        return other.Key == Key && other.HelpText == HelpText && other.Action == Action &&
               other.ModifierKeys == ModifierKeys && other.IsGlobal == IsGlobal;
    }
}
