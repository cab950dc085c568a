/*
 * Plain data holder pairing a shortcut title with key and action strings.
 */
namespace P1WindowsFoundation.KeyboardManager;

public class ContextMenuShortcutObject
{
    public string Title { get; set; }
    public string Key { get; set; }
    public string Action { get; set; }
}
