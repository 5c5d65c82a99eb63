/*
 * Sends SMS messages through Twilio and saves and loads the Twilio settings. SendSms checks the
 * account ID, auth token and both phone numbers in that order. It then initializes the Twilio
 * client and creates the message, and reports any failure through failureReason instead of an
 * exception. SaveSettings encrypts the credentials with a caller-supplied key and writes them
 * under a named mutex. LoadSettings reads them back and decrypts them with the same key, falling
 * back to default settings if anything fails. TestConnection sends one unauthenticated GET request
 * and accepts only HTTP 200.
 */
using System;
using System.Net;
using System.Threading;
using log4net;
using Twilio;
using Twilio.Clients;
using Twilio.Exceptions;
using Twilio.Http;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;
using 록;

// https://www.twilio.com/docs/usage/tutorials/how-to-use-your-free-trial-account
// https://www.twilio.com/docs/libraries/csharp?filter-sdk=sms

// ReSharper disable CommentTypo

namespace ServerMonitoring.Common
{
    /// <summary>This class sends an SMS message.</summary>
    internal static class TwilioSms
    {
        /// <summary>Program logging.</summary>
        private static readonly ILog Log;

        /// <summary>
        ///  Registry subkey for storing the privacy encryption key.
        ///  It is encrypted in Base64 encoded string.
        /// </summary>
        internal const string RegistrySubkey = "4FA946C9-0C83-45B2-ABCD-AE3949B1B9EB";

        /// <summary>
        /// Runs once, before the first use of any member of the class, so Log is assigned before
        /// any method can write to it.
        /// </summary>
        static TwilioSms()
        {
            Log = LogManager.GetLogger(b.z.롿뢜());
            롣.록();
        }

        /// <summary>
        ///  Send an SMS message.
        ///  You can test sending an SMS message here: 
        ///  https://console.twilio.com/us1/monitor/logs/sms?frameUrl=%2Fconsole%2Fsms%2Flogs%3Fx-target-region%3Dus1
        /// </summary>
        /// <param name="settings">SMS settings to use</param>
        /// <param name="messageBody">SMS message body</param>
        /// <param name="failureReason">Validation or send failure reason message</param>
        /// <returns>True if SMS sent or sending is not configured and false if there was an error</returns>
        internal static bool SendSms(TwilioSmsSettings settings, string messageBody, out string failureReason)
        {
            // A null settings object or an empty body throws instead of returning false.
            // failureReason is left unassigned in those cases, which C# allows because the method
            // exits by exception.
            if (settings == null)
            {
                throw new ArgumentException(b.z.롿뢋());
            }

            if (string.IsNullOrEmpty(messageBody))
            {
                throw new ArgumentException(b.z.롿뢖());
            }

            failureReason = b.z.뢭();
            MessageResource message;
            // https://www.twilio.com/docs/usage/secure-credentials
            try
            {
                // The first check that fails sets failureReason, appending the rejected value, and
                // returns false. Nothing has been sent to Twilio by then. For example, a bad auth
                // token stops here even when the phone numbers are also invalid.
                if (!settings.IsValidAccountId)
                {
                    failureReason = b.z.롿로() + settings.AccountId;
                    return false;
                }
                if (!settings.IsValidAuthToken)
                {
                    failureReason = b.z.롿롶() + settings.AuthToken;
                    return false;
                }
                if (!settings.IsValidTwilioPhoneNumber)
                {
                    failureReason = b.z.롿뢵() + settings.TwilioPhoneNumber + b.z.롿롛();
                    return false;
                }
                if (!settings.IsValidRecipientPhoneNumber)
                {
                    failureReason = b.z.롿롨() + settings.RecipientPhoneNumber + b.z.롿롛();
                    return false;
                }

                // TwilioClient.Init sets process-wide credentials. MessageResource.Create then
                // uses them, and the ApiException handler below reads the same global client.
                TwilioClient.Init(settings.AccountId, settings.AuthToken);
                PhoneNumber fromNumber = new PhoneNumber(settings.TwilioPhoneNumber);
                // Passing pathAccountSid as null makes the library use the account given to Init.
                // The sender is given directly, with no messaging service.
                message = MessageResource.Create(new PhoneNumber(settings.RecipientPhoneNumber), pathAccountSid: null, from: fromNumber, messagingServiceSid: null, body: messageBody);

                Log.Debug(b.z.롿뢲() + settings.RecipientPhoneNumber + b.z.롿롓() + message.Sid);
            }
            catch (ApiException e)
            {
                Log.Error(b.z.롿뢦() + settings.RecipientPhoneNumber, e);
                // Reads the status code of the last response held by the shared Twilio client,
                // which is the failed create request when no other thread has used the client
                // since.
                HttpStatusCode statusCode = TwilioClient.GetRestClient().HttpClient.LastResponse.StatusCode;
                Log.Error(b.z.롿뢛() + statusCode.ToString());
                // Builds failureReason from the API error's message, its Twilio error code and its
                // MoreInfo field.
                failureReason = $"{e.Message}{b.z.롿롮()}{e.Code}{b.z.롿롵()}{e.MoreInfo}";
                return false;
            }
            catch (Exception e)
            {
                // Any other failure, such as a network error, returns false with the exception's
                // own message as the reason.
                Log.Error(b.z.롿뢦() + settings.RecipientPhoneNumber, e);
                failureReason = e.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        ///  Save SMS configuration settings.
        /// </summary>
        /// <param name="settings">SMS settings to save.</param>
        /// <param name="encryptionKey">Encryption key to use when saving SMS settings.</param>
        internal static void SaveSettings(TwilioSmsSettings settings, string encryptionKey)
        {
            // Returns without saving or logging when settings is null or the key is empty.
            if (settings == null || string.IsNullOrEmpty(encryptionKey))
            {
                return;
            }

            // The named mutex serializes writes among all code that opens a mutex with the same
            // name, including other processes on the machine. If it is not acquired within 30
            // seconds, the save is skipped and only an error is logged.
            using (Mutex mutex = new Mutex(false, b.z.롿뢚()))
            {
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        SettingsFile config = SettingsFile.Load();
                        // The enabled flag is stored as one of two values. LoadSettings compares
                        // against the first of them, so any other stored value reads back as
                        // disabled.
                        config.Data[b.z.롿뢩()][b.z.롿뢮()] = settings.IsEnabled ? b.z.롿롪() : b.z.롿뢒();
                        // Empty credentials are stored as the same default value without
                        // encryption. Any other credential is encrypted with encryptionKey, so
                        // LoadSettings must be given the same key to read it back.
                        config.Data[b.z.롿뢩()][b.z.롿뢯()] = string.IsNullOrEmpty(settings.AccountId) ? b.z.뢭() : StringCipher.Encrypt(settings.AccountId, encryptionKey);
                        config.Data[b.z.롿뢩()][b.z.롿롧()] = string.IsNullOrEmpty(settings.AuthToken) ? b.z.뢭() : StringCipher.Encrypt(settings.AuthToken, encryptionKey);
                        config.Data[b.z.롿뢩()][b.z.롿롫()] = settings.TwilioPhoneNumber;
                        config.Data[b.z.롿뢩()][b.z.롿롌()] = settings.RecipientPhoneNumber;
                        config.Save();
                    }
                    catch (Exception e)
                    {
                        Log.Error(b.z.롿롟(), e);
                    }
                    finally
                    {
                        // Reached only after WaitOne succeeded, and placed in finally, so the
                        // mutex is released even when Load or Save throws.
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    Log.Error(b.z.롿롐());
                }
            }
        }

        /// <summary>
        ///  Load SMS configuration settings.
        /// </summary>
        /// <param name="encryptionKey">Encryption key used when loading Twilio SMS settings.</param>
        /// <returns>Twilio SMS settings</returns>
        internal static TwilioSmsSettings LoadSettings(string encryptionKey)
        {
            // An empty key throws ArgumentException instead of returning defaults.
            if (string.IsNullOrEmpty(encryptionKey))
            {
                throw new ArgumentException(b.z.롿뢹());
            }

            // SettingsFile.Load runs outside the try block, so its exceptions reach the caller.
            // Failures while reading keys or decrypting are caught below and produce default
            // settings.
            SettingsFile config = SettingsFile.Load();
            try
            {
                bool isEnabled = b.z.롿롪().Equals(config.Data[b.z.롿뢩()][b.z.롿뢮()]);
                string twilioPhoneNumber = config.Data[b.z.롿뢩()][b.z.롿롫()] ?? b.z.뢭();
                string recipientPhoneNumber = config.Data[b.z.롿뢩()][b.z.롿롌()] ?? b.z.뢭();
                string accountId = b.z.뢭();
                string encryptedAccountId = config.Data[b.z.롿뢩()][b.z.롿뢯()];
                // An empty stored value skips decryption and leaves the credential at its default.
                if (!string.IsNullOrEmpty(encryptedAccountId))
                {
                    accountId = StringCipher.Decrypt(encryptedAccountId, encryptionKey);
                }
                string authToken = b.z.뢭();
                string encryptedAuthToken = config.Data[b.z.롿뢩()][b.z.롿롧()];
                if (!string.IsNullOrEmpty(encryptedAuthToken))
                {
                    authToken = StringCipher.Decrypt(encryptedAuthToken, encryptionKey);
                }

                // The five-argument constructor removes one substring from every value and
                // lowercases the auth token, so the values it returns can differ from the stored
                // text.
                return new TwilioSmsSettings(isEnabled, accountId, authToken, twilioPhoneNumber, recipientPhoneNumber);
            }
            catch (Exception e)
            {
                Log.Error(b.z.롿뢸());
                Log.Error(e);
                // Continue and return default settings if there are any problems.
            }

            // Default settings: disabled, with every credential and phone number set to the same
            // default value.
            return new TwilioSmsSettings();
        }

        /// <summary>
        ///  Test connectivity to Twilio.
        /// </summary>
        /// <param name="failureReason">Error if connection failed.</param>
        /// <returns>True if able to connect to Twilio.</returns>
        internal static bool TestConnection(out string failureReason)
        {
            failureReason = b.z.뢭();
            SystemNetHttpClient client = new SystemNetHttpClient();
            // A GET request sent through the Twilio library's own HTTP client without credentials,
            // so it tests reachability only.
            Request request = new Request(HttpMethod.Get, b.z.롿뢧());
            Response response = null;
            try
            {
                response = client.MakeRequest(request);
            }
            catch (Exception e)
            {
                Log.Error(b.z.롿뢘(), e);
                failureReason = e.Message;
                return false;
            }

            // Only 200 OK counts as success. With a null response the null-conditional yields
            // null, so the logged reason is just the prefix with no status.
            if (response?.StatusCode == HttpStatusCode.OK)
            {
                Log.Debug(b.z.롿뢎());
                return true;
            }

            // Log failures.
            Log.Error(b.z.롿뢘());
            Log.Error(b.z.롿롇() + response?.StatusCode);

            failureReason = b.z.롿롇() + response?.StatusCode;
            return false;
        }
    }
}
