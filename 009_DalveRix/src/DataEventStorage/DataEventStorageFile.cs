using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using DalveRix.Logging;

namespace DalveRix.DataEventStorage
{
    /// <summary>
    ///     An import/export utility
    /// </summary>
    public class DataEventStorageFile
    {
        /// <summary>
        ///     Settings file version enforcements
        /// </summary>
        public enum VersionEnforcement
        {
            /// <summary>
            ///     No enforcement
            /// </summary>
            None,

            /// <summary>
            ///     Version must match
            /// </summary>
            Version,

            /// <summary>
            ///     Version and build number must math
            /// </summary>
            VersionAndBuild
        }

        /// <summary>
        /// This key is looked up in imported data for the camera check. Export never adds it
        /// itself, so it is present only if an exported entry uses this key.
        /// </summary>
        private const string _activeCameraSystemConfig = "ActiveCameraSystemConfigurations";
        private readonly string _ourVersion;
        private readonly string _ourBuild;
        /// <summary>
        /// These initial names are always replaced in the constructor.
        /// </summary>
        private string _settingsFormatKey = "SettingsFormat";
        private string _versionKey = "iXFlightProVersion";
        private string _buildKey = "iXFlightProBuild";
        private string _enforceVersionCheckKey = "iXFlightProEnforceVersionCheck";
        private string _checkKey = "iXFlightProCheck"; // checksum to ensure data have not been tampered with
        /// <summary>
        /// Export always writes this format value, and Import rejects any other value.
        /// </summary>
        private readonly string _format = "1";

        /// <summary>
        ///     Create a file import/export utility
        /// </summary>
        /// <param name="applicationName">Application name</param>
        /// <param name="majorVersion">Application major version</param>
        /// <param name="minorVersion">Application minor version</param>
        /// <param name="buildNo">Application build no.</param>
        public DataEventStorageFile(string applicationName, int majorVersion, int minorVersion, int buildNo)
        {
            _ourVersion = $"{majorVersion}.{minorVersion}";
            _ourBuild = buildNo.ToString();

            // Spaces become underscores in every header key. For example, "My App" gives
            // "My_AppVersion".
            applicationName = applicationName.Replace(' ', '_');
            _settingsFormatKey = applicationName + "SettingsFormat";
            _versionKey = applicationName + "Version";
            _buildKey = applicationName + "Build";
            _enforceVersionCheckKey = applicationName + "EnforceVersionCheck";
            _checkKey = applicationName + "Check";
        }

        /// <summary>
        ///     Export data to a file
        /// </summary>
        /// <param name="storage">Data event list</param>
        /// <param name="fileName">File name</param>
        /// <param name="enforceVersionCheck">Import version check enforcement strategy</param>
        /// <param name="groupList">Override default of what to export</param>
        /// <param name="mapSerialToName">Optional function to map serial IDs to names</param>
        /// <param name="doNotAppendToFile">If true this will overwrite the file content instead of appending it</param>
        /// <param name="filterListedFilesByHandler">If true only listed entries whose data event is the one known to the data event handler (DataEventBase.DataEventList) are exported</param>
        /// <returns>True if successful, else false. See message for more details</returns>
        public bool Export(List<PersistentDataEventEntry> storage, string fileName,
            VersionEnforcement enforceVersionCheck, Dictionary<string, bool> groupList,
            Func<string, string> mapSerialToName = null, bool doNotAppendToFile = true, bool filterListedFilesByHandler = false)
        {
            // Header keys are added first. In the mapped branch below, an entry with a repeated
            // key keeps the last value added.
            var data = new Dictionary<string, string>();

            // Append version information to data to be exported

            data.Add(_settingsFormatKey, _format);
            data.Add(_versionKey, _ourVersion);
            data.Add(_buildKey, _ourBuild);
            switch (enforceVersionCheck)
            {
                case VersionEnforcement.VersionAndBuild:
                    // The enforcement level is stored as a string code that Import compares
                    // against "0" and "2".
                    data.Add(_enforceVersionCheckKey, "2");
                    break;
                case VersionEnforcement.Version:
                    data.Add(_enforceVersionCheckKey, "1");
                    break;
                case VersionEnforcement.None:
                default:
                    data.Add(_enforceVersionCheckKey, "0");
                    break;
            }

            // The check key is present but blank while the hash is computed. Import blanks it the
            // same way before recomputing, so the hash covers every other key and value.
            data.Add(_checkKey, "");

            // Add all data event to be exported. Replace serial name with identifiblle names to make the settings file portable.

            foreach (var entry in storage)
            {
                // When filtering is on, an entry is skipped unless its event is the exact instance
                // registered under its name in DataEventBase.DataEventList.
                if (filterListedFilesByHandler &&
                    !(DataEvents.DataEventBase.DataEventList.TryGetValue(entry.DataEvent.Name, out var known) && known == entry.DataEvent))
                    continue;

                if (entry.IncludeInExport)
                {
                    var shouldExport = false;
                    // A null groupList exports every group. With a map, a group that is absent
                    // from it is not exported, because TryGetValue leaves shouldExport false.
                    if (groupList != null)
                    {
                        groupList.TryGetValue(entry.Group, out shouldExport);
                    }
                    else
                    {
                        shouldExport = true;
                    }

                    if (shouldExport)
                    {
                        if (mapSerialToName != null)
                        {
                            // The mapped name becomes the file key. Import applies the same
                            // mapping, so both sides need the same mapping to match keys.
                            var serial = mapSerialToName(entry.Key);
                            try
                            {
                                var entryData = entry.DataEvent.Serialize();
                                if (data.ContainsKey(serial))
                                    data[serial] = entryData;
                                else
                                    data.Add(serial, entryData);
                            }
                            catch (Exception e)
                            {
                                Logger.LogInformation(e.Message);
                            }
                        }
                        else
                        {
                            data.Add(entry.Key, entry.DataEvent.Serialize());
                        }
                    }
                }
            }

            // Prepare file, i.e. create a  hash and complete file content

            data[_checkKey] = ComputeHash(data); // Add a file hash to the data to protect against tampering of the data

            // Persist file

            try
            {
                var options = new JsonSerializerOptions { WriteIndented = true };

                var dataString = JsonSerializer.Serialize(data, options);
                File.WriteAllText(fileName, dataString);
                Message = "Settings successfully exported to " + fileName + "\n\n" + dataString;
                return true;
            }
            catch (ConfigurationErrorsException e)
            {
                Message = "Error exporting settings";
                Logger.LogError(Message, e);
            }
            catch (Exception e)
            {
                Message = "Error exporting settings";
                Logger.LogError(Message, e);
            }

            return false;
        }

        /// <summary>
        ///     Imports data from a file
        /// </summary>
        /// <param name="storage">Data event list to import into</param>
        /// <param name="fileName">File name</param>
        /// <param name="groupList">Override default of what to import</param>
        /// <param name="bypassVersionCheck">Bypass version check</param>
        /// <param name="mapSerialToName">Optional function to map serial IDs to names</param>
        /// <param name="checkCameraSystemConfig">Optional function to check that camera system configuration is supported (crossfeed file vs active system config)</param>
        /// <param name="shouldImportBeDone">Optional function to deselect some data events, i.e. postpone import</param>
        /// <returns>True if successful, else false. See message for more details</returns>
        public bool Import(List<PersistentDataEventEntry> storage, string fileName, Dictionary<string, bool> groupList,
            bool bypassVersionCheck = false, Func<string, string> mapSerialToName = null,
            Func<string, (bool result, string activeSystem)> checkCameraSystemConfig = null, Func<string, bool> shouldImportBeDone = null)
        {
            var data = new Dictionary<string, string>();
            var messageBuilder = new StringBuilder();

            // Read from file

            try
            {
                if (File.Exists(fileName))
                {
                    try
                    {
                        // A parse error is swallowed and leaves data empty, so the header lookups
                        // below fail and the file is reported invalid.
                        data = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(fileName));
                    } catch (Exception) { }

                    var version = "";
                    var build = "";
                    var format = "";
                    var check = "";
                    var enforceVersionCheck = "";
                    var validFile = true;

                    // &= evaluates every lookup, and a single missing header key makes the file
                    // invalid.
                    validFile &= data.TryGetValue(_settingsFormatKey, out format);
                    validFile &= data.TryGetValue(_versionKey, out version);
                    validFile &= data.TryGetValue(_buildKey, out build);
                    validFile &= data.TryGetValue(_enforceVersionCheckKey, out enforceVersionCheck);
                    validFile &= data.TryGetValue(_checkKey, out check);

                    // Check checksum

                    if (validFile)
                    {
                        // Restores the export-time state before hashing. Because entry hashes are
                        // combined with XOR, the key order in the file does not matter.
                        data[_checkKey] = "";
                        if (ComputeHash(data) != check)
                        {
                            var message = "Trying to import settings with invalid check sum";
                            messageBuilder.AppendLine(message);
                            Logger.LogInformation(message);
                            validFile = false;
                        }
                    }

                    // Check settings format

                    if (validFile && format != _format)
                    {
                        var message = "Trying to import settings with invalid format (" + format + ")";
                        messageBuilder.AppendLine(message);
                        Logger.LogInformation(message);
                        validFile = false;
                    }

                    // Check version
                    if (validFile && !bypassVersionCheck)
                    {
                        var success = true;
                        Version storedVersion = null;
                        Version ourVersion = null;

                        // Version.TryParse needs at least "major.minor". _ourVersion always has
                        // that form.
                        success &= Version.TryParse(version, out storedVersion);
                        success &= Version.TryParse(_ourVersion, out ourVersion);

                        // Any code other than "0" enforces the check, including unknown codes. The
                        // comparison is numeric per component, so a "3.10" file is newer than
                        // "3.9" and is rejected by a 3.9 application, while a "3.1" file is
                        // accepted.
                        if (enforceVersionCheck != "0")
                        {
                            var error = false;
                            if (success)
                            {
                                if (storedVersion > ourVersion)
                                {
                                    error = true;
                                }
                            }
                            else if (_ourVersion != version)
                            {
                                error = true;
                            }

                            if (error)
                            {
                                var message = "Trying to import settings with invalid version";
                                messageBuilder.AppendLine(message);
                                Logger.LogInformation(message);
                                validFile = false;
                            }
                        }

                        // Code "2" also requires an exact version and build match, independently
                        // of the comparison above.
                        if (enforceVersionCheck == "2")
                        {
                            if (_ourVersion != version || _ourBuild != build)
                            {
                                var message = "Trying to import settings with invalid build";
                                messageBuilder.AppendLine(message);
                                Logger.LogInformation(message);
                                validFile = false;
                            }
                        }
                    }

                    // Check camera system config
                    if (validFile && checkCameraSystemConfig != null)
                    {
                        // The value is null when the file has no camera entry. This check returns
                        // immediately with its own message instead of adding the generic "not
                        // valid" line.
                        data.TryGetValue(_activeCameraSystemConfig, out var cameraSystemConfig);
                        var (result, activeSystem) = checkCameraSystemConfig(cameraSystemConfig); // a 'crosspoint file' can contain both 'standard and steoro' so just check that the active is part of the imported
                        if (result == false)
                        {
                            var message = "Camera system configuration in file did not match the active system. You can import everything but the camera settings by unchecking 'Camera Settings'.\n" +
                                          "The Camera System Configuration in the file is a " + activeSystem + " system";
                            Logger.LogWarning(message);
                            messageBuilder.AppendLine(message);
                            Message = messageBuilder.ToString();
                            return false;
                        }
                    }

                    // All checks completed. It is time to import data

                    if (!validFile)
                    {
                        var message = "Settings file is not valid";
                        Logger.LogWarning(message);
                        messageBuilder.AppendLine(message);
                        Message = messageBuilder.ToString();
                        return false;
                    }

                    messageBuilder.AppendLine("Settings successfully imported");
                    messageBuilder.AppendLine("Changes:");
                    messageBuilder.AppendLine("");

                    // Only entries in storage are considered, so keys in the file without a
                    // matching entry are ignored. A null groupList imports all groups, and a group
                    // absent from the map is skipped.
                    foreach (var entry in storage)
                    {
                        if (entry.IncludeInExport)
                        {
                            var key = entry.Key;
                            if (mapSerialToName != null)
                            {
                                key = mapSerialToName(entry.Key);
                            }

                            var okToImport = true;
                            if (groupList != null)
                            {
                                groupList.TryGetValue(entry.Group, out okToImport);
                            }

                            if (okToImport && data.ContainsKey(key))
                            {
                                var currentValue = entry.DataEvent.Serialize();
                                var importedValue = data[key];
                                // Unchanged values are neither applied nor listed.
                                // shouldImportBeDone is consulted only for values that differ.
                                if (currentValue != importedValue)
                                {
                                    if (shouldImportBeDone != null)
                                    {
                                        okToImport = shouldImportBeDone(key);
                                    }

                                    if (okToImport)
                                    {
                                        // Entries are applied in storage order. An exception here
                                        // reaches the outer catch and returns false, leaving the
                                        // entries already applied in place.
                                        entry.DataEvent.Deserialize(importedValue);
                                        // The -40 left-aligns the name in a 40-character column.
                                        messageBuilder.AppendLine($"{entry.DataEvent.Name,-40}  {currentValue} -> {importedValue}");
                                    }
                                }
                            }
                        }
                    }

                    Message = messageBuilder.ToString();
                    return true;
                }
                else
                {
                    Message = "Cannot find file " + fileName;
                    return false;
                }
            }
            catch (Exception e)
            {
                Message = "Cannot open settings file " + fileName;
                Logger.LogInformation(Message + " " + e.Message);
                return false;
            }
        }

        /// <summary>
        ///     Restore data to default
        /// </summary>
        /// <param name="storage">Data event list to restore</param>
        /// <param name="groupList">Override default of what to restore</param>
        /// <returns>True if successful, else false. See message for more details</returns>
        public bool RestoreToDefault(List<PersistentDataEventEntry> storage, Dictionary<string, bool> groupList)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("Settings successfully reset to default");

            stringBuilder.AppendLine("");

            foreach (var entry in storage)
            {
                // Group selection follows the same rules as export. The entry's own
                // RestoreToDefault flag must also be true. This method always returns true.
                var okToRestore = false;
                if (groupList != null)
                {
                    groupList.TryGetValue(entry.Group, out okToRestore);
                }
                else
                {
                    okToRestore = true;
                }

                okToRestore &= entry.RestoreToDefault;
                if (okToRestore)
                {
                    stringBuilder.AppendLine($"{entry.DataEvent.Name,-40} restored");
                    entry.DataEvent.SetToDefault();
                }
                else
                {
                    stringBuilder.AppendLine($"{entry.DataEvent.Name,-40} not restored");
                }
            }

            Message = stringBuilder.ToString();

            return true;
        }

        /// <summary>
        ///     Message resulting from a Export or Import
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Takes the SHA1 of key+value for each entry and XORs them into one 20-byte result, so the
        /// result does not depend on enumeration order. BitConverter gives "AB-CD-…", and removing
        /// the dashes leaves 40 hex characters.
        /// </summary>
        private string ComputeHash(Dictionary<string, string> settings)
        {
            using (var sha = SHA1.Create())
            {
                byte[] hash = null;

                foreach (var entry in settings)
                {
                    var entryHash = sha.ComputeHash(Encoding.UTF8.GetBytes(entry.Key + entry.Value));
                    if (hash == null)
                    {
                        hash = entryHash;
                    }
                    else
                    {
                        ExclusiveOR(ref hash, entryHash);
                    }
                }

                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        /// <summary>
        /// XORs in place. When the lengths differ, destination is left unchanged and false is
        /// returned. SHA1 outputs are always 20 bytes, so the lengths here always match.
        /// </summary>
        private static bool ExclusiveOR(ref byte[] destination, byte[] src)
        {
            if (destination.Length == src.Length)
            {
                for (var i = 0; i < destination.Length; ++i)
                {
                    destination[i] = (byte)(destination[i] ^ src[i]);
                }

                return true;
            }

            return false;
        }
    }
}
