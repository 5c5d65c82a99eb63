/*
 * Parses settings.ini into nested dictionaries and writes them back. Both indexers hide the
 * Dictionary ones, so reading a missing section creates it and reading a missing key gives null
 * instead of throwing.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using ServerMonitoring.Common.Facades;

namespace ServerMonitoring.Common
{
    /// <summary>
    /// The product's settings file, settings.ini in the install folder: "[section]" lines, then
    /// "key=value" lines; lines starting with ';' are comments. Load() reads it, Data[section][key]
    /// holds the values (null for a missing key), Save() writes it.
    /// </summary>
    internal sealed class SettingsFile
    {
        internal static string FilePath => Path.Combine(DBInstallationFacad.InstallPath, "settings.ini");

        internal readonly Sections Data = new Sections();

        internal static SettingsFile Load()
        {
            var file = new SettingsFile();
            string section = string.Empty;
            // A missing file loads as empty, and Save would then create it.
            foreach (string raw in File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0])
            {
                string line = raw.Trim();
                int separator = line.IndexOf('=');
                // Keys before the first header go into a section with an empty name, which Save
                // writes as "[]".
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (separator > 0 && !line.StartsWith(";"))
                {
                    // Only the first '=' splits, so "a=b=c" gives key a and value b=c. A repeated
                    // key keeps its last value, and a line starting with '=' is skipped.
                    file.Data[section][line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }

            return file;
        }

        internal void Save()
        {
            var text = new StringBuilder();
            // Comment lines are not kept, so Save drops them and writes sections in the
            // dictionary's enumeration order.
            foreach (KeyValuePair<string, Section> section in Data)
            {
                text.AppendLine("[" + section.Key + "]");
                foreach (KeyValuePair<string, string> setting in section.Value)
                {
                    text.AppendLine(setting.Key + "=" + setting.Value);
                }
            }

            File.WriteAllText(FilePath, text.ToString());
        }

        internal sealed class Sections : Dictionary<string, Section>
        {
            /// <summary>
            /// Reading an absent section adds it, so a lookup alone can make Save write an empty
            /// header.
            /// </summary>
            public new Section this[string name] => TryGetValue(name, out Section section) ? section : base[name] = new Section();
        }

        internal sealed class Section : Dictionary<string, string>
        {
            public new string this[string key]
            {
                get => TryGetValue(key, out string value) ? value : null;
                set => base[key] = value;
            }
        }
    }
}
