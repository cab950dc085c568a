using DalveRix.DataEvents;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;


namespace iXProcess.UiSettings.ImportExport
{
    // Encapsulates the logic for exporting and importing settings defined in the DataEventHandler 
    internal class ImportExportSettings
    {
        // Restores the default settings for all settings known to the data event handler.
        // This expects a data event list and a data dictionary as parameter, both typically from the sytem DataEventStorage
        // The restored settings will both be placed into the list of events, as well as the dictionary
        public bool Restore(List<DataEventBase> dataEvent, Dictionary<string, string> data)
        {
            // Cleared first so only the defaulted values remain; a duplicate event name throws
            // from Add.
            data.Clear();
            foreach (var e in dataEvent)
            {
                e.SetToDefault();
                data.Add(e.Name, e.Serialize());
            }
            return true;
        }

        public bool RestoreConfig(ref P1.ImageSdk.ConvertConfig data)
        {
            // Replaces the caller's reference with a freshly constructed default config.
            data = new P1.ImageSdk.ConvertConfig();
            return true;
        }

        // Exports/writes the contents of the given data dictionary to the given disk path
        public bool Write(Dictionary<string, string> data, string path)
        {
            if (path == null)
            {
                return false;
            }

            // The shared dictionary is cleared before copying so values from earlier calls do not
            // leak into this file.
            _settings.Clear();

            foreach (var e in data)
            {
                _settings.Add(e.Key, e.Value);
            }

            var options = new JsonSerializerOptions { WriteIndented = true };
            var jsonString = JsonSerializer.Serialize(_settings, options);
            try
            {
                File.WriteAllText(path, jsonString);
            }
            catch (Exception e)
            {
                Logger.LogError("Could not write export file. " + e.Message);
                return false;
            }
            return true;
        }

        public bool WriteConfig(P1.ImageSdk.ConvertConfig data, string path)
        {
            if (path == null)
            {
                return false;
            }

            var jsonString = data.Serialize();
            try
            {
                File.WriteAllText(path, jsonString);
            }
            catch (Exception e)
            {
                Logger.LogError("Could not write export file. " + e.Message);
                return false;
            }
            return true;
        }

        // Imports/Reads a data dictionary from a disk file and copies the contents into the given dictionary
        public bool Read(ref Dictionary<string, string> data, string path)
        {
            if (path == null)
            {
                return false;
            }
            try
            {
                var jsonString = File.ReadAllText(path);
                // The result is stored in the shared field, so a later Write starts from it after
                // clearing.
                _settings = JsonSerializer.Deserialize<Dictionary<string, string>>(jsonString);
            }
            catch (Exception e)
            {
                Logger.LogError("Could not read import file. " + e.Message);
                return false;
            }

            // The caller's dictionary is cleared only after a successful read, so a failed read
            // leaves it unchanged.
            data.Clear();
            foreach (var e in _settings)
            {
                data.Add(e.Key, e.Value);
            }

            return true;
        }

        public bool ReadConfig(ref P1.ImageSdk.ConvertConfig data, string path)
        {
            if (path == null)
            {
                return false;
            }
            try
            {
                var jsonString = File.ReadAllText(path);
                // On a read or parse error the caller's config is left unchanged.
                data = P1.ImageSdk.ConvertConfig.Deserialize(jsonString);
            }
            catch (Exception e)
            {
                Logger.LogError("Could not read import file. " + e.Message);
                return false;
            }

            return true;
        }

        // Holds the dictionary of settings
        private Dictionary<string, string> _settings = new();
    }

}
