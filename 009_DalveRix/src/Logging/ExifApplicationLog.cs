/*
 * An ApplicationLog tagged "Exif" that writes without timestamps and whose file the static
 * Terminate and Continue close and reopen by exact path.
 */
namespace DalveRix.Logging
{
    public class ExifApplicationLog : ApplicationLog
    {      
        public ExifApplicationLog(string name, string directory, string filename)
            : base(name, directory, filename, false, true, false, true)
        {
            Type = "Exif";
        }
        public static void Terminate(string path)
        {
            TerminateExifLogs(path);
        }
        public static void Continue(string path)
        {
            ContinueExifLogs(path);
        }
    }
}
