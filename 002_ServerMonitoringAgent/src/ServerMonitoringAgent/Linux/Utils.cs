/*
 * Finds the machine's public IP address by asking an external lookup service and, if that fails, a
 * second one; any error from either, network or unparsable reply, is swallowed, so the result can
 * be null.
 */
using System.Net;

namespace ServerMonitoringAgent.Linux;

internal static partial class Utils
{
    /// <summary>
    /// Returns null when both lookups fail.
    /// </summary>
    public static IPAddress GetPublicIPAddress()
    {
        IPAddress? ip = null;
        using (var client = new System.Net.WebClient())
        {
            try
            {
                ip = IPAddress.Parse(client.DownloadString("https://api4.my-ip.io/ip"));
            }
            catch
            {
                //try alternative method
                try
                {
                    ip = IPAddress.Parse(client.DownloadString("http://ip-lookup.example/cgi-bin/ip.php"));
                }
                catch
                {
                    // ignored
                }
            }

        }
        return ip;
    }
}
