/*
 * Turns metric readings into alert state changes for servers and websites, stores that state in a
 * warning table and a history table for each kind of target, and sends email, SMS and Teams
 * messages. Each internal Send...AlertNotification entry point loads the alerts set for one target
 * and one alert type, opens one entity context, tests every alert's threshold and passes the
 * result to a shared state routine. That routine works in three stages: a warning row on the first
 * crossed reading, then a history row and "alert starts" messages once crossing has lasted longer
 * than MinutesBeforeFiring, and then, on an uncrossed reading, the warning removed, the open
 * history row closed and "solved" messages sent. Server alerts use AlertWarning and AlertHistory,
 * while website alerts use WebsiteAlertWarning and WebsiteAlertHistory.
 */
namespace ServerMonitoring.Common
{
    using Entities.DataModels;
    using Models;
    using Newtonsoft.Json;
    using log4net;
    using System.Linq;
    using System;
    using System.Collections.Generic;
    using Services;

    internal static class AlertNotificationHelper
    {
        #region Fields

        private const string Key = "YOUR_KEY_HERE";
        /// <summary>
        /// Logger named after this class's full type name; it traces the firing path at debug level
        /// and records failed email and SMS sends.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(AlertNotificationHelper).FullName);

        #endregion

        #region Methods

        #region MemoryNotification

        /// <summary>
        /// State routine for every server alert type, not only memory. It reads the stored warning
        /// and the open history row (AlertEnd unset) for this alert and server. Example with
        /// MinutesBeforeFiring 5: a crossed reading at 10:00 stores a warning, one at 10:03 does
        /// nothing, one at 10:06 fires and opens history, and one at 10:07 does nothing because
        /// history is already open. The first uncrossed reading after that deletes the warning,
        /// closes the history and sends the solved messages.
        /// </summary>
        private static void SendMemoryAlertNotification(ServerMonitoringEntities context, bool isThresholdCrossed, Alert alert, short serverId)
        {
            var alertWarning = GetAlertWarning(context, alert, serverId);
            var alertHistory = GetAlertHistory(context, alert, serverId);
            // Settings are read again on every call. The flag's value is turned into a string and
            // parsed with bool.Parse, so the default false gives "False". Any stored text other
            // than a true/false word throws FormatException before any row changes.
            bool sendTeamsNotification = bool.Parse(SettingsHelper.GetSettingValue(AppSettingEnum.DllFolder, AppSettingEnum.SendTeamsNotification, false).ToString());
            string urlTeams = SettingsHelper.GetSettingValue(AppSettingEnum.DllFolder, AppSettingEnum.UrlTeams, string.Empty).ToString();
            // Used only by the solved path, which falls back to urlTeams when this value is empty.
            string urlTeamsRecovered = SettingsHelper.GetSettingValue(AppSettingEnum.DllFolder, AppSettingEnum.UrlTeamsRecovered, string.Empty).ToString();
            // Crossed readings never send "solved" messages; they can only create a warning or
            // fire.
            if (isThresholdCrossed)
            {
                //Send Notification
                if (alertWarning == null && alertHistory == null)
                {

                    //Add warning
                    var warning = new AlertWarning
                    {
                        AlertId = alert.Id,
                        FirstWarningDate = DateTime.UtcNow,
                        ServerId = serverId
                    };
                    // With no warning and no open history, this is the first crossed reading. The
                    // warning is saved at once so its FirstWarningDate is there for the next call.
                    // Returning here means at least two crossed readings are needed to fire, even
                    // when MinutesBeforeFiring is 0.
                    context.AlertWarning.Add(warning);
                    context.SaveChanges();
                    //No warning, first time passed the threshold
                    return;
                }

                // MinutesBeforeFiring must have a value from here on, because casting a null
                // nullable to double throws InvalidOperationException.
                Log.Debug(Messages.TimeBeforeFiring + ((double)alert.MinutesBeforeFiring!).ToString());

                //Check if torelance time reached
                if (alertWarning != null && DateTime.UtcNow - alertWarning.FirstWarningDate > TimeSpan.FromMinutes((double)alert.MinutesBeforeFiring!) && alertHistory == null)
                {
                    // Reached only when a warning exists, no history is open, and more time than
                    // MinutesBeforeFiring (strictly greater) has passed since FirstWarningDate.
                    Log.Debug(string.Format(Messages.FiringAlert, alert.Id, alert.Type));
                    // The warning was loaded with AsNoTracking, so it is detached. Attaching it
                    // and marking it Modified makes SaveChanges write FiringDate. The warning row
                    // stays until a reading falls back below the threshold.
                    alertWarning.FiringDate = DateTime.UtcNow;
                    context.AlertWarning.Attach(alertWarning);
                    context.Entry(alertWarning).State = System.Data.Entity.EntityState.Modified;
                    //Add to history
                    var server = DatabaseService.GetServer(serverId);
                    // The history row keeps a snapshot of the translated alert name and the server
                    // name as they were when the alert fired.
                    var alertName = GetAlertTypeTranslated(alert, DatabaseService.GetAlertType((int)alert.Type));
                    var history = new AlertHistory
                    {
                        AlertBegin = DateTime.UtcNow,
                        AlertId = alert.Id,
                        AlertName = alertName,
                        AlertTypeId = alert.Type,
                        ServerId = serverId,
                        ServerName = server.Name
                    };
                    context.AlertHistory.Add(history);
                    // One SaveChanges writes both the FiringDate update and the new history row
                    // before any message is sent. Once this row exists, later crossed readings
                    // skip firing, so the start messages go out once per incident.
                    context.SaveChanges();
                    //Send notification
                    var serverInfo = !string.IsNullOrEmpty(server.Alias) ? server.Alias + Lang.LeftQuotationMark + server.Name + Lang.RightQuotationMark : server.Name;
                    string? subject = Lang.Translate(Messages.ResourceFileName, Messages.AlertStarts);
                    var body = GetBodyMessage(alert, serverInfo);
                    // Subject and body are joined with no separator. The same text goes to email,
                    // SMS and Teams.
                    string alertMessage = subject + body;
                    if (!string.IsNullOrEmpty(alert.Email) && alert.IsEmailEnabled)
                    {
                        Log.Debug(Messages.SendingEmailTo + alert.Email);
                        // An email failure is logged and swallowed, so the SMS and Teams steps
                        // still run.
                        try
                        {
                            EmailHelper.SendEmailMessage(alert.Email, alertMessage, string.Empty, string.Empty, null);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(Messages.ErrorSendingEmailTo + alert.Email, ex);
                        }
                    }

                    // SMS needs both the per-alert flag and the global SMS setup. The recipient
                    // number comes from the global Twilio settings, not from the alert.
                    if (alert.IsSmsEnabled && SettingsHelper.IsSmsConfigured)
                    {
                        TwilioSmsSettings smsSettings = SmsHelper.GetSmsSettings(AppSettingEnum.TwilioSettings);
                        Log.Debug(Messages.SendingSmsTo + smsSettings.RecipientPhoneNumber);
                        try
                        {
                            // A false result with error text and a thrown exception are both only
                            // logged.
                            if (!TwilioSms.SendSms(smsSettings, alertMessage, out var error))
                            {
                                Log.Error(Messages.ErrorSendingSmsTo + smsSettings.RecipientPhoneNumber + Settings.Default.Space + error);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(Messages.ErrorSendingSmsTo + smsSettings.RecipientPhoneNumber, ex);
                        }
                    }
                    // Teams needs both the global setting and the per-alert flag. This call is not
                    // wrapped in a try block, so its exceptions leave the method; the history row
                    // is already saved by then.
                    if (sendTeamsNotification && alert.IsTeamsEnabled)
                    {
                        TeamsNotification.PostToTeamsChannelPowerAutomate(urlTeams, Messages.TeamsAlertStarts, alertMessage, string.Empty);
                    }
                }
                // Also covers crossed readings where the tolerance time has not yet passed or the
                // alert has already fired; neither case changes anything.
                return;
            }
            else
            {
                // Removing the warning on any uncrossed reading resets the tolerance timer.
                // Example: crossed at 10:00, clear at 10:02, crossed at 10:04 stores a new warning
                // dated 10:04.
                if (alertWarning != null)
                {
                    context.AlertWarning.Attach(alertWarning);
                    context.AlertWarning.Remove(alertWarning);
                    context.SaveChanges();
                }

                //Check if there was an Alert
                if (alertHistory != null)
                {
                    // Setting AlertEnd takes the row out of the open-history set that
                    // GetAlertHistory searches, so the next incident opens a new row.
                    Log.Debug(string.Format(Messages.AlertResolved, alert.Id, alert.Type));
                    alertHistory.AlertEnd = DateTime.UtcNow;
                    context.AlertHistory.Attach(alertHistory);
                    context.Entry(alertHistory).State = System.Data.Entity.EntityState.Modified;
                    context.SaveChanges();

                    //Send email
                    var server = DatabaseService.GetServer(serverId);
                    var serverInfo = !string.IsNullOrEmpty(server.Alias) ? server.Alias + Lang.LeftQuotationMark + server.Name + Lang.RightQuotationMark : server.Name;
                    // Translated "solved" text, a space, then the same body used when the alert
                    // fired.
                    string subject = Lang.Translate(Messages.ResourceFileName, Messages.AlertHasBeenSolved) + Lang.Space + GetBodyMessage(alert, serverInfo);
                    // GetFooterMessage returns an empty string, so the footer adds nothing to the
                    // email or the SMS.
                    string footerMessageHtml = GetFooterMessage();
                    if (!string.IsNullOrEmpty(alert.Email) && alert.IsEmailEnabled)
                    {
                        // This send has no try/catch around it. An exception here leaves the
                        // method before SMS and Teams run, and the history row has already been
                        // closed.
                        EmailHelper.SendEmailMessage(alert.Email, subject, footerMessageHtml, string.Empty, null);
                    }

                    if (alert.IsSmsEnabled && SettingsHelper.IsSmsConfigured)
                    {
                        TwilioSmsSettings smsSettings = SmsHelper.GetSmsSettings(AppSettingEnum.TwilioSettings);
                        Log.Debug(Messages.SendingSmsTo + smsSettings.RecipientPhoneNumber);
                        try
                        {
                            // The SMS text is the subject followed by the footer.
                            if (!TwilioSms.SendSms(smsSettings, subject + footerMessageHtml, out var error))
                            {
                                Log.Error(Messages.ErrorSendingSmsTo + smsSettings.RecipientPhoneNumber + Settings.Default.Space + error);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(Messages.ErrorSendingSmsTo + smsSettings.RecipientPhoneNumber, ex);
                        }
                    }

                    if (sendTeamsNotification && alert.IsTeamsEnabled)
                    {
                        // The recovered-alert URL is preferred, and urlTeams is used when it is
                        // empty.
                        TeamsNotification.PostToTeamsChannelPowerAutomate(!string.IsNullOrEmpty(urlTeamsRecovered) ? urlTeamsRecovered : urlTeams, Messages.TeamsAlertSolved, subject, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Tests performanceMeasure.Memory against every Memory alert of the server. If there are
        /// no alerts, it returns before a context is opened. One context serves all alerts in the
        /// loop and is disposed when the method ends. An exception from one alert stops the
        /// remaining alerts in this call.
        /// </summary>
        internal static void SendMemoryAlertNotification(short serverId, PerformanceMeasure performanceMeasure)
        {
            var alerts = DatabaseService.GetServerAlerts(serverId, AlertTypeEnum.Memory);
            if (!alerts.Any())
            {
                return;
            }
            using var context = new ServerMonitoringEntities(DatabaseService.EntityConnectionString);
            foreach (var alert in alerts)
            {
                var isThresholdCrossed = Utils.DoesCrossThreshold(performanceMeasure.Memory, alert.Threshold, alert.ThresholdOrder);
                SendMemoryAlertNotification(context, isThresholdCrossed, alert, serverId);
            }
        }


        #endregion

        #region CpuUsage

        /// <summary>
        /// Same flow as the memory entry point, but it tests performanceMeasure.Cpu against Cpu
        /// alerts and uses the shared server state routine.
        /// </summary>
        internal static void SendCpuUsageAlertNotification(short serverId, PerformanceMeasure performanceMeasure)
        {
            var alerts = DatabaseService.GetServerAlerts(serverId, AlertTypeEnum.Cpu);
            if (!alerts.Any())
            {
                return;
            }
            using var context = new ServerMonitoringEntities(DatabaseService.EntityConnectionString);
            foreach (var alert in alerts)
            {
                var isThresholdCrossed = Utils.DoesCrossThreshold(performanceMeasure.Cpu, alert.Threshold, alert.ThresholdOrder);
                SendMemoryAlertNotification(context, isThresholdCrossed, alert, serverId);
            }
        }

        #endregion

        #region DiskReadUsage

        /// <summary>
        /// Tests performanceMeasure.DiskReadUsage against DiskReadUsage alerts, using the shared
        /// server state routine.
        /// </summary>
        internal static void SendDiskReadUsageAlertNotification(short serverId, PerformanceMeasure performanceMeasure)
        {
            var alerts = DatabaseService.GetServerAlerts(serverId, AlertTypeEnum.DiskReadUsage);
            if (!alerts.Any())
            {
                return;
            }
            using var context = new ServerMonitoringEntities(DatabaseService.EntityConnectionString);
            foreach (var alert in alerts)
            {
                var isThresholdCrossed = Utils.DoesCrossThreshold(performanceMeasure.DiskReadUsage, alert.Threshold, alert.ThresholdOrder);
                SendMemoryAlertNotification(context, isThresholdCrossed, alert, serverId);
            }
        }
        #endregion

        #region DiskWriteUsage

        /// <summary>
        /// Tests performanceMeasure.DiskWriteUsage against DiskWriteUsage alerts, using the shared
        /// server state routine.
        /// </summary>
        internal static void SendDiskWriteUsageAlertNotification(short serverId, PerformanceMeasure performanceMeasure)
        {
            var alerts = DatabaseService.GetServerAlerts(serverId, AlertTypeEnum.DiskWriteUsage);
            if (!alerts.Any())
            {
                return;
            }
            using var context = new ServerMonitoringEntities(DatabaseService.EntityConnectionString);
            foreach (var alert in alerts)
            {
                var isThresholdCrossed = Utils.DoesCrossThreshold(performanceMeasure.DiskWriteUsage, alert.Threshold, alert.ThresholdOrder);
                SendMemoryAlertNotification(context, isThresholdCrossed, alert, serverId);
            }
        }


        #endregion

        #region NetWorkUsageIn

        /// <summary>
        /// Tests ReceivedBytes from the network reading against NetWorkUsageIn alerts.
        /// </summary>
        internal static void SendNetWorkUsageInAlertNotification(short serverId, NetworkUsageDto performanceMeasure)
        {
            var alerts = DatabaseService.GetServerAlerts(serverId, AlertTypeEnum.NetWorkUsageIn);
            if (!alerts.Any())
            {
                return;
            }
            using var context = new ServerMonitoringEntities(DatabaseService.EntityConnectionString);
            foreach (var alert in alerts)
            {
                var isThresholdCrossed = Utils.DoesCrossThreshold(performanceMeasure.ReceivedBytes, alert.Threshold, alert.ThresholdOrder);
                SendMemoryAlertNotification(context, isThresholdCrossed, alert, serverId);
            }
        }

        #endregion

        #region NetWorkUsageOut

        /// <summary>
        /// Tests SentBytes from the network reading against NetWorkUsageOut alerts.
        /// </summary>
        internal static void SendNetWorkUsageOutAlertNotification(short serverId, NetworkUsageDto performanceMeasure)
        {
            var alerts = DatabaseService.GetServerAlerts(serverId, AlertTypeEnum.NetWorkUsageOut);
            if (!alerts.Any())
            {
                return;
            }
            using var context = new ServerMonitoringEntities(DatabaseService.EntityConnectionString);
            foreach (var alert in alerts)
            {
                var isThresholdCrossed = Utils.DoesCrossThreshold(performanceMeasure.SentBytes, alert.Threshold, alert.ThresholdOrder);
                SendMemoryAlertNotification(context, isThresholdCrossed, alert, serverId);
            }
        }

        #endregion

        #region DiskUsedPercent

        /// <summary>
        /// A disk-space alert counts as crossed when any one disk crosses its threshold. Example:
        /// usages 40 and 92 with a greater-than threshold of 90 are crossed. An empty list counts
        /// as not crossed, which resolves an open alert.
        /// </summary>
        internal static void SendDiskUsedPercentAlertNotification(short serverId, List<DiskUsage> diskUsage)
        {
            var alerts = DatabaseService.GetServerAlerts(serverId, AlertTypeEnum.DiskUsedSpace);
            if (!alerts.Any())
            {
                return;
            }
            using var context = new ServerMonitoringEntities(DatabaseService.EntityConnectionString);
            foreach (var alert in alerts)
            {
                bool isThresholdCrossed = false;
                // The loop does not stop at the first crossed disk, but the result is the same
                // because the flag is only ever set to true.
                foreach (DiskUsage diskUsageItem in diskUsage)
                {
                    //At least one usage is crossed
                    if (Utils.DoesCrossThreshold(diskUsageItem.Usage, alert.Threshold, alert.ThresholdOrder))
                    {
                        isThresholdCrossed = true;
                    }
                }
                SendMemoryAlertNotification(context, isThresholdCrossed, alert, serverId);
            }
        }

        /// <summary>
        /// Tests the active-user count against ActiveUsers alerts for the server.
        /// </summary>
        internal static void SendActiveUsersAlertNotification(short serverId, int activeUsers)
        {
            var alerts = DatabaseService.GetServerAlerts(serverId, AlertTypeEnum.ActiveUsers);
            if (!alerts.Any())
            {
                return;
            }
            using var context = new ServerMonitoringEntities(DatabaseService.EntityConnectionString);
            foreach (var alert in alerts)
            {
                var isThresholdCrossed = Utils.DoesCrossThreshold(activeUsers, alert.Threshold, alert.ThresholdOrder);
                SendMemoryAlertNotification(context, isThresholdCrossed, alert, serverId);
            }
        }

        /// <summary>
        /// Tests the measured ping time against the server's ServerDownTime alerts.
        /// </summary>
        internal static void SendServerPingTimeAlertNotification(short serverId, double pingTime)
        {
            var alerts = DatabaseService.GetServerAlerts(serverId, AlertTypeEnum.ServerDownTime);
            if (!alerts.Any())
            {
                return;
            }
            using var context = new ServerMonitoringEntities(DatabaseService.EntityConnectionString);
            foreach (var alert in alerts)
            {
                var isThresholdCrossed = Utils.DoesCrossThreshold(pingTime, alert.Threshold, alert.ThresholdOrder);
                SendMemoryAlertNotification(context, isThresholdCrossed, alert, serverId);
            }
        }
        #endregion

        #region WebsiteGlobalCheck

        /// <summary>
        /// Website counterpart: loads the website's WebsiteDownTime alerts and passes each result
        /// to the website state routine.
        /// </summary>
        internal static void SendWebsiteDownTimeAlertNotification(int websiteId, double downTime)
        {
            var alerts = DatabaseService.GetWebsiteAlerts(websiteId, AlertTypeEnum.WebsiteDownTime);
            if (!alerts.Any())
            {
                return;
            }
            using var context = new ServerMonitoringEntities(DatabaseService.EntityConnectionString);
            foreach (var alert in alerts)
            {
                var isThresholdCrossed = Utils.DoesCrossThreshold(downTime, alert.Threshold, alert.ThresholdOrder);
                SendAlertWebSiteNotification(context, isThresholdCrossed, alert, websiteId);
            }
        }


        /// <summary>
        /// Tests the response time against WebsiteResponseTime alerts, using the website state
        /// routine.
        /// </summary>
        internal static void SendWebsiteResponseTimeAlertNotification(int websiteId, int responseTime)
        {
            var alerts = DatabaseService.GetWebsiteAlerts(websiteId, AlertTypeEnum.WebsiteResponseTime);
            if (!alerts.Any())
            {
                return;
            }
            using var context = new ServerMonitoringEntities(DatabaseService.EntityConnectionString);
            foreach (var alert in alerts)
            {
                var isThresholdCrossed = Utils.DoesCrossThreshold(responseTime, alert.Threshold, alert.ThresholdOrder);
                SendAlertWebSiteNotification(context, isThresholdCrossed, alert, websiteId);
            }
        }

        #endregion


        #region Auxiliar Methods

        /// <summary>
        /// Fills the translated alert-name template with the type name, the threshold order, the
        /// threshold, the unit and the tolerance minutes. ThresholdOrder true selects the
        /// greater-than literal. A null unit adds nothing; any other unit is added after a space. A
        /// null MinutesBeforeFiring becomes an empty string, because a nullable with no value
        /// formats as "".
        /// </summary>
        internal static string GetAlertTypeTranslated(Alert alert, AlertType alertType)
        {
            var thresholdLit = alert.ThresholdOrder ? Messages.GreaterThan : Messages.LessThan;
            var typeUnit = alertType.Unit == null ? string.Empty : Lang.Space + alertType.Unit;
            return Lang.Translate(Messages.ResourceFileName, Messages.AlertName)
                .Replace(Messages.FieldAlertType, alertType.Name)
                .Replace(Messages.FieldThresholdOrder, thresholdLit)
                .Replace(Messages.FieldThreshold, alert.Threshold.ToString())
                .Replace(Messages.FieldTypeUnit, typeUnit)
                .Replace(Messages.FieldFiring, alert.MinutesBeforeFiring.ToString());
        }

        /// <summary>
        /// Loads every AlertWarning row and every Alert row into memory and joins them there on
        /// AlertId. It then keeps the first row whose alert id, server id and alert type all match.
        /// A null type on the joined alert is mapped to -1 before the comparison.
        /// </summary>
        internal static AlertWarning? GetAlertWarning(ServerMonitoringEntities context, Alert alert, short serverId)
        {
            //CAN'T USE LAMBDA BECAUSE IT ISN'T SUPPORTED IN TOLIST() => .Where(a => a.AlertId== alert.Id && a.ServerId == serverId && a.AlertType ==alert.Type);
            var alertWarning = context.AlertWarning.AsNoTracking().ToList().Join(context.Alert.ToList(),
                                                                    a => a.AlertId,
                                                                    x => x.Id,
                                                                   (a, x) => new { a.ServerId, a.AlertId, AlertType = x.Type ?? -1, a.Id })
                                                                   .ToList()
                                                                   .Where(a => a.AlertId.Equals(alert.Id) && a.ServerId.Equals(serverId) && a.AlertType == alert.Type)
                                                                   .FirstOrDefault();
            // A second full read of the table fetches the matching entity by Id. It is returned
            // detached (AsNoTracking), so callers must attach it before updating or removing it.
            return alertWarning != null ? context.AlertWarning.AsNoTracking().ToList().Where(a => a.Id.Equals(alertWarning.Id)).SingleOrDefault() : null;
        }

        /// <summary>
        /// Website warnings are matched only on alert id and website id, with no type check. The
        /// whole table is read into memory and a detached row is returned.
        /// </summary>
        internal static WebsiteAlertWarning? GetAlertWarning(ServerMonitoringEntities context, Alert alert, int websiteId)
        {
            return context.WebsiteAlertWarning.AsNoTracking().ToList().Where(a => a.AlertId.Equals(alert.Id) && a.WebsiteId.Equals(websiteId)).FirstOrDefault();
        }

        /// <summary>
        /// An open incident is a history row with no AlertEnd, and the first match in table order
        /// is returned. The row is detached, so callers attach it before saving changes.
        /// </summary>
        internal static AlertHistory? GetAlertHistory(ServerMonitoringEntities context, Alert alert, short serverId)
        {
            return context.AlertHistory.AsNoTracking().ToList().Where(a => a.AlertId.Equals(alert.Id) && a.ServerId.Equals(serverId) && !a.AlertEnd.HasValue).FirstOrDefault();
        }

        /// <summary>
        /// Same open-row rule applied to WebsiteAlertHistory for one website.
        /// </summary>
        internal static WebsiteAlertHistory? GetAlertHistory(ServerMonitoringEntities context, Alert alert, int websiteId)
        {
            return context.WebsiteAlertHistory.AsNoTracking().ToList().Where(a => a.AlertId.Equals(alert.Id) && a.WebsiteId.Equals(websiteId) && !a.AlertEnd.HasValue).FirstOrDefault();
        }

        /// <summary>
        /// Get the translated message
        /// </summary>
        /// <param name="serverInfo"></param>
        /// <returns></returns>
        internal static string GetBodyMessage(Alert alert, string serverInfo)
        {
            Log.Debug(Messages.GetMessageAlertId + alert.Id.ToString());
            Log.Debug(Messages.GetMessageType + alert.Type.ToString());
            Log.Debug(Messages.GetMessageThreshold + alert.Threshold.ToString());
            Log.Debug(Messages.GetMessageThresholdOrder + alert.ThresholdOrder.ToString());
            string textTrans = string.Empty;
            // The alert's Type is formatted as text and parsed into AlertTypeEnum. A numeric
            // string parses even when no member has that value, and then no case matches and the
            // text stays empty. A null Type formats as "", which makes Enum.Parse throw
            // ArgumentException.
            switch ((AlertTypeEnum)Enum.Parse(typeof(AlertTypeEnum), alert.Type.ToString()!))
            {
                case AlertTypeEnum.ActiveUsers:
                    // ActiveUsers fills the threshold-order placeholder with the translated word.
                    // Because Replace changes every occurrence, the generic threshold-order
                    // replacement below has nothing left to change for this type.
                    var thresholdOrderText = alert.ThresholdOrder ? Lang.Translate(Messages.ResourceFileName, Messages.GreaterThanKey) : Lang.Translate(Messages.ResourceFileName, Messages.LessThanKey);
                    textTrans = Lang.Translate(Messages.ResourceFileName, Messages.GetMessageActiveUsers).Replace(Messages.FieldThresholdOrder, thresholdOrderText);
                    break;
                case AlertTypeEnum.Cpu:
                    textTrans = Lang.Translate(Messages.ResourceFileName, Messages.GetMessageCpu);
                    break;
                case AlertTypeEnum.Memory:
                    textTrans = Lang.Translate(Messages.ResourceFileName, Messages.GetMessageMemory);
                    break;
                case AlertTypeEnum.DiskReadUsage:
                    textTrans = Lang.Translate(Messages.ResourceFileName, Messages.GetMessageDiskReadUsage);
                    break;
                case AlertTypeEnum.DiskWriteUsage:
                    textTrans = Lang.Translate(Messages.ResourceFileName, Messages.GetMessageDiskWriteUsage);
                    break;
                case AlertTypeEnum.DiskUsedSpace:
                    textTrans = Lang.Translate(Messages.ResourceFileName, Messages.GetMessageDiskUsedSpace);
                    break;
                case AlertTypeEnum.NetWorkUsageOut:
                    textTrans = Lang.Translate(Messages.ResourceFileName, Messages.GetMessageNetworkUsageOut);
                    break;
                case AlertTypeEnum.NetWorkUsageIn:
                    textTrans = Lang.Translate(Messages.ResourceFileName, Messages.GetMessageNetworkUsageIn);
                    break;
                case AlertTypeEnum.ServerDownTime:
                    textTrans = Lang.Translate(Messages.ResourceFileName, Messages.GetMessageServerDownTime);
                    break;
                case AlertTypeEnum.WebsiteDownTime:
                    textTrans = Lang.Translate(Messages.ResourceFileName, Messages.GetMessageWebsiteDownTime);
                    break;
                case AlertTypeEnum.WebsiteResponseTime:
                    textTrans = Lang.Translate(Messages.ResourceFileName, Messages.GetMessageWebsiteResponseTime);
                    break;
            }
            Log.Debug(Messages.GetMessageTextTrans + textTrans);
            // One info value fills both the server and the website placeholders. Server callers
            // pass the alias/name text and website callers pass the website name. Then the order
            // text and the threshold value are filled in.
            string textTransProcessed = textTrans.Replace(Messages.FieldServerInfo, serverInfo)
                                    .Replace(Messages.FieldWebsiteInfo, serverInfo)
                                    .Replace(Messages.FieldThresholdOrder, alert.ThresholdOrder ? Messages.GreaterThanText : Messages.LessThanText)
                                    .Replace(Messages.FieldThresholdValue, alert.Threshold.ToString());
            Log.Debug(Messages.GetMessageTextTransProcessed + textTransProcessed);
            return textTransProcessed;
        }

        /// <summary>
        /// Supplies the footer for the solved messages; it is currently empty.
        /// </summary>
        internal static string GetFooterMessage()
        {
            return string.Empty;
        }

        #endregion Auxiliar Methods

        /// <summary>
        /// Website version of the state routine. It has the same three stages, but over
        /// WebsiteAlertWarning and WebsiteAlertHistory, and it keys rows by website id. Both start
        /// and solved Teams posts go to urlTeams. Email sends in this routine are not wrapped in
        /// try/catch.
        /// </summary>
        private static void SendAlertWebSiteNotification(ServerMonitoringEntities context, bool isThresholdCrossed, Alert alert, int websiteId)
        {
            var alertWarning = GetAlertWarning(context, alert, websiteId);
            var alertHistory = GetAlertHistory(context, alert, websiteId);
            bool sendTeamsNotification = bool.Parse(SettingsHelper.GetSettingValue(AppSettingEnum.DllFolder, AppSettingEnum.SendTeamsNotification, false).ToString());
            string urlTeams = SettingsHelper.GetSettingValue(AppSettingEnum.DllFolder, AppSettingEnum.UrlTeams, string.Empty).ToString();
            if (isThresholdCrossed)
            {
                //Send Notification
                if (alertWarning == null && alertHistory == null)
                {
                    //Add warning
                    var warning = new WebsiteAlertWarning
                    {
                        AlertId = alert.Id,
                        FirstWarningDate = DateTime.UtcNow,
                        WebsiteId = websiteId
                    };
                    // First crossed reading for this website alert: the warning is saved with the
                    // current UTC time and the routine returns without firing.
                    context.WebsiteAlertWarning.Add(warning);
                    context.SaveChanges();
                    //No warning, first time passed the threshold
                    return;
                }

                //Check if torelance time reached
                if (alertWarning != null && DateTime.UtcNow - alertWarning.FirstWarningDate > TimeSpan.FromMinutes((double)alert.MinutesBeforeFiring!) && alertHistory == null)
                {
                    // Like the server path, this attaches the detached warning and marks it
                    // Modified so FiringDate is written together with the new history row.
                    alertWarning.FiringDate = DateTime.UtcNow;
                    context.WebsiteAlertWarning.Attach(alertWarning);
                    context.Entry(alertWarning).State = System.Data.Entity.EntityState.Modified;
                    var website = DatabaseService.GetWebsite(websiteId);

                    var history = new WebsiteAlertHistory
                    {
                        AlertBegin = DateTime.UtcNow,
                        AlertId = alert.Id,
                        AlertName = GetAlertTypeTranslated(alert, DatabaseService.GetAlertType((int)alert.Type)),
                        AlertTypeId = alert.Type,
                        WebsiteId = websiteId,
                        WebsiteName = website.Name
                    };
                    context.WebsiteAlertHistory.Add(history);
                    context.SaveChanges();
                    // The translated start text is followed directly by the body, with the website
                    // name in place of the server information.
                    string subject = Lang.Translate(Messages.ResourceFileName, Messages.AlertStarts) + GetBodyMessage(alert, website.Name);

                    if (!string.IsNullOrEmpty(alert.Email) && alert.IsEmailEnabled)
                    {
                        EmailHelper.SendEmailMessage(alert.Email, subject, string.Empty, string.Empty, null);
                    }

                    if (alert.IsSmsEnabled && SettingsHelper.IsSmsConfigured)
                    {
                        TwilioSmsSettings smsSettings = SmsHelper.GetSmsSettings(AppSettingEnum.TwilioSettings);
                        Log.Debug(Messages.SendingSmsTo + smsSettings.RecipientPhoneNumber);
                        try
                        {
                            // Both a false result and an exception from SendSms are only logged.
                            if (!TwilioSms.SendSms(smsSettings, subject ?? string.Empty, out var error))
                            {
                                Log.Error(Messages.ErrorSendingSmsTo + smsSettings.RecipientPhoneNumber + Settings.Default.Space + error);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(Messages.ErrorSendingSmsTo + smsSettings.RecipientPhoneNumber, ex);
                        }
                    }

                    if (sendTeamsNotification && alert.IsTeamsEnabled)
                    {
                        TeamsNotification.PostToTeamsChannelPowerAutomate(urlTeams, Messages.TeamsAlertStarts, subject, string.Empty);
                    }
                }
                // Crossed readings still inside the tolerance time, or with an incident already
                // open, change nothing.
                return;
            }
            else
            {
                if (alertWarning != null)
                {
                    // The warning is passed to SingleDelete before SaveChanges, so the next
                    // crossed reading starts a new tolerance period. The server routine uses
                    // Attach and Remove for the same step.
                    context.WebsiteAlertWarning.SingleDelete(alertWarning);
                    context.SaveChanges();
                }

                //Check if there was an Alert
                if (alertHistory != null)
                {
                    // Closing the open row makes GetAlertHistory skip it, so the next incident
                    // creates a new history row.
                    alertHistory.AlertEnd = DateTime.UtcNow;
                    context.WebsiteAlertHistory.Attach(alertHistory);
                    context.Entry(alertHistory).State = System.Data.Entity.EntityState.Modified;
                    context.SaveChanges();
                    //Send email
                    var website = DatabaseService.GetWebsite(websiteId);
                    // Unlike the server routine, no space is added between the solved text and the
                    // body.
                    string subject = Lang.Translate(Messages.ResourceFileName, Messages.AlertHasBeenSolved) + GetBodyMessage(alert, website.Name);
                    string footerMessageHtml = GetFooterMessage();
                    if (!string.IsNullOrEmpty(alert.Email) && alert.IsEmailEnabled)
                    {
                        EmailHelper.SendEmailMessage(alert.Email, subject, footerMessageHtml, string.Empty, null);
                    }

                    if (alert.IsSmsEnabled && SettingsHelper.IsSmsConfigured)
                    {
                        TwilioSmsSettings smsSettings = SmsHelper.GetSmsSettings(AppSettingEnum.TwilioSettings);
                        Log.Debug(Messages.SendingSmsTo + smsSettings.RecipientPhoneNumber);
                        try
                        {
                            // The SMS carries only the subject here. The footer goes to email
                            // alone.
                            if (!TwilioSms.SendSms(smsSettings, subject ?? string.Empty, out var error))
                            {
                                Log.Error(Messages.ErrorSendingSmsTo + smsSettings.RecipientPhoneNumber + Settings.Default.Space + error);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(Messages.ErrorSendingSmsTo + smsSettings.RecipientPhoneNumber, ex);
                        }
                    }

                    if (sendTeamsNotification && alert.IsTeamsEnabled)
                    {
                        TeamsNotification.PostToTeamsChannelPowerAutomate(urlTeams, Messages.TeamsAlertSolved, subject, string.Empty);
                    }
                }
            }
        }

        #endregion Methods
    }
}
