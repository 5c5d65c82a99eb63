using System;
using System.Text.RegularExpressions;

// ReSharper disable CommentTypo

namespace ServerMonitoring.Common
{
    /// <summary>Twilio SMS settings.</summary>
    internal class TwilioSmsSettings : SmsSettings
    {
        /// <summary>
        ///  AccountId for Twilio. You can copy this from here:
        ///  https://console.twilio.com/
        /// </summary>
        internal string AccountId
        {
            // Plain pass-through property. The constructor that takes values strips characters
            // before they reach this setter; direct assignment does not.
            get => accountId;
            set => accountId = value;
        }

        private string accountId;

        /// <summary>
        ///  AuthToken for Twilio, which assures that we got access to Twilio API.
        ///  You can copy this from here: https://console.twilio.com/
        /// </summary>
        internal string AuthToken
        {
            get => authToken;
            set => authToken = value;
        }
        private string authToken;

        /// <summary>
        ///  This is the phone number that Twilio makes a call from.
        ///  You can get this number here: https://console.twilio.com/us1/develop/phone-numbers/manage/active
        ///  Use the Twilio provided phone number that is listed in the Number column.
        /// </summary>
        internal string TwilioPhoneNumber
        {
            get => twilioPhoneNumber;
            set => twilioPhoneNumber = value;
        }
        private string twilioPhoneNumber;

        /// <summary>
        ///  This is the phone number that receives the SMS message. In the trial period, all SMS messages received to 
        ///  recipient must be verified by Twilio first. 
        ///  Read How To Verify Your Personal Phone Number To Receive Test Calls or Messages from the Twilio website.
        /// </summary>
        internal string RecipientPhoneNumber
        {
            get => recipientPhoneNumber;
            set => recipientPhoneNumber = value;
        }
        private string recipientPhoneNumber;

        /// <summary>SMS provider name.</summary>
        internal override string SmsProviderName => b.z.롿뢩();

        /// <summary>Check account ID.</summary>
        internal bool IsValidAccountId
        {
            get
            {
                // The pattern comes from b.z. A null or empty id fails before the regex is tried,
                // so IsMatch never sees null.
                Regex pattern = new Regex(b.z.뢬뢤());
                if (string.IsNullOrEmpty(AccountId) || !pattern.IsMatch(AccountId))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>Check auth token.</summary>
        internal bool IsValidAuthToken
        {
            get
            {
                // A new Regex is built on every read. The token is checked in the lowercased form
                // the value constructor stores.
                Regex pattern = new Regex(b.z.뢬롈());
                if (string.IsNullOrEmpty(AuthToken) || !pattern.IsMatch(AuthToken))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>Check phone numbers.</summary>
        internal bool IsValidTwilioPhoneNumber => SmsSettings.IsValidPhoneNumber(TwilioPhoneNumber);
        /// <summary>
        /// Both phone checks go through the base class SmsSettings.IsValidPhoneNumber, so the same
        /// rule covers the sender and the recipient.
        /// </summary>
        internal bool IsValidRecipientPhoneNumber => SmsSettings.IsValidPhoneNumber(RecipientPhoneNumber);

        /// <summary>Initialization.</summary>
        internal TwilioSmsSettings()
        {
            // Default settings are disabled and set every string to b.z.뢭(). LoadSettings returns
            // this shape when it fails.
            IsEnabled = false;
            AccountId = b.z.뢭();
            AuthToken = b.z.뢭();
            TwilioPhoneNumber = b.z.뢭();
            RecipientPhoneNumber = b.z.뢭();
        }

        /// <summary>
        /// Every string argument must be non-null, because Replace throws on a null instance.
        /// LoadSettings substitutes b.z.뢭() for missing phone numbers before it calls this.
        /// </summary>
        internal TwilioSmsSettings(bool IsEnabled, string AccountId, string AuthToken, string TwilioPhoneNumber, string RecipientPhoneNumber)
        {
            this.IsEnabled = IsEnabled;
            this.AccountId = AccountId.Replace(b.z.롪(), b.z.뢭());
            // Only the auth token is lowercased, and that happens after the replace.
            this.AuthToken = AuthToken.Replace(b.z.롪(), b.z.뢭()).ToLowerInvariant();
            this.TwilioPhoneNumber = TwilioPhoneNumber.Replace(b.z.롪(), b.z.뢭());
            this.RecipientPhoneNumber = RecipientPhoneNumber.Replace(b.z.롪(), b.z.뢭());
        }
    }
}
