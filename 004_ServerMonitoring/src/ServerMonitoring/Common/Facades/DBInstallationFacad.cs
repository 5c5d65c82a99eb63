/*
 * Reads the database settings from the Database section of the settings file on every access and
 * combines them into a connection string through DatabaseService.
 */
using System;
using System.IO;
using ServerMonitoring.Common.Services;

namespace ServerMonitoring.Common.Facades
{
    /// <summary>
    /// Where the product is installed and which database it uses, as the settings file holds them.
    /// </summary>
    internal static class DBInstallationFacad
    {
        private const string Section = "Database";

        internal const string ExampleWebsiteUrl = "https://www.example.com";

        /// <summary>The running program's folder, without a trailing separator.</summary>
        internal static string InstallPath => AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

        internal static string InstanceName => SettingsHelper.GetSettingValue(Section, nameof(InstanceName), string.Empty).ToString();

        internal static string DatabaseName => SettingsHelper.GetSettingValue(Section, nameof(DatabaseName), string.Empty).ToString();

        /// <summary>
        /// bool.Parse throws FormatException unless the stored text is True or False, in any case.
        /// With no stored value, the default true gives "True".
        /// </summary>
        internal static bool IsWindowsAuthentication => bool.Parse(SettingsHelper.GetSettingValue(Section, nameof(IsWindowsAuthentication), true).ToString());

        internal static string UserName => SettingsHelper.GetSettingValue(Section, nameof(UserName), string.Empty).ToString();

        internal static string Password => SettingsHelper.GetSettingValue(Section, nameof(Password), string.Empty).ToString();

        /// <summary>
        /// Each property reloads the settings file, so building this string reads the file five
        /// times.
        /// </summary>
        internal static string ConnectionString => DatabaseService.GetConnectionString(InstanceName, DatabaseName, IsWindowsAuthentication, UserName, Password);
    }
}
