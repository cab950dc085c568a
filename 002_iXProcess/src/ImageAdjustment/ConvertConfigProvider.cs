/*
 * Builds the ConvertConfig used for conversion. It uses the selected template's settings when a
 * template of that name is listed, otherwise a sharpening recipe file in the application folder,
 * otherwise a default config. Each path ends by setting the gain mask field from the
 * UseGainMapAsDefault option.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using P1.ImageSdk;
using DalveRix.Logging;
using System;
using System.IO;
using System.Linq;

namespace iXProcess.ImageAdjustment
{
    /// <summary>
    /// Restores the current template. Used when throwing out unsaved changes made to a given template.
    /// </summary>
    class ConvertConfigProvider : PropertyChangedBase
    {
        UiConfigurationEventGroup _uiConfigurationEventGroup;
        public ConvertConfigProvider(UiConfigurationEventGroup uiConfigurationEventGroup)
        {
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
        }

        public ConvertConfig GetDefaultConvertConfig()
        {
            string selected = _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Data;
            if (!string.IsNullOrEmpty(selected))
            {
                // The name match here is exact and case-sensitive; a selection naming no listed
                // template falls through to the sharpening recipe. Errors from deserializing the
                // template's settings are not caught in this method.
                AdjustmentTemplate adjustmentTemplate = _uiConfigurationEventGroup.AdjustmentTemplateList.FirstOrDefault(t => t.Name == selected);
                if (adjustmentTemplate != null)
                {
                    ConvertConfig config = ConvertConfig.Deserialize(adjustmentTemplate.ConvertConfigSerialized);
                    return SetGainMap(config);
                }
            }
            return GetSharpeningRecipe();
        }

        public ConvertConfig GetSharpeningRecipe()
        {
            ConvertConfig config = new ConvertConfig();
            try
            {
                // BaseDirectory normally ends with a path separator, so the file name is appended
                // directly.
                var sharpeningRecipe = (AppDomain.CurrentDomain.BaseDirectory ?? ".") + @"SharpeningRecipe.ixp";
                if (File.Exists(sharpeningRecipe))
                {
                    // A missing or unreadable file is logged as an error and leaves the default
                    // new ConvertConfig in place.
                    config = ConvertConfig.Deserialize(File.ReadAllText(sharpeningRecipe));
                }
                else
                {
                    Logger.LogError("convertConfigProvider: Sharpening config does not exist.");

                }
            }
            catch (Exception ex)
            {
                Logger.LogError("ConvertConfigProvider could not read Sharpening config. " + ex.Message);
            }
            config = SetGainMap(config);
            return config;
        }

        /// <summary>
        /// Changes the given config in place and returns it: the literal "&lt;serial&gt;" when the
        /// option is on, an empty string when it is off.
        /// </summary>
        ConvertConfig SetGainMap(ConvertConfig config)
        {
            if (_uiConfigurationEventGroup.UseGainMapAsDefault.Data)
            {
                config.GainMaskFileName = "<serial>";
            }
            else
            {
                config.GainMaskFileName = string.Empty;
            }
            return config;
        }
    }
    
}
