/*
 * Translates text through a resource manager, using "group: key" as the resource name. It falls
 * back to the key itself when no translation exists, when the manager is unset, or when the lookup
 * throws. Keys found without a translation are recorded once in MissingKeys.
 */
using System.Collections.Generic;
using System.Resources;

namespace DalveRix.Localization
{
    public static class Strings
    {
        static ResourceManager? _strings = null;
        static readonly List<string> _missingKeys = new();

        public static string Lookup(string group, string key)
        {
            try
            {
                if (_strings != null)
                {
                    // An empty or null key returns an empty string only once the manager is set;
                    // before that, the key itself is returned.
                    if (string.IsNullOrEmpty(key))
                        return "";

                    // Example: group "Settings.Name" with key "Volume" looks up "Settings.Name:
                    // Volume".
                    string compoundKey = group + ": " + key;
                    string? translation = _strings.GetString(compoundKey);

                    if (!string.IsNullOrEmpty(translation))
                        return translation;

                    // Each missing compound key is recorded once, no matter how often it is looked
                    // up.
                    if (!_missingKeys.Contains(compoundKey))
                        _missingKeys.Add(compoundKey);
                }
                else
                    Logging.Logger.LogWarning($"Localization used before it is initialized");
                return key;
            }
            catch
            {
                return key;
            }
        }

        public static ResourceManager StringResourceManager
        {
            // Write-only. Assigning null sends every later lookup back to the key fallback,
            // logging a warning on each call.
            set { _strings = value; }
        }

        public static List<string> MissingKeys => _missingKeys;
    }
}
