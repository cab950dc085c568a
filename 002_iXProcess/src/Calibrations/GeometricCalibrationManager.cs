using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Windows;
using DalveRix.Logging;
using P1WindowsFoundation.UiMessageBox;

namespace iXProcess.Calibrations
{
    /// <summary>
    /// The calibrations of all cameras by serial number, kept in one JSON file (the configuration
    /// folder's GeometricCalibrations.json). The file is read at construction.
    /// </summary>
    public class GeometricCalibrationManager
    {
        private readonly string _path;

        public GeometricCalibrationManager(string path)
        {
            _path = path;
            ReadFromFile(null);
        }

        public Dictionary<string, GeometricCalibration> CalibrationList { get; private set; } = new();

        /// <summary>Replaces the list with the file's contents; a missing file gives an empty list.</summary>
        public void ReadFromFile(Window owner)
        {
            try
            {
                CalibrationList = File.Exists(_path)
                    ? JsonSerializer.Deserialize<Dictionary<string, GeometricCalibration>>(File.ReadAllText(_path)) ?? new()
                    : new();
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"Could not read calibrations from {_path}");
                CalibrationList = new();
                PopupMessage.Show(-1, "Calibrations", $"Could not read the calibrations from {_path}", owner);
            }
        }

        /// <summary>Writes the list to the file; a failure is logged and, unless closing, shown.</summary>
        public void WriteToFile(bool saveOnClose, Window owner)
        {
            try
            {
                File.WriteAllText(_path, JsonSerializer.Serialize(CalibrationList, new JsonSerializerOptions { WriteIndented = true }));
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"Could not write calibrations to {_path}");
                if (!saveOnClose)
                    PopupMessage.Show(-1, "Calibrations", $"Could not save the calibrations to {_path}", owner);
            }
        }
    }
}
