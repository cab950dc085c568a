// Stands in for the RestoreWindowPlace package: remembers each registered window's position and size
// under its key, saved to and read from the file given.
using System.IO;
using System.Windows;
using System.Xml.Linq;

namespace RestoreWindowPlace;

public class WindowPlace
{
    private readonly string _file;
    private readonly Dictionary<string, Rect> _places = new();
    private readonly Dictionary<string, Window> _windows = new();

    public WindowPlace(string file)
    {
        _file = file;
        if (!File.Exists(file)) return;
        try
        {
            foreach (var e in XElement.Load(file).Elements("Window"))
                _places[(string)e.Attribute("Key")] = Rect.Parse((string)e.Attribute("Rect"));
        }
        catch (Exception)
        {
            // An unreadable file starts with no remembered places.
        }
    }

    public void Register(Window window, string key)
    {
        _windows[key] = window;
        // A window may belong to another UI thread (the progress window has its own), so it is
        // only touched through its own dispatcher.
        window.Dispatcher.Invoke(() =>
        {
            if (_places.TryGetValue(key, out var rect) && !rect.IsEmpty)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = rect.Left;
                window.Top = rect.Top;
                window.Width = rect.Width;
                window.Height = rect.Height;
            }
            window.Closing += (_, _) => Remember(key, window);
        });
    }

    private void Remember(string key, Window window)
    {
        var rect = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight) : window.RestoreBounds;
        if (!rect.IsEmpty) _places[key] = rect;
    }

    public void Save()
    {
        // A window whose thread has already ended was remembered when it closed.
        foreach (var pair in _windows)
            if (!pair.Value.Dispatcher.HasShutdownStarted)
                pair.Value.Dispatcher.Invoke(() => { if (pair.Value.IsLoaded) Remember(pair.Key, pair.Value); });
        var dir = Path.GetDirectoryName(_file);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        new XElement("WindowPlaces", _places.Select(p => new XElement("Window",
            new XAttribute("Key", p.Key), new XAttribute("Rect", p.Value.ToString(System.Globalization.CultureInfo.InvariantCulture))))).Save(_file);
    }
}
