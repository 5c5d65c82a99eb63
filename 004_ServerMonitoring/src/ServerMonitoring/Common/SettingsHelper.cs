using System;

namespace ServerMonitoring.Common
{
    /// <summary>Sections and keys of the settings file.</summary>
    internal static class AppSettingEnum
    {
        internal const string DllFolder = nameof(DllFolder);
        internal const string SendTeamsNotification = nameof(SendTeamsNotification);
        internal const string UrlTeams = nameof(UrlTeams);
        internal const string UrlTeamsRecovered = nameof(UrlTeamsRecovered);
        internal const string TwilioSettings = nameof(TwilioSettings);
    }

    internal static class SettingsHelper
    {
        /// <summary>The value that the settings file holds for the key, or defaultValue.</summary>
        internal static object GetSettingValue(string section, string key, object defaultValue)
        {
            return SettingsFile.Load().Data[section][key] ?? defaultValue;
        }

        /// <summary>False wherever the SMS settings or their key cannot be read.</summary>
        internal static bool IsSmsConfigured
        {
            get
            {
                try
                {
                    return SmsHelper.GetSmsSettings(AppSettingEnum.TwilioSettings).IsEnabled;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }

    internal static class SmsHelper
    {
        /// <summary>
        /// Loads the SMS settings with the encryption key kept in the registry under TwilioSms'
        /// subkey.
        /// </summary>
        internal static TwilioSmsSettings GetSmsSettings(string provider)
        {
            string key = RegistryHelper.GetKeyValue(RegistryHelper.BASEKEYCURRENT + @"\" + TwilioSms.RegistrySubkey, string.Empty, string.Empty).ToString();
            return TwilioSms.LoadSettings(key);
        }
    }
}
