/*
 * Looks up translated texts by resource file and key. Each file's JSON dictionary is loaded once
 * and cached for the life of the process, and Settings.Default exposes the shared space text.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using ServerMonitoring.Common.Facades;

namespace ServerMonitoring.Common
{
    /// <summary>
    /// Texts from the translation files (Translations/&lt;resource file&gt;.json in the install
    /// folder); a key that a file does not hold comes back as the key.
    /// </summary>
    internal static class Lang
    {
        internal const string LeftQuotationMark = " (";
        internal const string RightQuotationMark = ")";
        internal const string Space = " ";

        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> Files = new ConcurrentDictionary<string, Dictionary<string, string>>();

        internal static string Translate(string resourceFile, string key)
        {
            // Under concurrent first calls, GetOrAdd may run the loader more than once for a file,
            // but only one result is kept. A missing file is cached as empty, so a file created
            // later is not read until restart.
            Dictionary<string, string> texts = Files.GetOrAdd(resourceFile, name =>
            {
                string path = Path.Combine(DBInstallationFacad.InstallPath, "Translations", name + ".json");
                return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
            });
            return texts.TryGetValue(key, out string text) ? text : key;
        }
    }

    internal sealed class Settings
    {
        internal static Settings Default { get; } = new Settings();

        internal string Space => Lang.Space;
    }
}
