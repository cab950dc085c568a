/*
 * Shows a splash window on its own STA background thread and reports start-up progress to it
 * through the IProgress setters. The constructor starts that thread and blocks, polling every 100
 * ms, until ThreadMain has created the window; ThreadMain then runs that thread's dispatcher loop.
 * Each update is marshalled synchronously to that dispatcher, and after CloseSplashScreen updates
 * become no-ops.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace iXProcess.UiSplashScreen;

public class SplashScreenController : IProgress
{
    private SplashScreen _splashScreen;
    private Thread _splashWindowThread;
    private int _progress;
    private int _maxProgress = 100;
    private string _progressText = "Starting iX Process";

    private int _major;
    private int _minor;
    private int _build;
    private string _buildTypeText;
    private string _copyrightText;

    public SplashScreenController(int major, int minor, int build, string buildTypeText, string copyrightText)
    {
        _major = major;
        _minor = minor;
        _build = build;
        _buildTypeText = buildTypeText;
        _copyrightText = copyrightText;

        _splashWindowThread = new Thread(ThreadMain);
        _splashWindowThread.SetApartmentState(ApartmentState.STA);
        _splashWindowThread.Priority = ThreadPriority.Normal;
        // As a background thread it does not keep the process alive on its own.
        _splashWindowThread.IsBackground = true;
        _splashWindowThread.Start();

        while (_splashScreen is null)
        {
            Thread.Sleep(100);
        }
    }

    public void CloseSplashScreen()
    {
        if (_splashScreen is null)
        {
            return;
        }
        _splashScreen.Dispatcher.Invoke(() =>
        {
            _splashScreen.Close();
        });
        // Clearing the field makes later UpdateContent and close calls return early.
        _splashScreen = null;
        _splashWindowThread = null;
    }

    public void UpdateContent()
    {
        if (_splashScreen is null)
        {
            return;
        }

        _splashScreen.Dispatcher.Invoke(() =>
        {
            // The stored text gets "..." appended, e.g. "Loading" shows as "Loading...".
            UpdateScreen(_progress, _maxProgress, _progressText + "...");
        });
    }

    private void UpdateScreen(int progress, int maxProgress, string text)
    {
        _splashScreen.ProgressText.Text = text;
        _splashScreen.ProgressBar.Value = progress;
        _splashScreen.ProgressBar.Maximum = maxProgress;
    }

    #region IProgress implementation
    public string ProgressText
    {
        set
        {
            _progressText = value;
            UpdateContent();
        }
    }

    public int IncrementProgress
    {
        set
        {
            // Negative increments are ignored and the sum is capped at the maximum: with maximum
            // 100 and progress 90, an increment of 25 gives 100.
            if (value >= 0)
            {
                _progress = Math.Min(_maxProgress, _progress + value);
                UpdateContent();
            }
        }
    }

    public int Progress
    {
        get
        {
            return _progress;
        }

        set
        {
            if (value >= 0)
            {
                _progress = Math.Min(_maxProgress, value);
                UpdateContent();
            }
        }
    }

    public int MaxProgress
    {
        get
        {
            return _maxProgress;
        }

        set
        {
            // Lowering the maximum pulls progress down with it: progress 80 with a new maximum of
            // 50 becomes 50.
            _maxProgress = value;
            _progress = Math.Min(_maxProgress, _progress);
            UpdateContent();
        }
    }

    #endregion IProgress implementation

    private void ThreadMain()
    {
        _splashScreen = new SplashScreen();
        _splashScreen.Copyright.Text = _copyrightText;
        // For example 3, 2 and "Beta" show as "3.2 Beta"; the build number goes to its own label.
        _splashScreen.AppVersion.Text = $"{_major}.{_minor} {_buildTypeText}";
        _splashScreen.BuildNumber.Text = $"{_build}";
        _splashScreen.Show();
        Dispatcher.Run();
    }
}
