/*
 * Reads and deletes values in the Windows registry, with the product's base key kept as a
 * constant.
 */
using Microsoft.Win32;

namespace ServerMonitoring.Common
{
    internal static class RegistryHelper
    {
        internal const string BASEKEYCURRENT = @"HKEY_LOCAL_MACHINE\SOFTWARE\ServerMonitoring";

        /// <summary>How long collected data is kept, as "count|unit", e.g. "3|Weeks".</summary>
        internal const string MONITORINGENTRY = "CleaningDataPeriod";

        internal static object GetKeyValue(string keyName, string valueName, object defaultValue)
        {
            // Registry.GetValue returns null when the key is missing, hence the ??; a missing
            // value under an existing key already yields defaultValue.
            return Registry.GetValue(keyName, valueName, defaultValue) ?? defaultValue;
        }

        internal static void DeleteValue(RegistryKey baseKey, string subKey, string valueName)
        {
            using (RegistryKey key = baseKey.OpenSubKey(subKey, true))
            {
                // A missing subkey gives null and is skipped, and false makes a missing value no
                // error.
                key?.DeleteValue(valueName, false);
            }
        }
    }
}
