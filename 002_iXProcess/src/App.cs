/*
 * Sets up the application's environment before any window opens: the constructor refuses a second
 * running instance, fixes the culture to en-US, and creates the shared data folders under the
 * all-users application data folder. It then starts window-position persistence and the main log.
 * Windows pass through two hooks. RegisterWindowPlace, reached through UiWindow.RegisterWindow,
 * feeds WindowPlace and the _windows list that RestoreWindowsPositions walks. AddTopWindow fills
 * TopWindowList, whose windows OnDeactivated hides and OnActivated shows again.
 */
using Caliburn.Micro;
using DalveRix.Logging;
using DalveRix.Utils;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.Utils;
using RestoreWindowPlace;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;

namespace iXProcess;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application {

  public App() {

    var proc = Process.GetCurrentProcess();
    // Counts every process that has this process's name, including the current one, so a count
    // above one means another copy is already running.
    if (Process.GetProcesses().Where(p => p.ProcessName == proc.ProcessName).Count() > 1) {
      MessageBox.Show("Another instance of iX Process is already running...\n\nIf it cannot be terminated, a restart of the computer should help");
      Current.Shutdown();
    }

    // Sets both the defaults for threads created later and the current thread, so number and date
    // formatting do not depend on the operating system locale.
    var ci = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
    System.Globalization.CultureInfo.DefaultThreadCurrentCulture = ci;
    System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = ci;
    System.Threading.Thread.CurrentThread.CurrentCulture = ci;
    System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

    var allUsersApplicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\iXProcess";
    ConfigFolder = allUsersApplicationDataFolder + @"\Config";
    ConfigBackupFolder = allUsersApplicationDataFolder + @"\Config\Backup";
    DebugLogFolder = allUsersApplicationDataFolder + @"\Logs";
    MapCacheFolder = allUsersApplicationDataFolder + @"\MapCache";
    ReportCacheFolder = allUsersApplicationDataFolder + @"\ReportCache";
    Diagnostics = allUsersApplicationDataFolder + @"\Diagnostics";
    ColorProfileFolder = allUsersApplicationDataFolder + @"\ColorProfiles";
    FilmCurveFolder = allUsersApplicationDataFolder + @"\FilmCurves";
    RecipeFolder = allUsersApplicationDataFolder + @"\Recipes";
    GainMapFolder = allUsersApplicationDataFolder + @"\GainMaps";
    CameraConfigFolder = allUsersApplicationDataFolder + @"\CameraSystemConfig";
    ImportFormatFolder = allUsersApplicationDataFolder + @"\ImportFormats";

    // Read before the folders are created below; checked afterwards it would always be false.
    var firstTimeRun = !Directory.Exists(allUsersApplicationDataFolder);

    try {
      // Parents are created before their children (the root before Config, Config before
      // Config\Backup), so each folder is created by the helper and gets the permission rule.
      _ = CreateDirectoryIfItDoesNotExist(allUsersApplicationDataFolder);
      _ = CreateDirectoryIfItDoesNotExist(ConfigFolder);
      _ = CreateDirectoryIfItDoesNotExist(ConfigBackupFolder);
      _ = CreateDirectoryIfItDoesNotExist(DebugLogFolder);
      _ = CreateDirectoryIfItDoesNotExist(MapCacheFolder);
      _ = CreateDirectoryIfItDoesNotExist(ReportCacheFolder);
      _ = CreateDirectoryIfItDoesNotExist(Diagnostics);
      _ = CreateDirectoryIfItDoesNotExist(ColorProfileFolder);
      _ = CreateDirectoryIfItDoesNotExist(FilmCurveFolder);
      _ = CreateDirectoryIfItDoesNotExist(RecipeFolder);
      _ = CreateDirectoryIfItDoesNotExist(GainMapFolder);
      _ = CreateDirectoryIfItDoesNotExist(CameraConfigFolder);
      _ = CreateDirectoryIfItDoesNotExist(ImportFormatFolder);

      HandleLogFilesOnStartup();
    }
    catch (Exception) {
      // Any failure in folder creation or log handling shows this message and is rethrown, so the
      // application does not start.
      _ = MessageBox.Show($"Fatal error: application cannot create files in\n{allUsersApplicationDataFolder}\n\nCheck access rights or run as administrator");
      throw;
    }

    // Assigned only after the folders were set up without an exception.
    FirstTimeRun = firstTimeRun;

    WindowPlace = new WindowPlace(ConfigFolder + @"\ui.config");
    UiWindow.RegisterWindow = new Action<Window, string>(RegisterWindowPlace);

    // Main logfile
    var mainLogFilename = $"MainLog {System.DateTime.Now:yyyy-MM-dd HH.mm.ss}.txt";
    // The time is written with dots because colons are not allowed in Windows file names.
    Logger.MainLogSetup(DebugLogFolder, "", mainLogFilename);
  }

  /// <summary>
  /// Returns true only when it created the folder, so the permission rule is added to new folders
  /// only, never to existing ones.
  /// </summary>
  private Boolean CreateDirectoryIfItDoesNotExist(String folder) {
    if (!Directory.Exists(folder)) {
      _ = Directory.CreateDirectory(folder);
      SetDirectoryPermission(folder);
      return true;
    }
    return false;
  }

  private void SetDirectoryPermission(String folder) {
    // The world SID is translated to its account name, which depends on the system language.
    var sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
    var usr = (NTAccount)sid.Translate(typeof(NTAccount));
    // ObjectInherit together with InheritOnly makes the full-control rule apply to files created
    // in the folder, not to the folder itself or to subfolders.
    var rule = new FileSystemAccessRule(usr, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);

    var folderInfo = new DirectoryInfo(folder);
    var access = folderInfo.GetAccessControl();
    access.AddAccessRule(rule);

    folderInfo.SetAccessControl(access);
  }

  /// <summary>
  /// Window positions are saved once the base exit handling has run.
  /// </summary>
  protected override void OnExit(ExitEventArgs e) {
    base.OnExit(e);
    WindowPlace.Save();
  }

  /// <summary>
  /// Keeps track of the top windows - they are hidden
  /// when moving to another program and shown again on return
  /// </summary>
  public List<Window> TopWindowList = new List<Window>(8);
  /// <summary>
  /// Holds only the windows that OnDeactivated hid, so activation shows those and not windows
  /// hidden for other reasons.
  /// </summary>
  private List<Window> _hiddenWindowList = new List<Window>(8);

  protected override void OnDeactivated(EventArgs e) {
    foreach (var win in TopWindowList) {
      if (win.Visibility != Visibility.Hidden) {
        win.Visibility = Visibility.Hidden;
        _hiddenWindowList.Add(win);
      }
    }
    base.OnDeactivated(e);
  }

  /// <summary>
  /// An exception on one window is swallowed so the rest are still shown, and the list is cleared
  /// for the next deactivation.
  /// </summary>
  protected override void OnActivated(EventArgs e) {
    foreach (var win in _hiddenWindowList) {
      try {
        if (win.IsLoaded) {
          win.Visibility = Visibility.Visible;
        }
        else {
          Logger.LogWarning("Activating a window that is not loaded. Why will we get here?");
        }
      }
      catch (Exception) { }
    }
    _hiddenWindowList.Clear();
    base.OnActivated(e);
  }

  /// <summary>
  /// Null and windows already in the list are ignored.
  /// </summary>
  public void AddTopWindow(Window window) {
    if (window != null && !TopWindowList.Contains(window)) {
      TopWindowList.Add(window);
    }
  }

  private WindowPlace WindowPlace { get; }
  public Boolean FirstTimeRun { get; }
  public String ConfigFolder { get; }
  public String ConfigBackupFolder { get; }
  public String DebugLogFolder { get; }
  public String MapCacheFolder { get; }
  public String ReportCacheFolder { get; }
  public String Diagnostics { get; }
  public String ColorProfileFolder { get; }
  public String FilmCurveFolder { get; }
  public String RecipeFolder { get; }
  public String GainMapFolder { get; }
  public String CameraConfigFolder { get; }
  public String ImportFormatFolder { get; }
  public ProgramArguments CommandLineArguments { set; get; }

  /// <summary>
  /// Each registered window is set to normal state and moved to the top-left of the work area
  /// through its own Dispatcher, so this can be called from another thread; positions are then
  /// saved.
  /// </summary>
  public void RestoreWindowsPositions() {
    var desktopWorkingArea = SystemParameters.WorkArea;
    foreach (var window in _windows) {
      window.Dispatcher.Invoke(() => {
        window.WindowState = WindowState.Normal;
        window.Left = desktopWorkingArea.Left;
        window.Top = desktopWorkingArea.Top;
      });
    }
    WindowPlace.Save();
  }

  /// <summary>
  /// Every window passed to RegisterWindowPlace, in order; duplicates are not filtered.
  /// </summary>
  private List<Window> _windows = new List<Window>();
  public void RegisterWindowPlace(Window window, string windowId) {
    WindowPlace.Register(window, windowId);
    _windows.Add(window);
  }

  private void HandleLogFilesOnStartup() {
  }
}
