/*
 * Holds one named adjustment template: settings as a serialized string, a format marker that
 * defaults to "0" and a factory flag, read and written as JSON through the converter named in the
 * attribute.
 */
using iXProcess.JsonConverters;
using System.Text.Json.Serialization;

namespace iXProcess.ImageAdjustment
{
    [JsonConverter(typeof(AdjustmentTemplateJsonConverter))]
    class AdjustmentTemplate
    {

        public string AdjustmentTemplateFormat { get; set; } = "0";
        public AdjustmentTemplate()
        {

        }
        public string Name { get; set; }
        public string ConvertConfigSerialized { get; set; }
        public bool IsFactoryTemplate { get; set; }

        /// <summary>
        /// The copy gets name, settings and format; its IsFactoryTemplate stays false.
        /// </summary>
        public AdjustmentTemplate DeepCopy()
        {
            return new AdjustmentTemplate()
            {
                Name = Name,
                ConvertConfigSerialized = ConvertConfigSerialized,
                AdjustmentTemplateFormat = AdjustmentTemplateFormat
            };


        }
    }
}
