/*
 * Backs a folder-path field with browse, drag-and-drop, copy, remove, open-in-Explorer and
 * Enter-to-commit actions. Every write to Path updates EnableCopy and raises
 * OnTriggerImmediatePathChange at once. A Reactive pipeline built in the constructor watches the
 * Path change notification and, at most once per five seconds, raises OnPathChanged if the current
 * Path is an existing directory. The view is kept through IViewAware so the popup menu can be
 * found on it, and removal is only reported through OnRemovePath.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using Caliburn.Micro;
using DalveRix.Logging;
using P1WindowsFoundation.UiMessageBox;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Input = System.Windows.Input;
using Media = System.Windows.Media;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;
using WinForms = System.Windows.Forms;

namespace iXProcess.UiShowInFolder;

internal class UiShowInFolderViewModel : PropertyChangedBase, IViewAware
{
    public UiShowInFolderViewModel(string title, string path, bool allowRemove = false)
    {
        Title = title;
        Path = path;
        AllowRemove = allowRemove;

        var context = new DispatcherSynchronizationContext();

        // Sample emits only the latest Path notification in each five-second window: edits at 0.5
        // s and 3 s produce one call at the 5 s tick, and a window with no edit produces none.
        // InvokePath reads Path when it runs, not the value carried by the sampled event.
        _observable = Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                      h => PropertyChanged += h,
                      h => PropertyChanged -= h)
                      .Where(e => e.EventArgs.PropertyName == "Path")
                      .ObserveOn(context)
                      .Sample(TimeSpan.FromSeconds(5))
                      .Subscribe(_ =>
                      {
                          Execute.OnUIThreadAsync(() =>
                          {
                              InvokePath();
                              return Task.CompletedTask;
                          });
                      });
    }

    #region IViewAware implementation

    public void AttachView(object view, object context = null)
    {
        _view = view;
        ViewAttached?.Invoke(this, null);
    }

    public object GetView(object context = null)
    {
        return _view;
    }

    public event EventHandler<ViewAttachedEventArgs> ViewAttached;

    #endregion IViewAware implementation

    #region Buttons Handlers

    public void OnBrowse()
    {
        try
        {
            using (WinForms.FolderBrowserDialog ws = new WinForms.FolderBrowserDialog())
            {
                // An existing folder preselects the dialog; Path changes only when the user
                // confirms with OK.
                if (Directory.Exists(Path))
                {
                    ws.SelectedPath = Path;
                }

                if (ws.ShowDialog() == WinForms.DialogResult.OK)
                {
                    Path = ws.SelectedPath;
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure around the dialog is logged and shown to the user instead of
            // propagating, and Path is left unchanged.
            Logger.LogWarning($"ShowInFolder Browse Exception: {ex.Message}");
            PopupMessage.Show(-1, "FileBrowser",
                              "iX Process has encountered an internal Windows error.\nPlease close, and reopen iX Process.");
        }
    }

    public void OnDragOverPath(EventArgs args)
    {
        if (args is not DragEventArgs type)
            return;

        string[] filenames = type.Data.GetData(DataFormats.FileDrop) as string[];
        if (filenames is not null && filenames.Length > 0)
        {
            // The drag is accepted as a copy as soon as any dropped item is an existing directory;
            // files alone, or no file-drop data, end with DragDropEffects.None. Handled is set
            // either way so other handlers do not override the effect.
            foreach (var i in filenames)
            {
                if (Directory.Exists(i))
                {
                    type.Effects = DragDropEffects.Copy;
                    type.Handled = true;
                    return;
                }
            }
        }
        type.Effects = DragDropEffects.None;
        type.Handled = true;
    }

    public void OnDropPath(EventArgs args)
    {
        if (args is not DragEventArgs type)
            return;

        string[] filenames = type.Data.GetData(DataFormats.FileDrop) as string[];
        // Only a drop of exactly one item is taken; with several items Path keeps its value.
        if (filenames is not null && filenames.Length == 1)
        {
            Path = filenames[0];
        }
        SetFocus();
    }

    private void SetFocus()
    {
    }

    public void OnPathPopup(object sender)
    {
        if (GetView() is not FrameworkElement view)
            return;

        // The menu is a resource looked up on the attached view and opened at the mouse pointer,
        // anchored to the element that raised the event.
        if (view.FindResource("PathPopupMenu") is ContextMenu menu)
        {
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            menu.PlacementTarget = sender as UIElement;
            menu.IsOpen = true;
        }
    }

    public void OnShowInFolder()
    {
        // Only null is rejected here; an empty Path is passed to explorer.exe as is.
        if (Path is not null)
        {
            Process.Start("explorer.exe", Path ?? "");
        }
        else
        {
            PopupMessage.Show(-1, "Unvalid Path", "Please Provide a Valid Path");
        }
    }

    public void OnRemove(object sender)
    {
        // Removal is left to whoever handles OnRemovePath; the current Path identifies the entry.
        OnRemovePath?.Invoke(Path);
    }

    public void OnCopy()
    {
        Clipboard.SetText(Path);
    }

    public void TextBoxEnterUpdate(ActionExecutionContext context)
    {
        var e = context.EventArgs as Input.KeyEventArgs;
        if (context.Source is not System.Windows.Controls.TextBox textbox)
            return;

        // Enter pushes the typed text into the bound source at once, which matters when the
        // binding does not update on each keystroke, then clears keyboard focus.
        if (e.Key == Input.Key.Enter)
        {
            DependencyProperty? prop = TextBox.TextProperty;

            BindingExpression? binding = BindingOperations.GetBindingExpression(textbox, prop);
            if (binding is not null)
            {
                binding.UpdateSource();
                Input.Keyboard.ClearFocus();
            }

            // Focus then moves to the nearest focusable ancestor, starting at the logical parent
            // and climbing the visual tree; without one, focus stays cleared.
            for (DependencyObject? parent = textbox.Parent; parent is not null; parent = Media.VisualTreeHelper.GetParent(parent))
            {
                if (parent is UIElement { Focusable: true } element)
                {
                    element.Focus();
                    return;
                }
            }
        }
    }

    #endregion Buttons Handlers

    #region UI Properties
    public string Title { get; private set; }

    public string Path
    {
        get => _path;
        // OnTriggerImmediatePathChange fires on every assignment, even for an unchanged or
        // non-existent path, unlike the delayed OnPathChanged.
        set
        {
            Set(ref _path, value);
            // Copy is enabled only for a non-empty path.
            if (!string.IsNullOrEmpty(_path))
            {
                EnableCopy = true;
            }
            else
            {
                EnableCopy = false;
            }
            OnTriggerImmediatePathChange?.Invoke(Path);
        }
    }

    public bool AllowRemove { get; private set; }

    public bool EnableRemove
    {
        get => _enable;
        set
        {
            _enable = value;
            NotifyOfPropertyChange("EnableRemove");
        }
    }

    public bool EnableCopy
    {
        get => _enableCopy;
        set
        {
            _enableCopy = value;
            NotifyOfPropertyChange("EnableCopy");
        }
    }
    #endregion UI Properties

    #region UI properties events

    public event Action<string> OnPathChanged;

    public event Action<string> OnTriggerImmediatePathChange;

    public event Action<string> OnRemovePath;

    #endregion UI properties events

    #region Private

    private IDisposable _observable;
    private string _path;
    private object _view;

    /// <summary>
    /// Runs on the UI thread from the sampled pipeline; a path that is not an existing directory
    /// raises nothing.
    /// </summary>
    private void InvokePath()
    {
        if (Directory.Exists(Path))
        {
            OnPathChanged?.Invoke(Path);
        }
    }

    private bool _enableCopy;
    private bool _enable = true;
    #endregion Private
}
