/*
 * Sets the app-wide culture to en-US, then makes sure a shared ObvoNo folder and its Logs
 * subfolder exist under the machine-wide application data path before starting a timestamped main
 * log there. Only folders created here get the extra access rule; folders that already exist are
 * left as they are. If the folders cannot be created, a message is shown and the exception is
 * rethrown, so construction fails.
 */
using DalveRix.Logging;

using ObvoNo.Utility;

using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;


namespace ObvoNo;

public partial class App
{
    /// <summary>
    /// Gets the folder where logs are written
    /// </summary>
    public string DebugLogFolder { get; }

    public App()
    {
        // Set US number format for app
        var usCultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
        // The defaults cover threads created later, but the current thread already has its
        // culture, so it is set explicitly below.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = usCultureInfo;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = usCultureInfo;
        Thread.CurrentThread.CurrentCulture = usCultureInfo;
        Thread.CurrentThread.CurrentUICulture = usCultureInfo;

        var commonAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ObvoNo";
        DebugLogFolder = commonAppDataFolder + "\\Logs";
        try
        {
            CreateDirectoryIfItDoesNotExist(commonAppDataFolder);
            CreateDirectoryIfItDoesNotExist(DebugLogFolder);
        }
        catch (Exception)
        {
            MessageBox.Show($"Fatal error: application cannot create files in\n{commonAppDataFolder}\n\nCheck access rights or run as administrator");
            throw;
        }

        // Dots replace colons in the time because Windows file names cannot contain colons; each
        // launch to a different second gets its own file.
        var fileName = $@"MainLog {DateTime.Now:yyyy-MM-dd HH.mm.ss}.txt";

        Logger.MainLogSetup(DebugLogFolder, "", fileName);
    }

    bool CreateDirectoryIfItDoesNotExist(string folder)
    {
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
            SetDirectoryPermission(folder);
            return true;
        }
        return false;
    }

    void SetDirectoryPermission(string folder)
    {
        // ObjectInherit with InheritOnly makes this full-control rule for Everyone apply to files
        // created inside the folder, not to the folder itself.
        var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount));
        var rule = new FileSystemAccessRule(everyone,
            FileSystemRights.FullControl,
            InheritanceFlags.ObjectInherit,
            PropagationFlags.InheritOnly,
            AccessControlType.Allow);

        var directoryInfo = new DirectoryInfo(folder);
        var dSecurity = directoryInfo.GetAccessControl();
        dSecurity.AddAccessRule(rule);
        directoryInfo.SetAccessControl(dSecurity);
    }
}
