/*
 * Prepares a per-image conversion config by copying the given config and resolving its gain mask
 * file name against the raw image. GetPreprocessedConvertConfig clones the config, then
 * UpdateGainMap edits the clone using the shared on/off flag and the gain map directory stored at
 * construction.
 */
using System.IO;

using ImageEngine.Contract;

using P1.ImageSdk;
using DalveRix.DataEvents;
using DalveRix.Logging;


namespace iXProcess.ProcessingEngine
{
    class ConvertConfigPreprocessor : IConvertConfigPreprocessor
    {
        public ConvertConfigPreprocessor(string gainMapDirectory, DataEvent<bool> useGainMapAsDefault)
        {
            _gainMapDirectory = gainMapDirectory;
            _useGainMapAsDefault = useGainMapAsDefault;
        }

        /// <summary>
        /// All edits go to the object Clone returns, never to the passed-in config reference.
        /// </summary>
        public ConvertConfig GetPreprocessedConvertConfig(RawImage rawImage, ConvertConfig convertConfig)
        {
            ConvertConfig newConfig = convertConfig.Clone();
            UpdateGainMap(rawImage, newConfig);

            return newConfig;
        }

        private void UpdateGainMap(RawImage rawImage, ConvertConfig config)
        {
            if (_useGainMapAsDefault.Data == false)
            {
                config.GainMaskFileName = string.Empty;
                return;
            }

            // An empty name is left unchanged and nothing is logged.
            if (!string.IsNullOrEmpty(config.GainMaskFileName))
            {
                string originalGainMapFile = config.GainMaskFileName;

                // Magic file name "<serial>" tells the image pipeline to use the camera's serial number to determine the gain mask file.
                if (config.GainMaskFileName == "<serial>" && rawImage.TagExists(TagId.SerialNumber))
                {
                    ImageTag tag = rawImage.GetTag(TagId.SerialNumber);
                    string serialNumber = tag.StringValue;

                    // Serial number may be blank for first few images in a new sequence.
                    if (!string.IsNullOrEmpty(serialNumber))
                    {
                        // For example, directory D and serial S resolve to D combined with
                        // "S.map".
                        string gainMapFile = Path.Combine(_gainMapDirectory, serialNumber + ".map");
                        config.GainMaskFileName = gainMapFile;
                    }                        
                }

                // This also clears a name still set to "<serial>" (no tag, or a blank serial)
                // unless a file by that literal name exists, so the result is either an existing
                // file or an empty name.
                if (!File.Exists(config.GainMaskFileName))
                {
                    config.GainMaskFileName = string.Empty;
                }

                Logger.LogDebug("GainMap: " + originalGainMapFile + "->" + config.GainMaskFileName);
            }
        }

        /// <summary>
        /// Read through Data on every call, so a change to the flag applies to the next image
        /// processed.
        /// </summary>
        private readonly DataEvent<bool> _useGainMapAsDefault;
        private readonly string _gainMapDirectory;
    }
}
