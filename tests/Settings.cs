using ServerMonitoring.Common;

namespace ServerMonitoring.Tests;

/// <summary>
/// Writes the product's own settings file (settings.ini beside the tests) and SMTP settings
/// through its own code.
/// </summary>
public static class Settings
{
    public static void Set(string section, string key, string value)
    {
        var file = SettingsFile.Load();
        file.Data[section][key] = value;
        file.Save();
    }

    /// <summary>
    /// SmtpConfig.Current loads the file that the hidden string b.z.뢭() names, so with the
    /// stand-in strings that is the file "뢭" in the working folder.
    /// </summary>
    public static void UseSmtp(int port)
    {
        new SmtpConfig { SmtpHost = "127.0.0.1", SmtpPort = port, EmailSender = "monitor@example.com", SenderDisplayName = "Monitor", SmtpUsername = "" }.Save(b.z.뢭());
        typeof(SmtpConfig).GetField("current", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.SetValue(null, null);
    }
}
