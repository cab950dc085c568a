/*
 * Reads CaptureInfo properties by name through reflection and prepares one untrained analyzer per
 * property. CollectPropertyValues gathers each named property's values across all objects,
 * BuildDataAnalyzers creates an analyzer for each key of that map, and GetPropertyValues fetches
 * one property's values for later evaluation.
 */
using System.Reflection;

using ObvoNo.Model.Readers;

namespace ObvoNo.Model.Validators
{
    public static class DataProfileMapUtils
    {

        //  1st step: Given a list of CaptureInfo object and known collectible data type names, 
        //  collect the data that has the names of each known type. 
        //  String only values are not supported.
        public static Dictionary<string, List<object>> CollectPropertyValues(
            List<CaptureInfo> capInfos,
            string[] propertyNames)
        {
            var result = new Dictionary<string, List<object>>();

            // Each name must be a public property of every object's runtime type; values come back
            // boxed, one per CaptureInfo, in list order.
            foreach (var propertyName in propertyNames)
            {
                // Collect all values for this property across all CaptureInfos
                var values = capInfos
                    .Select(ci => ci.GetType().GetProperty(propertyName)!.GetValue(ci))
                    .ToList();
                // Add throws if propertyNames holds the same name twice.
                result.Add(propertyName, values!);
            }
            return result;
        }

        public static List<object> GetPropertyValues(List<CaptureInfo> capInfos, string propertyName)
        {
            if (capInfos == null)
                throw new ArgumentNullException(nameof(capInfos));
            if (string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentException("Property name must be provided.", nameof(propertyName));

            // The property is looked up on the first element's type and reused for all elements;
            // an empty list or an unknown name gives an empty list.
            var propertyInfo = capInfos.FirstOrDefault()?
                .GetType()
                .GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (propertyInfo is null)
                return [];

            return capInfos
                .Select(ci => propertyInfo.GetValue(ci))
                .ToList();
        }


        public static Dictionary<string, UnimodalDataProfileAnalyzer> BuildDataAnalyzers(Dictionary<string, List<object>> propertyValues)
        {
            Dictionary<string, UnimodalDataProfileAnalyzer> analyzers = [];
            foreach (var kvp in propertyValues)
            {
                // The analyzer starts untrained; the caller must call Learn on it.
                UnimodalDataProfileAnalyzer analyzer = new UnimodalDataProfileAnalyzer(10);
                analyzers.Add(kvp.Key, analyzer);
            }
            return analyzers;
        }
    }
}
