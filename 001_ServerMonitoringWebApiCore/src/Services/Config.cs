using System;
using ServerMonitoring.Common;

namespace ServerMonitoring.WebApiCore.Services
{
    internal static class Config
    {
        /// <summary>Base name of the product's Windows services.</summary>
        internal const string ServiceName = "ServerMonitoring";

        /// <summary>Folder of Setup-Agent.exe, from the settings file; the program's folder by default.</summary>
        internal static string SetupAgentPath => SettingsHelper.GetSettingValue("WebApi", nameof(SetupAgentPath), AppContext.BaseDirectory).ToString();
    }
}
