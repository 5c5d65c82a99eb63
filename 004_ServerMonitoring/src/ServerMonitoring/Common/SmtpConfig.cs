using System;
using System.IO;
using log4net;
using Newtonsoft.Json;
using ServerMonitoring.Common;

namespace ServerMonitoring.Common
{
    public class SmtpConfig
    {
        /// <summary>
        /// Loaded lazily from the default path on first read, with no locking. Save does not update
        /// this cached instance.
        /// </summary>
        internal static SmtpConfig Current => current ?? (current = Load(b.z.뢭()));

        private static SmtpConfig current = null;

        private static readonly ILog Log = LogManager.GetLogger(b.z.롿롥());

        /// <summary>Default SMTP username</summary>
        public string SmtpUsername;

        /// <summary>Default SMTP password</summary>
        public string SmtpPassword;

        /// <summary>Default SMTP host.</summary>
        public string SmtpHost;

        /// <summary>Default SMTP port</summary>
        public int SmtpPort;

        /// <summary>Default SMTP SSL usage</summary>
        public bool SmtpUseSsl;

        /// <summary>Default SMTP allow untrusted certificate</summary>
        public bool SmtpAllowUntrustedCertificate;

        /// <summary>Default email address of email sender.</summary>
        public string EmailSender;

        /// <summary>Default display name for email sender.</summary>
        public string SenderDisplayName;

        /// <summary>Default custom body text.</summary>
        public string CustomBodyText;

        /// <summary>Default custom subject text.</summary>
        public string CustomSubject;

        /// <summary>Get the config from a file.</summary>
        /// <param name="filePath">Filepath to load.  Use default filepath if empty.</param>
        internal static SmtpConfig Load(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                filePath = DefaultFilePath;
            }

            // This instance is returned when the file is missing or unreadable. It keeps the type
            // defaults (null strings, port 0) because the fill-ins below run only after a
            // successful read.
            SmtpConfig config = new SmtpConfig();

            try
            {
                // Fields absent from the JSON keep their defaults, and the checks below replace
                // nulls and port 0 with usable values. An empty file, or one that holds only null,
                // reads as no fields.
                config = JsonConvert.DeserializeObject<SmtpConfig>(File.ReadAllText(filePath)) ?? config;

                if (config.SmtpUsername == null)
                {
                    config.SmtpUsername = b.z.뢭();
                }

                if (config.SmtpPassword == null)
                {
                    config.SmtpPassword = b.z.뢭();
                }

                if (config.SmtpHost == null)
                {
                    config.SmtpHost = b.z.롿롕();
                }

                // 25 is probably a popular port number.
                if (config.SmtpPort == 0)
                {
                    config.SmtpPort = 25;
                }

                if (config.EmailSender == null)
                {
                    config.EmailSender = b.z.뢭();
                }

                if (config.CustomBodyText == null)
                {
                    config.CustomBodyText = b.z.뢭();
                }

                if (config.CustomSubject == null)
                {
                    config.CustomSubject = b.z.뢭();
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file is expected on first run and is logged at Info level, not as an
                // error.
                Log.Info(b.z.롿롃() + filePath + b.z.롿뢄());
            }
            catch (Exception e)
            {
                Log.Error(b.z.롿뢟(), e);
            }

            return config;
        }

        /// <summary>Save the config to a file.</summary>
        /// <param name="filePath">Filepath to save.  Save to the default filepath if empty</param>
        internal void Save(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                filePath = DefaultFilePath;
            }

            try
            {
                // Every public field is written as it is held, including SmtpPassword. Write
                // errors are logged and thrown on to the caller.
                string json = JsonConvert.SerializeObject(this);
                File.WriteAllText(filePath, json);
            }
            catch (Exception e)
            {
                Log.Error(b.z.롿뢴(), e);
                throw;
            }
        }

        /// <summary>
        /// Built once during static initialisation from DBInstallationFacad.InstallPath. Load and
        /// Save fall back to it when given an empty path.
        /// </summary>
        public static string DefaultFilePath = Path.Combine(Facades.DBInstallationFacad.InstallPath, b.z.롿뢀());
    }
}
