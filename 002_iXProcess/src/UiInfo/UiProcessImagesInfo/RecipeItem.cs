/*
 * RecipeItem wraps a ProcessRecipe so a Caliburn.Micro view can bind to it, reading and writing
 * each setting straight through to the recipe. Enum settings appear to the UI as display strings.
 * Lookup tables map each enum value to its label, and the constructor copies the labels into the
 * option lists. Most setters write the recipe, raise a property notification and fire OnChanged so
 * the owner learns of the edit. A destination path preview is rebuilt from the root directory and
 * the token examples of the recipe's file and folder naming services. The naming view models are
 * built lazily and subscribe to those services, so naming edits also refresh the preview.
 */
using Caliburn.Micro;
using EngineUtils;
using iXProcess.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using DalveRix.Logging;
using iXProcess.UiInfo.UiProcessImagesInfo.ImageFilename;
using P1.ImageSdk;
using P1WindowsFoundation.FileNameBuilder;
using System.Windows;

namespace iXProcess.UiInfo.UiProcessImagesInfo
{
    internal class RecipeItem : PropertyChangedBase
    {
        /// <summary>
        /// Raised after most edits, and sometimes more than once per edit. For example, setting
        /// OutputRGB fires it once for each of the three RGB flags it writes.
        /// </summary>
        public event Action OnChanged;

        /// <summary>
        /// Filled in the constructor from OutputFileTypeTable's values. These labels are the only
        /// strings the OutputFileType setter accepts.
        /// </summary>
        public List<string> OutputFileTypeList { get; } = new();
        public string ToolTipOutputFileType { get; } = "File type of processed image.\nFor JPEGs some options are unavailable";

        public List<string> ColorDepthValueList { get; } = new();
        public string ToolTipColorDepth { get; } = "Color bit-depth of processed image";

        public List<string> ExportFormatList { get; } = new();
        public string ToolTipExportFormat { get; } = "Format of the exported specification file for external processing.";

        public List<string> ProcessExecutionOptionList { get; } = new();
        public string ToolTipProcessExecutionOption { get; } = "Sequential is a bit slower, but uses less RAM";

        public List<string> TileSizeValueList { get; } = new();
        public string ToolTipTileSize { get; } = "Tile size of processed image";

        public List<string> RotationValueList { get; } = new();
        public string ToolTipRotation { get; } = "Rotation of processed image";

        public string ToolTipProjectType { get; } =
            "Specify if the process is meant for a system with NIR/CIR, or plain RGB cameras";

        private string _destinationPathExample = "";
        private FileNameBuildingViewModel _fileNameBuildingViewModel;
        private FileNameBuildingViewModel _folderNameBuildingViewModel;

        /// <summary>
        /// Each table maps an enum value to its label. String getters look up the label and fall
        /// back to "?". String setters search by label with First, so labels must be unique within
        /// a table.
        /// </summary>
        public readonly Dictionary<ProcessRecipe.FileType, string> OutputFileTypeTable = new()
        {
            { ProcessRecipe.FileType.Tiff, "TIFF" },
            { ProcessRecipe.FileType.JPEG, "JPEG" }
        };

        public readonly Dictionary<ProcessRecipe.ColorDepth, string> ColorDepthTable = new()
        {
            { ProcessRecipe.ColorDepth.ForceRGB48, "16-bit" },
            { ProcessRecipe.ColorDepth.ForceRGB24, "8-bit" }
        };

        /// <summary>
        /// Only one execution option is listed, so ProcessExecutionOptionList holds a single entry.
        /// </summary>
        public readonly Dictionary<ProcessRecipe.ProcessExecutionOption, string> ProcessExecutionTable = new()
        {
            { ProcessRecipe.ProcessExecutionOption.LocalSequential, "Local, Sequential" }
        };

        public readonly Dictionary<ProcessRecipe.TileSize, string> TileSizeTable = new()
        {
            { ProcessRecipe.TileSize.NoTiling, "No Tiling" },
            { ProcessRecipe.TileSize.Tile256, "256" },
            { ProcessRecipe.TileSize.Tile512, "512" },
            { ProcessRecipe.TileSize.Tile1024, "1024" },
            { ProcessRecipe.TileSize.Tile2048, "2048" },
        };

        public readonly Dictionary<OrientationMode, string> RotationTable = new()
        {
            { OrientationMode.None, "0°" },
            { OrientationMode.Rotate90CCW, "90°" },
            { OrientationMode.Rotate180CCW, "180°" },
            { OrientationMode.Rotate270CCW, "270°" },
        };

        /// <summary>
        /// Keys 0 and 1 match each entry's position in ExportFormatList, so a list index and the
        /// stored Recipe.ExportFormat value are the same number.
        /// </summary>
        public readonly Dictionary<int, string> ExportFormatTableTable = new()
        {
            { 0, "Default" },
            { 1, "Output Files" }
        };

        /// <summary>
        /// Recipe is assigned first because UpdateExampleDestination reads it at the end. OnChanged
        /// is subscribed before that call, so onChangedAction runs once during construction.
        /// </summary>
        public RecipeItem(ProcessRecipe recipe, Action onChangedAction)
        {
            Recipe = recipe;

            // Each option list takes its table's values in the table's enumeration order.
            foreach (var keyValuePair in OutputFileTypeTable)
                OutputFileTypeList.Add(keyValuePair.Value);

            foreach (var keyValuePair in ColorDepthTable)
                ColorDepthValueList.Add(keyValuePair.Value);

            foreach (var keyValuePair in ProcessExecutionTable)
                ProcessExecutionOptionList.Add(keyValuePair.Value);

            foreach (var keyValuePair in TileSizeTable)
                TileSizeValueList.Add(keyValuePair.Value);

            foreach (var keyValuePair in RotationTable)
                RotationValueList.Add(keyValuePair.Value);

            foreach (var keyValuePair in ExportFormatTableTable)
                ExportFormatList.Add(keyValuePair.Value);

            OnChanged += onChangedAction;

            UpdateExampleDestination();
        }

        public string Name
        {
            get => Recipe.Name;
            set
            {
                Recipe.Name = value;
                NotifyOfPropertyChange(nameof(Name));
                OnChanged?.Invoke();
            }
        }

        public string DestinationRootDirectory
        {
            get => Recipe.DestinationRootDirectory;
            set
            {
                Recipe.DestinationRootDirectory = value;
                NotifyOfPropertyChange(nameof(DestinationRootDirectory));
                // No direct OnChanged here; UpdateExampleDestination raises it after rebuilding
                // the preview.
                UpdateExampleDestination();
            }
        }

        public ProcessRecipe Recipe { get; }

        public string OutputFileType
        {
            get => OutputFileTypeTable.GetValueOrDefault(Recipe.OutputFileType, "?");
            set
            {
                // First throws when no table entry has this label. The catch logs a warning and
                // leaves the recipe unchanged, and no notification is raised.
                try
                {
                    Recipe.OutputFileType = OutputFileTypeTable.First(x => x.Value == value).Key;
                    NotifyOfPropertyChange(nameof(OutputFileType));
                    // ShowTiffOptions is computed from the file type, so it gets its own
                    // notification here.
                    NotifyOfPropertyChange(nameof(ShowTiffOptions));
                    UpdateExampleDestination();
                }
                catch (Exception)
                {
                    Logger.LogWarning("OutputFileTypeTable is not complete. Missing " + value);
                }
            }
        }

        public int JpegQuality
        {
            get => Recipe.JpegQuality;
            set
            {
                // Out-of-range input is stored clamped, for example 150 becomes 100 and -5 becomes
                // 0. The notification lets a bound field show the corrected value.
                value = Math.Clamp(value, 0, 100);
                Recipe.JpegQuality = value;
                NotifyOfPropertyChange(nameof(JpegQuality));
                OnChanged?.Invoke();
            }
        }

        public string ColorDepth
        {
            get => ColorDepthTable.GetValueOrDefault(Recipe.OutputColorDepth, "?");
            set
            {
                try
                {
                    Recipe.OutputColorDepth = ColorDepthTable.First(x => x.Value == value).Key;
                    NotifyOfPropertyChange(nameof(ColorDepth));
                    OnChanged?.Invoke();
                }
                catch (Exception)
                {
                    Logger.LogWarning("ColorDepthTable is not complete. Missing " + value);
                }
            }
        }

        public bool PressureCompensation
        {
            get => Recipe.PressureCompensation;
            set
            {
                Recipe.PressureCompensation = value;
                NotifyOfPropertyChange(() => PressureCompensation);
                OnChanged?.Invoke();
            }
        }
        public string PressureValue
        {
            // Formatted with the current culture, matching the culture float.TryParse uses in the
            // setter.
            get => Recipe.PressureValue.ToString();
            set
            {
                // Input that does not parse is ignored: the recipe keeps its old value and no
                // event is raised.
                if (float.TryParse(value, out var pressure))
                {
                    Recipe.PressureValue = pressure;
                    NotifyOfPropertyChange(nameof(PressureValue));
                    OnChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Stores the calibration flag first; the RGB check then reads the current output flags.
        /// </summary>
        public bool ApplyCalibration
        {
            get => Recipe.UseGeometricCorrection;
            set
            {
                Recipe.UseGeometricCorrection = value;
                // If any RGB output is on, single-head output moves between the corrected and
                // generic variants. True selects corrected, false selects generic.
                // DualHeadStitchedRGB is untouched. If no RGB output is on, only the calibration
                // flag changes.
                if (OutputRGB)
                {
                    SingleHeadCorrectedRGB = value;
                    SingleHeadRGB = !value;
                }
                NotifyOfPropertyChange(() => ApplyCalibration);
                OnChanged?.Invoke();
            }
        }

        public bool OutputRGB
        {
            // True when any one of the three RGB flags is set.
            get => SingleHeadRGB || SingleHeadCorrectedRGB || DualHeadStitchedRGB;
            set
            {
                // False clears all three flags. True sets exactly one single-head flag plus the
                // dual-head flag. For example, with ApplyCalibration true, the result is
                // Corrected=true, Generic=false, Stitched=true. No notification is raised for
                // OutputRGB itself.
                if (!value)
                {
                    SingleHeadRGB = value;
                    SingleHeadCorrectedRGB = value;
                }
                else
                {
                    if (ApplyCalibration)
                    {
                        SingleHeadCorrectedRGB = value;
                        SingleHeadRGB = !value;
                    }
                    else
                    {
                        SingleHeadCorrectedRGB = !value;
                        SingleHeadRGB = value;
                    }
                }

                DualHeadStitchedRGB = value;
            }
        }

        /// <summary>
        /// This flag and the following head-config flags write directly into the recipe's
        /// sub-configs. Each raises OnChanged but no property notification.
        /// </summary>
        public bool SingleHeadRGB
        {
            get => Recipe.SingleHeadConfig.GenericRGB;
            set
            {
                Recipe.SingleHeadConfig.GenericRGB = value;
                OnChanged?.Invoke();
            }
        }

        public bool SingleHeadCorrectedRGB
        {
            get => Recipe.SingleHeadConfig.CorrectedRGB;
            set
            {
                Recipe.SingleHeadConfig.CorrectedRGB = value;
                OnChanged?.Invoke();
            }
        }

        public bool DualHeadStitchedRGB
        {
            get => Recipe.DualHeadConfig.StitchedRGB;
            set
            {
                Recipe.DualHeadConfig.StitchedRGB = value;
                OnChanged?.Invoke();
            }
        }

        public bool TripleHeadThreeBand
        {
            get => Recipe.TripleHeadConfig.ThreeBand;
            set
            {
                Recipe.TripleHeadConfig.ThreeBand = value;
                OnChanged?.Invoke();
            }
        }

        public bool TripleHeadFourBand
        {
            get => Recipe.TripleHeadConfig.FourBand;
            set
            {
                Recipe.TripleHeadConfig.FourBand = value;
                OnChanged?.Invoke();
            }
        }

        public bool TripleHeadNdvi
        {
            get => Recipe.TripleHeadConfig.NDVI;
            set
            {
                Recipe.TripleHeadConfig.NDVI = value;
                OnChanged?.Invoke();
            }
        }

        public int ExportFormatIndex
        {
            // Stored as given, with no range check against ExportFormatTableTable.
            get => Recipe.ExportFormat;
            set
            {
                Recipe.ExportFormat = value;
                NotifyOfPropertyChange(nameof(ExportFormatIndex));
                OnChanged?.Invoke();
            }
        }

        public string ProcessExecutionOption
        {
            get => ProcessExecutionTable.GetValueOrDefault(Recipe.ExecutionOption, "?");
            set
            {
                try
                {
                    Recipe.ExecutionOption = ProcessExecutionTable.First(x => x.Value == value).Key;
                    OnChanged?.Invoke();
                    NotifyOfPropertyChange(nameof(ProcessExecutionOption));
                }
                catch (Exception)
                {
                    Logger.LogWarning("_processExecutionTable is not complete. Missing " + value);
                }
            }
        }

        /// <summary>
        /// The TileSize and Rotation setters raise OnChanged but no property notification. An
        /// unknown label is logged and ignored, as in the other table-backed setters.
        /// </summary>
        public string TileSize
        {
            get => TileSizeTable.GetValueOrDefault(Recipe.OutputTileSize, "?");
            set
            {
                try
                {
                    Recipe.OutputTileSize = TileSizeTable.First(x => x.Value == value).Key;
                    OnChanged?.Invoke();
                }
                catch (Exception)
                {
                    Logger.LogWarning("_tileSizeTable is not complete. Missing " + value);
                }
            }
        }

        public string Rotation
        {
            get => RotationTable.GetValueOrDefault(Recipe.OutputRotation, "?");
            set
            {
                try
                {
                    Recipe.OutputRotation = RotationTable.First(x => x.Value == value).Key;
                    OnChanged?.Invoke();
                }
                catch (Exception)
                {
                    Logger.LogWarning("_rotationTable is not complete. Missing " + value);
                }
            }
        }

        public bool OverwriteExistingOutputFiles
        {
            get => Recipe.OverwriteExistingOutputFiles;
            set
            {
                Recipe.OverwriteExistingOutputFiles = value;
                NotifyOfPropertyChange(() => OverwriteExistingOutputFiles);
                OnChanged?.Invoke();
            }
        }

        /// <summary>
        /// Created on first access, so the subscription to Recipe.FileNameService is made only once
        /// per item.
        /// </summary>
        public FileNameBuildingViewModel FileNameBuildingViewModel
        {
            get
            {
                if (_fileNameBuildingViewModel == null)
                {
                    _fileNameBuildingViewModel = new FileNameBuildingViewModel(
                        Recipe.FileNameService,
                        KeyValue.ItemType.FileName);
                    SubscribeToFileNameService(Recipe.FileNameService);
                }
                return _fileNameBuildingViewModel;
            }
        }

        public FileNameBuildingViewModel FolderNameBuildingViewModel
        {
            get
            {
                if (_folderNameBuildingViewModel == null)
                {
                    _folderNameBuildingViewModel = new FileNameBuildingViewModel(
                        Recipe.FolderNameService,
                        KeyValue.ItemType.FolderName);
                    // Only the folder-name view model is given the platform's invalid path
                    // characters.
                    var invalidPathChars = System.IO.Path.GetInvalidPathChars();
                    _folderNameBuildingViewModel.SetInvalidCharacters(invalidPathChars);
                    SubscribeToFileNameService(Recipe.FolderNameService);
                }
                return _folderNameBuildingViewModel;
            }
        }

        public string DestinationPathExample
        {
            get => _destinationPathExample;
            // Set stores the value and raises the property-change notification that refreshes the
            // bound preview.
            set => Set(ref _destinationPathExample, value);
        }

        /// <summary>
        /// Whenever the service raises PropertyChanged, the preview is rebuilt and OnChanged fires.
        /// Because UpdateExampleDestination also raises OnChanged, each service change fires it
        /// twice. The handler receives this item as its second argument, b.
        /// </summary>
        private void SubscribeToFileNameService(IFileNameBuildingService service)
        {
            WeakEventHandler.PropertyChanged(
                service, this,
                (_, b, __) =>
                {
                    b.UpdateExampleDestination();
                    OnChanged?.Invoke();
                }
            );
        }

        /// <summary>
        /// Joins the parts with a fixed backslash and leaves out the folder level when its token
        /// example is null or empty. Root "D:\Out" with file token "IMG_1" gives "D:\Out\IMG_1".
        /// With folder token "F1" it gives "D:\Out\F1\IMG_1".
        /// </summary>
        public void UpdateExampleDestination()
        {
            if (string.IsNullOrEmpty(Recipe.FolderNameService.TokenExample))
                DestinationPathExample = Recipe.DestinationRootDirectory + "\\" + Recipe.FileNameService.TokenExample;
            else
                DestinationPathExample = $"{Recipe.DestinationRootDirectory}\\{Recipe.FolderNameService.TokenExample}\\{Recipe.FileNameService.TokenExample}";

            OnChanged?.Invoke();
        }

        public bool OnlyJpegs
        {
            get => Recipe.OnlyJpegs;
            // Unlike most setters, this raises only the property notification and not OnChanged.
            set
            {
                Recipe.OnlyJpegs = value;
                NotifyOfPropertyChange(nameof(OnlyJpegs));
            }
        }

        public bool ProcessIIQ
        {
            get => Recipe.ProcessIIQ;
            set
            {
                Recipe.ProcessIIQ = value;
                NotifyOfPropertyChange(nameof(ProcessIIQ));
                OnChanged?.Invoke();
            }
        }

        public bool UseLevelling
        {
            get => Recipe.UseLevelling;
            set 
            {
                Recipe.UseLevelling = value;
                NotifyOfPropertyChange(nameof(UseLevelling));
                OnChanged?.Invoke();
            }
        }

        public bool IncludeUniqueId
        {
            get => Recipe.IncludeUniqueId;
            set
            {
                Recipe.IncludeUniqueId = value;
                NotifyOfPropertyChange(nameof(IncludeUniqueId));
                OnChanged?.Invoke();
            }
        }

        public string ExportDestinationFile
        {
            get => Recipe.ExportDestinationFile;
            set
            {
                Recipe.ExportDestinationFile = value;
                NotifyOfPropertyChange(nameof(ExportDestinationFile));
                OnChanged?.Invoke();
            }
        }

        public bool SplitStitchedImage
        {
            get => Recipe.SplitStitchedImage;
            set
            {
                Recipe.SplitStitchedImage = value;
                NotifyOfPropertyChange(nameof(SplitStitchedImage));
                OnChanged?.Invoke();
            }
        }

        /// <summary>
        /// Recomputed on every read; the OutputFileType setter raises its notification.
        /// </summary>
        public bool ShowTiffOptions => Recipe.OutputFileType == ProcessRecipe.FileType.Tiff;
    }
}
