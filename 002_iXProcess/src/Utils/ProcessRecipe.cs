/*
 * Holds the settings for one processing run: output format and colour depth, per-head output
 * choices, tiling, correction and pressure options, export target, and the file and folder naming
 * services. JSON reading and writing goes through ProcessRecipeJsonConverter. DeepCopy builds a
 * new recipe from each setting and carries the naming blocks over by serialising and deserialising
 * them.
 */
using P1.ImageSdk;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Channels;
using iXProcess.JsonConverters;
using System.Text.Json.Serialization;
using iXProcess.ProcessingEngine.TokenPathBuildingService;

namespace iXProcess.Utils
{
    /// <summary>
    /// This is the Recipe
    /// </summary>
    [JsonConverter(typeof(ProcessRecipeJsonConverter))]
    public class ProcessRecipe : IEquatable<ProcessRecipe>
    {
        public enum ColorDepth
        {
            Default = 0,
            ForceRGB24 = 1,
            ForceRGB48 = 2,
            ForceARGB32 = 3
        }

        public enum FileType
        {
            Tiff = 0,
            JPEG = 1
        }

        public bool ProcessIIQ { get; set; } = true;
        
        public ColorDepth OutputColorDepth { get; set; } = ColorDepth.ForceRGB24;
        
        public string Name { get; set; }
        
        public string DestinationRootDirectory { get; set; }

        private FileType _outputFileType;
        
        public FileType OutputFileType { 
            
            get { return _outputFileType; }
            set
            {
                // The example extension is rewritten only when the type actually changes;
                // FileTypeToExtension gives it without the dot, so JPEG becomes ".jpg".
                if (_outputFileType != value)
                {
                    _outputFileType = value;
                    // update the example file name extension
                    this.FileNameService.ExampleFileNameExtension = "." + FileTypeToExtension();
                }
            } 
        }

        public enum ProcessExecutionOption
        {
            LocalSequential
        }

        public ProcessExecutionOption ExecutionOption { get; set; } = ProcessExecutionOption.LocalSequential;

        /// <summary>
        /// By default a single-head run produces only CorrectedRGB and a dual-head run only
        /// StitchedRGB, while no triple-head output is selected.
        /// </summary>
        public SingleHeadConfig SingleHeadConfig { get; set; } = new SingleHeadConfig()
        {CorrectedRGB = true} ;

        public DualHeadConfig DualHeadConfig { get; set; } = new DualHeadConfig()
        { StitchedRGB = true };

        public TripleHeadConfig TripleHeadConfig { get; set; } = new TripleHeadConfig();
        
        public bool ContinueOnError { get; set; } = true;

        
        public bool OverwriteExistingOutputFiles { get; set; }

        public enum TileSize
        {
            NoTiling = 0,
            Tile256 = 1,
            Tile512 = 2,
            Tile1024 = 3,
            Tile2048 = 4
        }

        public ProcessRecipe.TileSize OutputTileSize { get; set; } 

        public bool UseGeometricCorrection { get; set; } = true;

        public OrientationMode OutputRotation { get; set; }

        internal FolderNameBuildingService FolderNameService { get; }

        internal FileNameBuildingService FileNameService { get; }

        public bool OnlyJpegs { get; set; }

        public int JpegQuality { get; set; } = 80;

        public bool IsPanaSystem { get; set; }

        public bool PressureCompensation { get; set; }

        public float PressureValue { get; set; }

        public bool UseLevelling { get; set; } = true;

        public bool IncludeUniqueId { get; set; } = true;

        public bool SplitStitchedImage { get; set; }

        public string ExportDestinationFile { get; set; }

        public int ExportFormat { get; set; }


        /// <summary>
        /// With default settings and Name "Survey" this gives "Survey: Tiff (ForceRGB24), I:
        /// [CorrectedRGB], II: [StitchedRGB], III: []".
        /// </summary>
        public override string ToString()
        {
            return $"{Name}: {OutputFileType} ({OutputColorDepth}), I: {SingleHeadConfig}, II: {DualHeadConfig}, III: {TripleHeadConfig}";
        }


        /// <summary>
        /// The naming services must exist before any object initializer runs, because the
        /// OutputFileType setter writes into FileNameService.
        /// </summary>
        public ProcessRecipe()
        {
            FileNameService = new FileNameBuildingService();
            FolderNameService = new FolderNameBuildingService();
        }

        [Obsolete]
        public bool Equals([AllowNull] ProcessRecipe other)
        {
            if (other == null)
                return false;

            // Compares the settings one by one, the per-head configs through their own Equals; a
            // null argument is never equal.
            var res = other.Name == Name &&
                      other.DestinationRootDirectory == DestinationRootDirectory &&
                      other.OutputColorDepth == OutputColorDepth &&
                      other.OutputFileType == OutputFileType &&
                      other.ExecutionOption == ExecutionOption &&
                      other.SingleHeadConfig.Equals(SingleHeadConfig) &&
                      other.DualHeadConfig.Equals(DualHeadConfig) &&
                      other.TripleHeadConfig.Equals(TripleHeadConfig) &&
                      other.ContinueOnError.Equals(ContinueOnError) &&
                      other.OverwriteExistingOutputFiles.Equals(OverwriteExistingOutputFiles) &&
                      other.OutputTileSize.Equals(OutputTileSize) &&
                      other.UseGeometricCorrection.Equals(UseGeometricCorrection) &&
                      other.PressureCompensation.Equals(PressureCompensation) && 
                      other.PressureValue.Equals(PressureValue) && 
                      other.IsPanaSystem == IsPanaSystem &&
                      other.UseLevelling == UseLevelling &&
                      other.IncludeUniqueId == IncludeUniqueId &&
                      other.ExportDestinationFile == ExportDestinationFile &&
                      other.ExportFormat== ExportFormat &&
                      other.ProcessIIQ == ProcessIIQ &&
                      other.OutputRotation.Equals(OutputRotation);

            return res;
        }

        /// <summary>
        /// Returns 1 for ForceRGB24 and ForceARGB32 and 2 for ForceRGB48, matching bytes per
        /// channel for 24-, 32- and 48-bit pixels. Default names no fixed depth, so no size can be
        /// given and an InvalidEnumArgumentException is thrown.
        /// </summary>
        public int ColorDepthByteSize()
        {
            switch (OutputColorDepth)
            {
                case ColorDepth.ForceRGB24:
                    return 1;
                case ColorDepth.ForceARGB32:
                    return 1;
                case ColorDepth.ForceRGB48:
                    return 2;
            }
            throw new System.ComponentModel.InvalidEnumArgumentException(
                "Cannot not assess the pixel size, when process does not enforce a ColorDepth");

        }

        /// <summary>
        /// Returns the extension without a leading dot; any value outside the two file types
        /// throws.
        /// </summary>
        public string FileTypeToExtension()
        {
            switch(OutputFileType)
            {
                case FileType.Tiff:
                    return "tiff";
                case FileType.JPEG:
                    return "jpg";
            }
            throw new NotImplementedException("Could not determine extension for FileType");
        }

        public ProcessRecipe DeepCopy()
        {

            // OutputFileType is set inside the initializer, after the constructor has created the
            // new FileNameService, so its setter can update that service's example extension.
            var result = new ProcessRecipe()
            {
                Name = Name,
                DestinationRootDirectory = DestinationRootDirectory,
                OutputColorDepth = OutputColorDepth,
                OutputFileType = OutputFileType,
                ExecutionOption = ExecutionOption,
                SingleHeadConfig = SingleHeadConfig.DeepCopy(),
                DualHeadConfig = DualHeadConfig.DeepCopy(),
                TripleHeadConfig = TripleHeadConfig.DeepCopy(),
                ContinueOnError = ContinueOnError,
                OverwriteExistingOutputFiles = OverwriteExistingOutputFiles,
                OutputTileSize = OutputTileSize,
                OnlyJpegs = OnlyJpegs,
                JpegQuality = JpegQuality,
                IsPanaSystem = IsPanaSystem,
                UseGeometricCorrection = UseGeometricCorrection,

                PressureCompensation = PressureCompensation, 
                PressureValue = PressureValue,
                UseLevelling = UseLevelling,
                IncludeUniqueId = IncludeUniqueId,
                SplitStitchedImage = SplitStitchedImage,

                ExportDestinationFile = ExportDestinationFile,
                ExportFormat = ExportFormat,
                ProcessIIQ = ProcessIIQ,
                OutputRotation = OutputRotation
            };

            // clone the recipe parameters
            var fileRecipeSerialized = FileNameService.SerializeUsedBlocks();
            // The naming blocks move across in serialised form rather than by assigning the
            // services, which stay the ones the new recipe's constructor created.
            result.FileNameService.DeserializeBlocks(fileRecipeSerialized);
            var folderRecipeSerialized = FolderNameService.SerializeUsedBlocks();
            result.FolderNameService.DeserializeBlocks(folderRecipeSerialized);

            return result;
        }
    }
}
