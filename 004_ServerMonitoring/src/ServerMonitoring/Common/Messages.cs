/*
 * Holds only string constants and no logic. Each translation key's value equals its own name
 * through nameof, so the key text in the translation file must match the constant's name exactly.
 */
namespace ServerMonitoring.Common
{
    /// <summary>
    /// Texts of the alert notifications: log texts, the keys of the translation file, and the
    /// placeholder tokens that its templates carry.
    /// </summary>
    internal static class Messages
    {
        /// <summary>
        /// By Lang's naming rule, this is the file Translations/AlertNotification.json under the
        /// install folder.
        /// </summary>
        internal const string ResourceFileName = "AlertNotification";

        // Translation keys
        internal const string AlertStarts = nameof(AlertStarts);
        internal const string AlertHasBeenSolved = nameof(AlertHasBeenSolved);
        internal const string AlertName = nameof(AlertName);
        /// <summary>
        /// GreaterThanKey and LessThanKey are translation keys for the comparison words, while
        /// GreaterThan and LessThan below are fixed English texts.
        /// </summary>
        internal const string GreaterThanKey = nameof(GreaterThanKey);
        internal const string LessThanKey = nameof(LessThanKey);
        internal const string GetMessageActiveUsers = nameof(GetMessageActiveUsers);
        internal const string GetMessageCpu = nameof(GetMessageCpu);
        internal const string GetMessageMemory = nameof(GetMessageMemory);
        internal const string GetMessageDiskReadUsage = nameof(GetMessageDiskReadUsage);
        internal const string GetMessageDiskWriteUsage = nameof(GetMessageDiskWriteUsage);
        internal const string GetMessageDiskUsedSpace = nameof(GetMessageDiskUsedSpace);
        internal const string GetMessageNetworkUsageOut = nameof(GetMessageNetworkUsageOut);
        internal const string GetMessageNetworkUsageIn = nameof(GetMessageNetworkUsageIn);
        internal const string GetMessageServerDownTime = nameof(GetMessageServerDownTime);
        internal const string GetMessageWebsiteDownTime = nameof(GetMessageWebsiteDownTime);
        internal const string GetMessageWebsiteResponseTime = nameof(GetMessageWebsiteResponseTime);

        // Placeholder tokens of the templates
        internal const string FieldAlertType = "[AlertType]";
        /// <summary>
        /// The square brackets are part of each token's value.
        /// </summary>
        internal const string FieldThresholdOrder = "[ThresholdOrder]";
        internal const string FieldThreshold = "[Threshold]";
        internal const string FieldTypeUnit = "[TypeUnit]";
        internal const string FieldFiring = "[Firing]";
        internal const string FieldServerInfo = "[ServerInfo]";
        internal const string FieldWebsiteInfo = "[WebsiteInfo]";
        internal const string FieldThresholdValue = "[ThresholdValue]";

        // Comparison words
        internal const string GreaterThan = "greater than";
        internal const string LessThan = "less than";
        internal const string GreaterThanText = "above";
        internal const string LessThanText = "below";

        // Teams titles
        internal const string TeamsAlertStarts = "Server Monitoring alert";
        /// <summary>
        /// Plain English titles, not translation keys, unlike the keys above.
        /// </summary>
        internal const string TeamsAlertSolved = "Server Monitoring alert solved";

        // Log texts
        internal const string TimeBeforeFiring = "Minutes before firing: ";
        /// <summary>
        /// Composite format strings: {0} takes the first argument and {1} the second, in the order
        /// the sentence reads.
        /// </summary>
        internal const string FiringAlert = "Firing alert {0} of type {1}";
        internal const string AlertResolved = "Alert {0} of type {1} resolved";
        /// <summary>
        /// These prefixes end with a space, so a recipient can be appended directly.
        /// </summary>
        internal const string SendingEmailTo = "Sending email to ";
        internal const string ErrorSendingEmailTo = "Error sending email to ";
        internal const string SendingSmsTo = "Sending SMS to ";
        internal const string ErrorSendingSmsTo = "Error sending SMS to ";
        /// <summary>
        /// Like the prefixes above, each label ends in a space for the value that follows.
        /// </summary>
        internal const string GetMessageAlertId = "Alert id: ";
        internal const string GetMessageType = "Alert type: ";
        internal const string GetMessageThreshold = "Threshold: ";
        internal const string GetMessageThresholdOrder = "Threshold order: ";
        internal const string GetMessageTextTrans = "Translated text: ";
        internal const string GetMessageTextTransProcessed = "Processed text: ";
    }
}
