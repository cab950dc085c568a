/*
 * Lets the user view, edit, import, export and save the geometric calibrations held by the
 * calibration manager. The constructor and OnRevert reload the manager from file and wrap each
 * GeometricCalibration in a CalibrationItem, whose OnDirty event feeds this window's IsDirty flag;
 * edits go straight into the wrapped objects. Save rebuilds the manager's list, keyed by serial
 * number, and writes it to file, and OnClose asks to save while IsDirty is set. Imported text
 * files are parsed into ten lens values plus a pixel size and checked by CheckValues. Each is then
 * added as a new item or, after confirmation, written over the item with the same serial number.
 */
using Caliburn.Micro;
using Emgu.CV;
using iXProcess.Calibrations;
using DalveRix.Logging;
using P1WindowsFoundation;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiTitleBar;
using P1WindowsFoundation.Window;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Forms;
using iXProcess.Project;
using FileAccess = System.IO.FileAccess;

namespace iXProcess.UiInfo.UiProcessImagesInfo.CalibrationEditor;
internal class CalibrationEditorWindowViewModel : UiWindow
{
    private CalibrationItem? _selectedCalibrationItem = null;
    private readonly IWindowManager _windowManager;
    private ProjectManager _projectManager;
    private GeometricCalibrationManager _calibrationManager;

    public BindableCollection<CalibrationItem> CalibrationList { get; } = new BindableCollection<CalibrationItem>();

    /// <summary>
    /// -1 means nothing is selected; the SelectedCalibrationIndex setter maps any index outside the
    /// list to a null SelectedCalibrationItem.
    /// </summary>
    private int _selectedCalibrationIndex = -1;
    private bool _isDirty;
    /// <summary>
    /// Folder of the first file picked in the last import; it is null until then, and the dialog
    /// starts in Documents.
    /// </summary>
    private string? _importPath;

    public CalibrationEditorWindowViewModel(
        Window? owner,
        IPreviewKeyboardHandler previewKeyboardHandler,
        IWindowManager windowManager,
        ProjectManager projectManager,
        GeometricCalibrationManager calibrationManager,
        bool isDebugMode) : base("CalibrationEditorWindow", "Calibrations", previewKeyboardHandler)
    {
        // Window may still be null here, in which case no owner is set.
        if (Window != null)
            Window.Owner = owner;

        _projectManager = projectManager;
        _windowManager = windowManager;
        _calibrationManager = calibrationManager;

        // Loads the stored calibrations into the manager's CalibrationList before they are wrapped
        // below.
        _calibrationManager.ReadFromFile(Window);

        foreach (KeyValuePair<string, GeometricCalibration> calibrationPair in _calibrationManager.CalibrationList)
        {
            CalibrationItem calibrationItem = new(calibrationPair.Value);
            // Subscribing lets any property edit on the item raise the window-level IsDirty flag.
            calibrationItem.OnDirty += OnDirty;
            CalibrationList.Add(calibrationItem);
        }
        ShowExport = isDebugMode; //Always conform to isDebugMode
    }

    #region Window actions

    protected override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);

        if (view is CalibrationEditorWindowView calibrationEditorWindowView)
        {
            // The native window handle that WndProc hooks into exists only once SourceInitialized
            // fires, so the hook is added there.
            calibrationEditorWindowView.SourceInitialized += SourceInitialized;
        }
    }

    protected override void OnViewLoaded(object view)
    {
        // Routing the title bar's close action through OnClose means closing from the title bar
        // also goes through the unsaved-changes prompt.
        TitleBar = new TitleBarViewModel(this, ()=>OnClose());
        NotifyOfPropertyChange(nameof(TitleBar));
        base.OnViewLoaded(view);
    }


    private void SourceInitialized(object? sender, EventArgs e)
    {
        HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(Window).Handle)!;
        source?.AddHook(WndProc);
    }



    private const int WM_NCLBUTTONDBLCLK = 0x00A3;
    /// <summary>
    /// Marking a double-click on the non-client area, such as the caption, as handled stops the
    /// default maximize/restore on that double-click; every other message passes on untouched.
    /// </summary>
    private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_NCLBUTTONDBLCLK)
        {
            handled = true;
        }
        return IntPtr.Zero;
    }

    protected override Task OnActivateAsync(CancellationToken cancellationToken)
    {
        return base.OnActivateAsync(cancellationToken);
    }

    protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        return base.OnDeactivateAsync(close, cancellationToken);
    }

    public void Open()
    {
        // The task returned by the window manager is discarded, so Open does not wait for it.
        _ = _windowManager.ShowWindowAsync(this);
    }

    #endregion

    /// <summary>
    /// Used after a save or revert; setting an item's IsDirty to false does not raise OnDirty, so
    /// the window flag stays false.
    /// </summary>
    private void ClearIsDirty()
    {
        IsDirty = false;

        foreach (CalibrationItem item in CalibrationList)
            item.IsDirty = false;
    }

    #region ButtonClick
    
    public void OnClose()
    {
        // Without unsaved changes the window closes at once. Otherwise the first choice saves and
        // closes only if Save succeeds, so a repeated serial number keeps the window open; the
        // second choice closes and drops the edits.
        if (IsDirty)
        {
            _ = PopupMessage.ShowYesNoCancel(-1, "Calibration", "Do you want to save?",
            () =>
            {
                if (Save(true))
                {
                    _ = TryCloseAsync();
                }
            },
            () =>
            {
                _ = TryCloseAsync();
            }, null, Window);
        }
        else
            _ = TryCloseAsync();
    }

    /// <summary>
    /// Void the changes that has been made to the items by reading the saved settings from file again
    /// </summary>
    public void OnRevert()
    {
        _calibrationManager.ReadFromFile(Window);

        // Rows are rebuilt from the reloaded manager list so that each row wraps the calibration
        // the manager now holds.
        CalibrationList.Clear();

        foreach (KeyValuePair<string, GeometricCalibration> calibrationPair in _calibrationManager.CalibrationList)
        {
            CalibrationItem calibrationItem = new(calibrationPair.Value);
            calibrationItem.OnDirty += OnDirty;
            CalibrationList.Add(calibrationItem);
        }
        // The new items start clean, but the window flag may still be set from earlier edits, so
        // it is cleared here too.
        ClearIsDirty();
    }
    /// <summary>
    /// Save the calibration items
    /// </summary>
    public bool Save(bool saveOnClose = false)
    {
        // The manager's list is cleared and refilled in the grid's order; it is keyed by serial
        // number, so Add throws on a repeated serial number.
        _calibrationManager.CalibrationList.Clear();

        //Update calibrationManager's list
        foreach (CalibrationItem calibrationItem in CalibrationList)
        {
            try
            {
                _calibrationManager.CalibrationList.Add(calibrationItem.SerialNumber, calibrationItem.Calibration);
            }
            catch (Exception)
            {
                // Returns at the first repeated serial number, before WriteToFile, so nothing is
                // written and the dirty flags stay set.
                PopupMessage.Show(-1, "Save calibration", "Cannot add calibration\nThe serial number might already be in use", Window);
                return false;
            }
        }

        _calibrationManager.WriteToFile(saveOnClose, Window);

        ClearIsDirty();

        return true;
    }
    public void OnSave()
    {
        Save();
    }

    public void OnExport()
    {
        try
        {
            // Without a selected row there is nothing to export.
            if (!IsCalibrationSelected)
                return;

            CalibrationItem item = CalibrationList[_selectedCalibrationIndex];
            string serialNumber = item.SerialNumber;
                    
            // The save dialog starts in the user's Documents folder.
            string desktop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

            using (SaveFileDialog saveFileDialog = new())
            {
                // The default file name is the serial number; GetFileNameWithoutExtension drops
                // anything after its last dot.
                saveFileDialog.FileName = Path.GetFileNameWithoutExtension(serialNumber);
                saveFileDialog.InitialDirectory = desktop;
                saveFileDialog.Title = ("Export Calibration");
                saveFileDialog.Filter = "(*.txt)|*.txt|All files (*.*)|*.*";
                saveFileDialog.DefaultExt = "txt";

                if (saveFileDialog.ShowFileDialog() == DialogResult.OK)
                {
                    string filePath = saveFileDialog.FileName;

                    // ToString writes the same header and column layout that GetValues reads, so
                    // an exported file can be imported again as a single-camera calibration, with
                    // its serial number then taken from the file name.
                    string fileContent = item.ToString();

                    File.WriteAllText(filePath, fileContent);
                }
            }
        }
        catch (Exception e)
        {
            // Dialog and write failures are only logged at debug level; the user gets no message.
            Logger.LogDebug("Could not export calibration file. " + e.Message);
        }
    }

    public void OnImport()
    {
        try
        {
            using var openFileDialog = new OpenFileDialog();
            openFileDialog.FileName = "";
            // Reopens in the folder of the last import, or in Documents the first time.
            if (_importPath == null)
            {
                string initialPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                openFileDialog.InitialDirectory = initialPath;
            }
            else
            {
                openFileDialog.InitialDirectory = _importPath;
            }
            openFileDialog.Filter = "Text Document (*.txt)|*.txt|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.DefaultExt = "txt";
            openFileDialog.CheckPathExists = true;
            // With CheckFileExists off, a typed name of a missing file gets through and fails in
            // File.ReadAllLines, where the per-file catch below logs it.
            openFileDialog.CheckFileExists = false;
            openFileDialog.Multiselect = true;

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // All picked files come from one folder, so the first file's folder is remembered.
                _importPath = Path.GetDirectoryName(openFileDialog.FileNames[0]);

                foreach (var fullPathToFile in openFileDialog.FileNames)
                {
                    string fileName = Path.GetFileNameWithoutExtension(fullPathToFile);
                    // Each file has its own try, so one unreadable file is logged and the rest are
                    // still imported.
                    try
                    {
                        string serialNumber = System.Text.RegularExpressions.Regex.Match(fileName, @"\D{2}\d{6}").Value; //Match a char-char-num-num-num-num-num-num, else "??"
                        // Example: file name 'cam_AB123456' gives 'AB123456'; 'camera1' has no
                        // match, so Match returns an empty Value and the serial number becomes
                        // '??'.
                        if (serialNumber == "") serialNumber = "??";
                        string[] fullFileContent = File.ReadAllLines(fullPathToFile);
                        // Contains on the line array compares whole lines, so a file counts as
                        // compound only if one untrimmed line is exactly 'Master camera' and
                        // another is exactly 'Slave camera'.
                        if (fullFileContent.Contains("Master camera") && fullFileContent.Contains("Slave camera"))
                        {
                            ReadCompoundCameraCalibration(fullPathToFile, serialNumber);
                        }
                        else
                        {
                            ReadSingleCameraCalibration(fullPathToFile, serialNumber);
                        }
                    }

                    catch (Exception e)
                    {
                        Logger.LogWarning("CalibrationEditor: Error while reading imported file " + fileName + ", " + e.Message);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning("CalibrationEditor: Exception while browsing for files. " + ex.Message);
        }
    }

    /// <summary>
    /// Used for files with one camera; any reading or format failure shows one popup for that
    /// serial number and adds nothing.
    /// </summary>
    private bool ReadSingleCameraCalibration(string fullPathToFile, string serialNumber)
    {
        (bool success, string[] values, string pixelSize) = GetValues(fullPathToFile);

        if (!success)
        {
            PopupMessage.Show(-1, "Import", "Could not read file for " + serialNumber + ". \nThe format might be wrong", Window);

            return false;
        }
        SaveValues(serialNumber, values, pixelSize);
        return true;
    }

    /// <summary>
    /// From a compound camera import, read out the variables and save as new values in different calibration instances
    /// </summary>
    private bool ReadCompoundCameraCalibration(string fúllPathToFile, string serialNumber)
    {
        // Reads the master section and then the slave section of one file into the same array;
        // index is reset at the 'Slave camera' line, so the slave values overwrite the master ones
        // in order.
        string[] lensValues = new string[10];
        string pixelSize = "";
        bool success = false;
        try
        {
            int index = 0;
            using StreamReader file = new(fúllPathToFile);
            while (file.Peek() >= 0)
            {
                string line = file.ReadLine()!;
                line = line.Trim();
                // A section counts as read only after this header; the flag is reset at 'Slave
                // camera', so the slave section needs its own header.
                if (line.Contains("Camera    Final      Final"))
                {
                    success = true;
                }

                // A line counts as a lens value if it contains any of these keys anywhere. Values
                // are stored in the order the lines appear, so the file must list them as C, XP,
                // YP, K1, K2, K3, P1, P2, B1, B2 to match SaveValues. An eleventh matching line
                // throws IndexOutOfRangeException, which the catch below turns into a failure.
                if (line.Contains("C ") || line.Contains("XP") || line.Contains("YP") || line.Contains("K1") || line.Contains("K2") || line.Contains("K3") || line.Contains("P1") || line.Contains("P2") || line.Contains("B1") || line.Contains("B2"))
                {
                    line = System.Text.RegularExpressions.Regex.Replace(line, " +", " ");
                    string[] splitLine = line.Split(' ');
                    // Example: 'C    12.3456   12.3460' collapses to 'C 12.3456 12.3460', and item
                    // 1, '12.3456', is kept.
                    lensValues[index] = splitLine[1].Trim();
                    index++;
                }
                else if (line.Contains("H "))
                {
                    line = System.Text.RegularExpressions.Regex.Replace(line, " +", " ");
                    string[] splitLine = line.Split(' ');
                    // The pixel size is the third item of the 'H' line after spaces are collapsed.
                    pixelSize = splitLine[2].Trim();
                }
                else if (line.Contains("Camera S/N "))
                {
                    line = System.Text.RegularExpressions.Regex.Replace(line, " +", " ");
                    string[] splitLine = line.Split(' ');
                    // The serial number in the file replaces the one taken from the file name.
                    // Example: 'Camera S/N AB123456' splits into three items, and the third,
                    // 'AB123456', is used.
                    serialNumber = splitLine[2].Trim();
                }
                else if (line.Contains("Slave camera"))
                {
                    // At the start of the slave section, the master values read so far are saved
                    // under the serial number current at that point.
                    SaveValues(serialNumber, lensValues, pixelSize);
                    success = false;
                    index = 0;
                }
            }
        }
        catch (Exception)
        {
            success = false;
        }

        // Runs even after a failure or exception and saves the last section read; SaveValues
        // rejects it with a popup through CheckValues if any value is still null or unparsable.
        SaveValues(serialNumber, lensValues, pixelSize);

        // OnImport ignores this return value.
        return success;
    }

    /// <summary>
    /// Open the file and read its values and return them
    /// </summary>
    private (bool success, string[] values, string pixelSize) GetValues(string fileName)
    {
        // Same line matching as ReadCompoundCameraCalibration, but the value is the fourth item
        // and a different header marks success.
        string[] lensValues = new string[10];
        string pixelSize = "";
        bool success = false;
        try
        {
            int index = 0;
            using StreamReader file = new(fileName);
            while (file.Peek() >= 0)
            {
                string line = file.ReadLine()!;
                line = line.Trim();
                if (line.Contains("Camera    Initial      Total          Final        Initial         Final"))
                {
                    success = true;
                }

                if (line.Contains("C ") || line.Contains("XP") || line.Contains("YP") || line.Contains("K1") || line.Contains("K2") || line.Contains("K3") || line.Contains("P1") || line.Contains("P2") || line.Contains("B1") || line.Contains("B2"))
                {
                    line = System.Text.RegularExpressions.Regex.Replace(line, " +", " ");
                    string[] splitLine = line.Split(' ');
                    // Example with an exported line: 'C    i    t    12.30000' collapses to 'C i t
                    // 12.30000', so splitLine[3] is '12.30000'.
                    lensValues[index] = splitLine[3].Trim();
                    index++;
                }
                else if (line.Contains("H "))
                {
                    line = System.Text.RegularExpressions.Regex.Replace(line, " +", " ");
                    string[] splitLine = line.Split(' ');
                    pixelSize = splitLine[2].Trim();
                }
            }
        }
        catch (Exception)
        {            
            // Any read error, including a short line or more than ten matching lines, makes the
            // whole file count as failed, but the partly filled array is still returned.
            success = false;
        }
        return (success, lensValues, pixelSize);
    }
    /// <summary>
    /// Save the values to the correct calibration item
    /// </summary>
    private void SaveValues(string serialNumber, string[] values, string pixelSize)
    {
        // Checking first lets the Double.Parse calls below assume that every value parses.
        if (!CheckValues(values, pixelSize))
        {
            PopupMessage.Show(-1, "Import", "One or more parameter could not be read for " + serialNumber + ". \nPlease check the values", Window);
            return;
        }

        bool newFile = true;
        foreach (CalibrationItem item in CalibrationList)
        {
            // Serial numbers are compared exactly, including case.
            if (item.SerialNumber == serialNumber)
            {
                newFile = false;
            }
        }
        if (newFile)
        {
            CalibrationItem newItem = new(new GeometricCalibration()
            {
                SerialNumber = serialNumber,
                FocalLength = Double.Parse(values[0]),
                XP = Double.Parse(values[1]),
                YP = Double.Parse(values[2]),
                K1 = Double.Parse(values[3]),
                K2 = Double.Parse(values[4]),
                K3 = Double.Parse(values[5]),
                P1 = Double.Parse(values[6]),
                P2 = Double.Parse(values[7]),
                B1 = Double.Parse(values[8]),
                B2 = Double.Parse(values[9]),
                PixelSize = Double.Parse(pixelSize),
                Orientation = 0
            });

            // IsDirty is set before the item is subscribed, so OnDirty does not fire here; the
            // window flag is set by hand below.
            newItem.IsDirty = true;
            newItem.OnDirty += OnDirty;

            //When adding an item, the item will become unsaved (dirty)
            CalibrationList.Add(newItem);
            IsDirty = true;

            // The new row becomes the selection.
            SelectedCalibrationIndex = CalibrationList.Count - 1;
        }
        else //If the item already exists, ask to overwrite it
        {
            // The item is overwritten only if the user confirms; the other choice has no action,
            // so nothing changes then.
            PopupMessage.ShowYesNo(-1, "Import calibration", "Serial number " + serialNumber + " already exists.\nDo you want to overwrite?", () => OverwriteItem(serialNumber, values, pixelSize), null, Window);
        }
    }

    /// <summary>
    /// Checks so all values can be parsed correctly. This is to not crash later on
    /// </summary>
    public bool CheckValues(string[] values, string pixelSize)
    {
        // The pixel size must parse and must be neither NaN nor zero; any other value, negative
        // included, passes. Example: '0.0055' passes, while '0' and 'abc' fail.
        bool parse = false;
        parse = double.TryParse(pixelSize, out double dx);
        if (!parse)
            return false;
        if (parse) //If successful with parse, check that it is not 0
        {
            if (double.IsNaN(dx) || dx == 0.0)
            {
                return false; //and the dx has to be more than 0
            }
        }
        double[] newValues = new double[10];
        // Stops at the first value that does not parse; a null entry, as left by a file with fewer
        // than ten value lines, fails here.
        for (int i = 0; i < values.Length; i++)
        {
            parse = double.TryParse(values[i], out double value);
            newValues[i] = value; //Parse each value and store them in a new array, not throwing errors if not parsable
            if (!parse)
            {
                break;
            }
            if (double.IsNaN(value))
            {
                parse = false;
            }
        }
        return parse; //Return whether we could or could not parse all values correctly
    }

    //Overwrite an already existing and open item
    private void OverwriteItem(string serialNumber, string[] values, string pixelSize)
    {
        CalibrationItem item = CalibrationList.First(s => s.SerialNumber == serialNumber);

        // the 'values' has to comply with the order { fl, xp, yp, k1, k2, k3, p1, p2, b1, b2 }
        item.FocalLength = values[0];
        item.XP = values[1];
        item.YP = values[2];
        item.K1 = values[3];
        item.K2 = values[4];
        item.K3 = values[5];
        item.P1 = values[6];
        item.P2 = values[7];
        item.B1 = values[8];
        item.B2 = values[9];
        item.PixelSize = pixelSize;
        // Each string setter above parses with the current value as its fallback and raises
        // OnDirty; the orientation goes back to the first option.
        item.Orientation = item.OrientationOptions.First();

        item.IsDirty = true;
        IsDirty = true;

        SelectedCalibrationIndex = CalibrationList.Count - 1;
    }

    /// <summary>
    /// Add a new calibration to the calibration list
    /// </summary>
    public void OnNew()
    {
        // Holding Shift adds one item for each project camera serial number not yet in the list,
        // instead of a single 'New' item.
        bool shiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

        if (shiftDown)
        {
            // Reached only with Shift held; a project without camera serial numbers gets a popup
            // and no change.
            if (_projectManager.CameraSerialNumbers.Keys.Count == 0)
            {
                PopupMessage.Show(-1, "Calibration", "No camera serial numbers found in the project", Window);
                return;
            }
            else
            {
                foreach (string serialNumber in _projectManager.CameraSerialNumbers.Keys)
                {
                    bool serialNumberExist = false;
                    foreach (CalibrationItem item in CalibrationList)
                    {
                        if (item.SerialNumber == serialNumber)
                        {
                            serialNumberExist = true;
                        }
                    }
                    if (!serialNumberExist)
                    {
                        CalibrationItem newItem = new(new GeometricCalibration()
                        {
                            SerialNumber = serialNumber,
                            Orientation = 0
                        });

                        newItem.IsDirty = true;
                        newItem.OnDirty += OnDirty;

                        CalibrationList.Add(newItem);
                        IsDirty = true;
                    }
                }
            }
        }
        else
        {
            // A plain click always adds an item named 'New'; a second such item must be renamed
            // before saving, because Save rejects repeated serial numbers.
            CalibrationItem newItem = new(new GeometricCalibration()
            {
                SerialNumber = "New",
                Orientation = 0
            });

            newItem.IsDirty = true;
            newItem.OnDirty += OnDirty;

            CalibrationList.Add(newItem);
            IsDirty = true;
        }

        // The last row is selected even when the Shift path added nothing.
        SelectedCalibrationIndex = CalibrationList.Count - 1;
    }

    public void OnDelete()
    {
        if (!IsCalibrationSelected)
        {
            return;
        }

        CalibrationList.RemoveAt(_selectedCalibrationIndex);

        // The selection stays on the same row number, or moves to the new last row if the last row
        // was removed. Example: with three rows, deleting row 2 leaves two, so the index becomes
        // 1; deleting the only row gives -1 and no selection.
        if (_selectedCalibrationIndex >= CalibrationList.Count)
        {
            SelectedCalibrationIndex = CalibrationList.Count - 1;
        }
        else
        {
            // Assigning the same index still runs the setter, which points SelectedCalibrationItem
            // at the row that moved into this slot.
            SelectedCalibrationIndex = _selectedCalibrationIndex;
        }

        IsDirty = true;
    }

    /// <summary>
    /// Handler for every item's OnDirty event.
    /// </summary>
    public void OnDirty()
    {
        IsDirty = true;
    }

    /// <summary>
    /// Called from XAML when Enter key is pressed
    /// </summary>
    /// <param name="context">The context of the textbox</param>
    public void TextBoxEnterUpdate(ActionExecutionContext context)
    {
        // Only Enter key events from a TextBox are acted on; anything else returns with no change.
        if (context.EventArgs is not System.Windows.Input.KeyEventArgs eventArgs)
            return;

        if (context.Source is not System.Windows.Controls.TextBox textBox)
            return;

        if (eventArgs.Key == Key.Enter)
        {
            //Update DependencyObject set by binding
            DependencyProperty property = System.Windows.Controls.TextBox.TextProperty;
            BindingExpression be = BindingOperations.GetBindingExpression(textBox, property);
            if (be != null)
            {
                // Pushes the typed text to the bound item property now, so its setter parses the
                // text and marks the item dirty.
                be.UpdateSource();

                //Remove focus
                Keyboard.ClearFocus();
            }

            //Move focus to the closest focusable parent
            DependencyObject parent = textBox.Parent;
            // Starts from the logical parent, then climbs the visual tree until it finds an
            // element that can take focus.
            while (parent != null)
            {
                if (parent is UIElement element && element.Focusable)
                {
                    element.Focus();
                    break;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
        }
    }

    /// <summary>
    /// Input is dropped by setting Handled when the typed text has any character other than digits,
    /// '.', 'E', 'e' or '-', so '1.5e-3' gets through and ',' does not.
    /// </summary>
    public void CheckText(object sender, EventArgs e)
    {
        //Only allow number characters
        if ((e as TextCompositionEventArgs)!=null)
        {
            (e as TextCompositionEventArgs)!.Handled = System.Text.RegularExpressions.Regex.IsMatch((e as TextCompositionEventArgs)!.Text, @"[^0-9.Ee-]+");
        }
    }

    #endregion

    #region Properties

    public TitleBarViewModel TitleBar { get; private set; }

    public int SelectedCalibrationIndex
    {
        get
        {
            return _selectedCalibrationIndex;
        }
        set
        {
            // Set stores the index and notifies; the item lookup below runs even when the value
            // did not change.
            Set(ref _selectedCalibrationIndex, value);

            if (_selectedCalibrationIndex < 0 || _selectedCalibrationIndex >= CalibrationList.Count)
            {
                SelectedCalibrationItem = null;
            }
            else
            {
                SelectedCalibrationItem = CalibrationList[_selectedCalibrationIndex];
            }
        }
    }

    public CalibrationItem? SelectedCalibrationItem
    {
        get
        {
            return _selectedCalibrationItem;
        }
        set
        {
            _selectedCalibrationItem = value;
            NotifyOfPropertyChange();
            // IsCalibrationSelected depends only on this item, so it is notified together with it.
            NotifyOfPropertyChange(nameof(IsCalibrationSelected));
        }
    }

    public bool IsCalibrationSelected
    {
        get
        {
            return _selectedCalibrationItem != null;
        }
    }

    public bool IsDirty
    {
        get { return _isDirty; }
        set { Set(ref _isDirty, value); }
    }

    public bool ShowExport { get; set; }

    #endregion
}
