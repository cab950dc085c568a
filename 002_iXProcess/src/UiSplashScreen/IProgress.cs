namespace iXProcess.UiSplashScreen;

/// <summary>
/// Start-up progress as the configurator reports it to the splash screen.
/// </summary>
public interface IProgress
{
    string ProgressText { set; }
    int IncrementProgress { set; }
    int Progress { get; set; }
    int MaxProgress { get; set; }
}
