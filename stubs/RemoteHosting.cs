using System;
using System.IO;
using System.Net.Http;
using System.Reflection;

namespace ServerMonitoring.Common
{
    /// <summary>
    /// Stand-in for the update server: the latest version is read from the file or http address on
    /// this machine that the environment setting SERVERMONITORING_UPDATE_SOURCE names; Version is
    /// the version of the running program.
    /// </summary>
    public static class RemoteHosting
    {
        public const string SourceSetting = "SERVERMONITORING_UPDATE_SOURCE";

        public static string LatestVersionAvailable
        {
            get
            {
                string source = Environment.GetEnvironmentVariable(SourceSetting) ?? throw new InvalidOperationException(SourceSetting + " is not set");
                if (source.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                {
                    using var client = new HttpClient();
                    return client.GetStringAsync(source).Result.Trim();
                }

                return File.ReadAllText(source).Trim();
            }
        }

        public static string Version => (Assembly.GetEntryAssembly() ?? typeof(RemoteHosting).Assembly).GetName().Version.ToString();
    }
}
