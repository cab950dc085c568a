/*
 * Keeps the list of EO import formats, three built-in ones followed by those loaded from JSON
 * files in one folder, and tracks which one is selected. The selection is shared as a format name
 * in a DataEvent, and changes to it reach HandleDataEvent and then Update. Update resolves the
 * name to a format, falls back to the default for an empty name, and writes the current name back
 * for an unknown one. AddFormat and DeleteFormat keep the list and the folder's files in step and
 * raise OnEoFormatListChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using DalveRix.DataEvents;
using DalveRix.Logging;
using System.IO;
using System.Windows.Threading;

namespace iXProcess.ImportFormats;

internal class ImportFormatManager : IDataEventHandler
{
    /// <summary>
    /// The built-ins are added first, so index 0 holds [Auto Detect] as long as no built-in is
    /// removed; DeleteFormat relies on that.
    /// </summary>
    public List<EoFormat> EoFormats { get; } = new();

    private readonly string _formatFolder;
    /// <summary>
    /// Shared selection by format name. This class reads it in Update and writes it when the
    /// selection changes or must be corrected.
    /// </summary>
    private readonly DataEvent<string> _selectedEoFormatName;
    private EoFormat _selectedEoFormat;
    
    
    private EoFormat _defaultEoFormat;

    public ImportFormatManager(string folder, DataEvent<string> selectedEoFormatName)
    {
        _formatFolder = folder;
        _selectedEoFormatName = selectedEoFormatName;

        // The built-ins are created before the folder is read, so they come first and
        // _defaultEoFormat is set before Update uses it.
        CreateDefaultFormats();
        ReadFormats();
        _selectedEoFormat = _defaultEoFormat;
        // Applies the name the shared event already holds. An empty name selects [Auto Detect],
        // and an unknown one is overwritten with that name.
        Update();

        var manageEoFormatDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Send);
        selectedEoFormatName.Subscribe(manageEoFormatDispatcher, 0);
    }

    private void CreateDefaultFormats()
    {
        EoFormat format = new EoFormat(true);
        format.Name              = "[Auto Detect]";
        format.ReadFromHeadLine = true;
        EoFormats.Add(format);
        _defaultEoFormat               = format;
        format                         = new EoFormat(true);
        format.Name                    = "[Standard Line & No]";
        // Columns get consecutive positions in the order they are added, so FileName is 0 and
        // Altitude is 10 here.
        int col                        = 0;
        format.Columns.Add("FileName", col++);
        format.Columns.Add("LineNo", col++);
        format.Columns.Add("NoInLine", col++);
        format.Columns.Add("WeekNo", col++);
        format.Columns.Add("WeekSeconds", col++);
        format.Columns.Add("Roll", col++);
        format.Columns.Add("Pitch", col++);
        format.Columns.Add("Yaw", col++);
        format.Columns.Add("Latitude", col++);
        format.Columns.Add("Longitude", col++);
        format.Columns.Add("Altitude", col++);
        EoFormats.Add(format);
        format                         = new EoFormat(true);
        format.Name                    = "[Standard Line_PhotoId combined]";
        col                            = 0;
        format.Columns.Add("FileName", col++);
        format.Columns.Add("LineNo_PhotoId", col++);
        format.Columns.Add("WeekNo", col++);
        format.Columns.Add("WeekSeconds", col++);
        format.Columns.Add("Roll", col++);
        format.Columns.Add("Pitch", col++);
        format.Columns.Add("Yaw", col++);
        format.Columns.Add("Latitude", col++);
        format.Columns.Add("Longitude", col++);
        format.Columns.Add("Altitude", col++);
        EoFormats.Add(format);
    }
    

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        Update();
    }

    private void Update()
    {
        // Returns early when the name already matches the selection, so a name written back below
        // causes no further change.
        if (_selectedEoFormatName.Data == _selectedEoFormat.Name)
        {
            return;
        }

        // An empty name resets to the default and publishes its name; the lookup below then finds
        // the default by that name.
        if (string.IsNullOrEmpty(_selectedEoFormatName.Data))
        {
            _selectedEoFormat = _defaultEoFormat;
            _selectedEoFormatName.Data = _defaultEoFormat.Name;
            if (OnSelectedEoFormatChanged is not null)
            {
                OnSelectedEoFormatChanged(_selectedEoFormat);
            }
        }

        EoFormat? selectedFormat = EoFormats.FirstOrDefault(f => f.Name == _selectedEoFormatName.Data);
        if (selectedFormat is not null)
        {
            _selectedEoFormat = selectedFormat;
            if (OnSelectedEoFormatChanged is not null)
            {
                OnSelectedEoFormatChanged(_selectedEoFormat);
            }
            
            return;
        }

        // Unknown name: keep the current format and put its name back into the shared event.
        _selectedEoFormatName.Data = _selectedEoFormat.Name;
    }

    private void ReadFormats()
    {
        // Every file in the folder is tried, whatever its extension; a file that fails to read or
        // parse is logged and skipped.
        var fileNames = Directory.GetFiles(_formatFolder);
        foreach (var fileName in fileNames)
        {
            try
            {
                var fileText = File.ReadAllText(fileName);
                EoFormat eoFormat = JsonSerializer.Deserialize<EoFormat>(fileText)!;
                
                eoFormat.FileName = fileName;
                EoFormats.Add(eoFormat);
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Unable to read InputFormat: {fileName}. Exception: {ex.Message}");
                continue;
            }
        }
        
        // When called from the constructor no handler can be attached yet, so nothing is raised
        // there.
        OnEoFormatListChanged?.Invoke(SelectedEoFormat);
    }
    
    /// <summary>
    /// Saves one user format as &lt;name&gt;.json in the format folder. Returns false on an empty
    /// name, a built-in format, an existing file without overwrite, or any IO error.
    /// </summary>
    private bool WriteFormat(EoFormat format, bool overwrite = false)
    {
        if (string.IsNullOrEmpty(format.Name))
        {
            Logger.LogWarning($"Cannot store a import format with an empty name");
            return false;
        }

        if (format.IsFactory)
        {
            Logger.LogWarning($"Will not store factory import formats");
            return false;
        }

        var name     = MakeValidFilename(format.Name);
        var fileName = Path.Combine(_formatFolder, name + ".json");
        // The format is renamed in memory to its file-safe name, e.g. "Run:1" becomes "Run_1", so
        // the list name and the file name stay in step.
        format.Name = name;
        
        try
        {
            if(File.Exists(fileName) && !overwrite)
            {
                Logger.LogWarning($"Import Format file already exists");
                return false;
            }
            
            var jsonString = JsonSerializer.Serialize(format);
            File.WriteAllText(fileName, jsonString);

            // After a name change the old file has a different path, and removing it completes the
            // rename. A failure there is logged, but the save still counts as done.
            if (!string.Equals(format.FileName, fileName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(format.FileName) && File.Exists(format.FileName))
            {
                try
                {
                    File.Delete(format.FileName);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning($"Unable to delete import format {format.FileName}. Exception: {ex.Message}");
                }
                
            }
            
            format.FileName = fileName;
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogWarning($"Unable to write format: {fileName}. Exception: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Selection is requested by writing the possibly sanitized name into the shared event, whether
    /// or not the write succeeded.
    /// </summary>
    public bool UpdateFormat(EoFormat format, bool select = true)
    {
        var result = WriteFormat(format, true);
        if (select)
        {
            _selectedEoFormatName.Data = format.Name;
        }
       
        return result;
    }
    
    public bool DeleteFormat(EoFormat format)
    {
        if (format.IsFactory)
        {
            Logger.LogWarning($"Factory Import Format cannot be deleted");
            return false;
        }

        // Matches by file path among user formats. A format with no match changes nothing and
        // still returns true.
        var formatToDelete = EoFormats.FirstOrDefault(f => !f.IsFactory && f.FileName == format.FileName);
        if (formatToDelete != null)
        {
            EoFormats.Remove(formatToDelete);
            if (File.Exists(formatToDelete.FileName))
            {
                try
                {
                    File.Delete(formatToDelete.FileName);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning($"Unable to delete import format {formatToDelete.FileName}. Exception: {ex.Message}");
                }
                
            }

            // Deleting the selected format moves the selection to EoFormats[0] and publishes that
            // name.
            if (format.Id == _selectedEoFormat.Id)
            {
                SelectedEoFormat = EoFormats[0];
                _selectedEoFormatName.Data = SelectedEoFormat.Name;
            }
            OnEoFormatListChanged?.Invoke(SelectedEoFormat);
        }
        return true;
    }

    /// <summary>
    /// Duplicate names are refused before anything changes. The format is listed and announced
    /// before it is written, and stays listed even if the write fails.
    /// </summary>
    public bool AddFormat(EoFormat format)
    {
        if (DoFormatExist(format.Name))
            return false;
        
        EoFormats.Add(format);
        OnEoFormatListChanged?.Invoke(SelectedEoFormat);
        return WriteFormat(format);
    }

    public bool DoFormatExist(string name)
    {
        return EoFormats.FirstOrDefault(f => f.Name == name) != null;
    }

    public bool SelectFormatByName(string name)
    {
        var format = EoFormats.FirstOrDefault(f => f.Name == name);
        if (format is not null)
        {
            SelectedEoFormat = format;
            _selectedEoFormatName.Data = format.Name;
            return true;
        }

        return false;
    }


    /// <summary>
    /// Surrounding brackets are removed from a suggestion, then a counter is appended until the
    /// name is free: "[Auto Detect]" gives "Auto Detect", and if that exists "Auto Detect (1)",
    /// then "(2)".
    /// </summary>
    public string GetUniqueName(string suggestedName = "")
    {
        int i = 0;
     
        if(string.IsNullOrEmpty(suggestedName))
        {
            suggestedName = "New Format";
        }
        else if (suggestedName.StartsWith('[') && suggestedName.EndsWith(']'))
        {
            // Remove leading and trailing square brackets
            suggestedName = suggestedName[1..^1];
        }

        string testName = suggestedName;
        while (DoFormatExist(testName))
        {
            testName = suggestedName + $" ({++i})";
        }

        return testName;
    }
    /// <summary>
    /// Replaces each character the platform forbids in file names with an underscore.
    /// </summary>
    private string MakeValidFilename(string name)
    {
        var invalidChars = System.IO.Path.GetInvalidFileNameChars();
        foreach (var c in invalidChars)
        {
            name = name.Replace(c, '_');
        }
        return name;
    }
    
/// <summary>
/// Setting this raises OnSelectedEoFormatChanged but leaves the shared name untouched;
/// SelectFormatByName and DeleteFormat update both.
/// </summary>
public EoFormat SelectedEoFormat
    {
        get => _selectedEoFormat;
        set
        {
            _selectedEoFormat = value;
            if (OnSelectedEoFormatChanged is not null)
            {
                OnSelectedEoFormatChanged(value);
            }
        }
    }

    public event Action<EoFormat>? OnSelectedEoFormatChanged;
    public event Action<EoFormat>? OnEoFormatListChanged;
}
