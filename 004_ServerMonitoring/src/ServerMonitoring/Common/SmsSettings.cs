using System.Text.RegularExpressions;

namespace ServerMonitoring.Common
{
    /// <summary>Settings of one SMS provider.</summary>
    internal abstract class SmsSettings
    {
        internal bool IsEnabled { get; set; }

        internal abstract string SmsProviderName { get; }

        /// <summary>True for a phone number in international form: '+', then 7 to 15 digits.</summary>
        internal static bool IsValidPhoneNumber(string phoneNumber)
        {
            return !string.IsNullOrEmpty(phoneNumber) && Regex.IsMatch(phoneNumber, @"^\+[1-9][0-9]{6,14}$");
        }
    }
}
