/*
 * Declares the checks run on project input files: validating an EO file against an image log
 * format and checking for metadata.
 */
using P1WindowsFoundation.ProjectLog;
using System.Text.Json;


namespace ObvoNo.Model
{
    public interface IProjectFileValidator
    {
        public enum EOType
        {
            Unknown,
            ImageLog,
            CsvFile
        }

        /// <summary>
        /// Reports through type whether the file was read as an image log or a CSV file.
        /// </summary>
        ValidationResult ValidateEOFile(string fileName, ImageLogFormat format, out EOType type, P1WindowsFoundation.ProjectLog.ProjectLog projectLog);
     
        ValidationResult HasMetaData(string fileName);
    }
}
