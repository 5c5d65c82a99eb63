/*
 * Posts a title and subtitle to a Teams channel. PostToTeamsChannel reads two configured URLs and
 * hands the message to the Power Automate sender or the webhook sender, whichever is configured,
 * with the Power Automate URL taking precedence. Each sender builds the payload types from
 * Teams.cs and serializes them to JSON. It then posts the JSON over a new HttpClient and blocks on
 * the result. A sender returns true only for a success status code, and logs the status code and
 * reason phrase otherwise.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace ServerMonitoring.Common
{
    /// <summary>Microsoft teams notifications.</summary>
    internal static class TeamsNotification
    {
        /// <summary>Program logging.</summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(b.z.롿롘());

        /// <summary>Send a teams notification.</summary>
        /// <param name="title">Title to send</param>
        /// <param name="subtitle">Subtitle to send</param>
        /// <param name="imageUrl">URL to thumbnail image</param>
        /// <param name="themeColor">Theme color, such as 0076D7</param>
        /// <returns>True if the notification was posted.</returns>
        internal static bool PostToTeamsChannel(string title, string subtitle, string imageUrl, string themeColor = "0076D7")
        {
            // Both settings are read before the try block, so an exception thrown by
            // SettingsHelper reaches the caller instead of being logged and turned into false.
            string powerAutomateUrl = SettingsHelper.GetSettingValue(b.z.뢇(), b.z.롿롽(), b.z.뢭()).ToString();
            string webhookUrl = SettingsHelper.GetSettingValue(b.z.뢇(), b.z.롿뢁(), b.z.뢭()).ToString();
            try
            {
                // A URL made only of whitespace counts as unset. When both URLs are set, only the
                // Power Automate URL is used and the webhook is never called.
                if (!string.IsNullOrWhiteSpace(powerAutomateUrl))
                {
                    return PostToTeamsChannelPowerAutomate(powerAutomateUrl, title, subtitle, imageUrl, themeColor);
                }
                else if (!string.IsNullOrWhiteSpace(webhookUrl))
                {
                    return PostToTeamsChannelWebhook(webhookUrl, title, subtitle, imageUrl, themeColor);
                }
                else
                {
                    // Neither URL is configured, so nothing is sent.
                    Log.Error(b.z.롿뢳());
                    return false;
                }
            }
            catch (Exception e)
            {
                // Exceptions from building or posting the message end up here. For example, a
                // network failure surfaces through .Result as an AggregateException. The title is
                // logged so the failed notification can be identified.
                Log.Error(b.z.롿뢙() + title + b.z.롿뢝(), e);
                return false;
            }
        }

        /// <summary>Post a message into a teams channel.</summary>
        /// <param name="webhookUri">Webhook URI</param>
        /// <param name="title">Title to send</param>
        /// <param name="subtitle">Subtitle to send</param>
        /// <param name="imageUrl">URL to thumbnail image</param>
        /// <param name="themeColor">Theme color, such as 0076D7</param>
        /// <returns>True if the message was posted.</returns>
        [Obsolete("Usage of webhooks is deprecated. Rather use PostToTeamsChannel function, which uses Power Automate")]
        internal static bool PostToTeamsChannelWebhook(string webhookUri, string title, string subtitle, string imageUrl, string themeColor = "0076D7")
        {
            bool success = false;

            // A whitespace-only URI returns false without sending anything. The URI must not be
            // null, because Trim is called on it.
            if (webhookUri.Trim().Length > 0)
            {
                // A fresh client is created for each call and disposed once the response has been
                // read.
                using (HttpClient client = new HttpClient())
                {
                    TeamsMessageDeprecated message = new TeamsMessageDeprecated()
                    {
                        Type = b.z.롿롊(),
                        ThemeColor = themeColor,
                        Summary = b.z.롿뢆()
                    };

                    Sections section = new Sections()
                    {
                        ActivityTitle = title,
                        ActivitySubtitle = subtitle,
                        ActivityImage = imageUrl,
                        Markdown = true,
                    };
                    message.Sections = new[] { section };

                    string json = JsonConvert.SerializeObject(message);

                    // .Result blocks the calling thread until the POST completes. Any failure is
                    // rethrown as an AggregateException, which PostToTeamsChannel catches.
                    var response = client.PostAsync(webhookUri, new StringContent(json, Encoding.UTF8, b.z.롿뢌())).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        success = true;
                    }
                    else
                    {
                        // A non-success status is logged with its numeric code and reason phrase,
                        // and success stays false.
                        Log.Error(string.Format(b.z.롿롼(), (int)response.StatusCode, response.ReasonPhrase));
                    }
                }
            }
            return success;
        }

        internal static bool PostToTeamsChannelPowerAutomate(string flowUri, string title, string subtitle, string imageUrl, string themeColor = "0076D7")
        {
            bool success = false;

            if (flowUri.Trim().Length > 0)
            {
                using (HttpClient client = new HttpClient())
                {
                    // https://adaptivecards.io/designer/
                    TextBlock titleBlock = new TextBlock() { 
                        Text = title,
                        Size = b.z.롿롞()
                    };

                    // Only Text is set, so this block keeps TextBlock's initial type, size and
                    // wrapping.
                    TextBlock subtitleBlock = new TextBlock() { 
                        Text = subtitle
                    };

                    Content content = new Content()
                    {
                        Type = b.z.롿뢊(),
                        Schema = b.z.롿롱(),
                        Version = b.z.롿롯(),
                        Body = new List<TextBlock>() { titleBlock, subtitleBlock }
                    };

                    Attachments attachment = new Attachments() { 
                        ContentType = b.z.롿뢣(),
                        Content = content 
                    };

                    TeamsMessage teamsMessage = new TeamsMessage()
                    {
                        Type = b.z.롿론(),
                        Attachments = new List<Attachments>() { attachment }
                    };

                    // The request body is the serialized Content object, which holds the schema,
                    // type, version and both text blocks.
                    string json = JsonConvert.SerializeObject(content);

                    // The Accept header uses the same media type as the request body.
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(b.z.롿뢌()));

                    var response = client.PostAsync(flowUri, new StringContent(json, Encoding.UTF8, b.z.롿뢌())).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        success = true;
                    }
                    else
                    {
                        Log.Error(string.Format(b.z.롿뢗(), (int)response.StatusCode, response.ReasonPhrase));
                    }
                }
            }
            return success;
        }
    }
}
