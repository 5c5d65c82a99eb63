/*
 * Defines the JSON payload shapes that TeamsNotification serializes with Newtonsoft.Json and posts
 * to Teams. TeamsMessage, Attachments, Content and TextBlock nest to form an adaptive card, with
 * Content.Body holding the TextBlock lines. TeamsMessageDeprecated and Sections form the older
 * webhook payload. JsonProperty attributes fix most of the JSON key names. Properties without one
 * are written under their C# names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ServerMonitoring.Common
{
    public class TextBlock
    {
        /// <summary>
        /// Only Type has a JsonProperty attribute in this class, so the other properties are
        /// written under their C# names, for example "Text", "Wrap", "MaxLines" and "Size".
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type
        {
            get => type;
            set => type = value;
        }

        private string type = b.z.롿롚();

        public string Text
        {
            get => text;
            set => text = value;
        }
        private string text;

        public bool Wrap
        {
            get => wrap;
            set => wrap = value;
        }
        /// <summary>
        /// Starts as true, so every block wraps unless a caller turns it off.
        /// </summary>
        private bool wrap = true;

        public int? MaxLines
        {
            get => maxLines;
            set => maxLines = value;
        }
        /// <summary>
        /// Stays null unless it is set, and Newtonsoft's default settings still write null values,
        /// so the key appears as null.
        /// </summary>
        private int? maxLines;

        public string Size
        {
            get => size;
            set => size = value;
        }

        /// <summary>
        /// This initial value is kept by the subtitle block in TeamsNotification, while the title
        /// block replaces it.
        /// </summary>
        private string size = b.z.롿롎();
    }

    public class TeamsMessage
    {
        [JsonProperty(PropertyName = "type")]
        public string Type
        {
            get => type;
            set => type = value;
        }
        private string type;

        [JsonProperty(PropertyName = "attachments")]
        public List<Attachments> Attachments
        {
            get => attachments;
            set => attachments = value;
        }
        private List<Attachments> attachments;
    }

    public class Attachments
    {
        [JsonProperty(PropertyName = "contentType")]
        public string ContentType
        {
            get => contentType;
            set => contentType = value;
        }
        private string contentType;

        [JsonProperty(PropertyName = "contentUrl")]
        public string ContentUrl
        {
            get => contentUrl;
            set => contentUrl = value;
        }
        private string contentUrl;

        [JsonProperty(PropertyName = "content")]
        public Content Content
        {
            get => content;
            set => content = value;
        }
        private Content content;
    }

    public class Content
    {
        /// <summary>
        /// The JSON key starts with a dollar sign, so the C# name Schema is mapped to "$schema"
        /// explicitly.
        /// </summary>
        [JsonProperty(PropertyName = "$schema")]
        public string Schema
        {
            get => schema;
            set => schema = value;
        }
        private string schema;

        [JsonProperty(PropertyName = "type")]
        public string Type
        {
            get => type;
            set => type = value;
        }
        private string type;

        [JsonProperty(PropertyName = "version")]
        public string Version
        {
            get => version;
            set => version = value;
        }
        private string version;

        /// <summary>
        /// Holds TextBlock items, not instances of the Body class below. The list order is the
        /// order in which the blocks are serialized.
        /// </summary>
        [JsonProperty(PropertyName = "body")]
        public List<TextBlock> Body
        {
            get => body;
            set => body = value;
        }
        private List<TextBlock> body;
    }

    public class Body
    {
        [JsonProperty(PropertyName = "type")]
        public string Type
        {
            get => type;
            set => type = value;
        }
        private string type;

        [JsonProperty(PropertyName = "messageBody")]
        public string MessageBody
        {
            get => messageBody;
            set => messageBody = value;
        }
        private string messageBody;

        [JsonProperty(PropertyName = "text")]
        public string Text
        {
            get => text;
            set => text = value;
        }
        private string text;
    }

    //  =================================
    //  Below is for older webhook usage.
    //  =================================

    public class TeamsMessageDeprecated
    {
        /// <summary>
        /// TeamsNotification's webhook path fills Type, ThemeColor and Summary, then attaches
        /// exactly one Sections entry.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type
        {
            get => type;
            set => type = value;
        }
        private string type;

        [JsonProperty(PropertyName = "themeColor")]
        public string ThemeColor
        {
            get => themeColor;
            set => themeColor = value;
        }
        private string themeColor;

        [JsonProperty(PropertyName = "summary")]
        public string Summary
        {
            get => summary;
            set => summary = value;
        }
        private string summary;

        /// <summary>
        /// An array rather than a list, and the webhook path always supplies a one-element array.
        /// </summary>
        [JsonProperty(PropertyName = "sections")]
        public Sections[] Sections
        {
            get => sections;
            set => sections = value;
        }
        private Sections[] sections;
    }

    public class Sections
    {
        [JsonProperty(PropertyName = "activityTitle")]
        public string ActivityTitle
        {
            get => activityTitle;
            set => activityTitle = value;
        }
        private string activityTitle;

        [JsonProperty(PropertyName = "activitySubtitle")]
        public string ActivitySubtitle
        {
            get => activitySubtitle;
            set => activitySubtitle = value;
        }
        private string activitySubtitle;

        [JsonProperty(PropertyName = "activityImage")]
        public string ActivityImage
        {
            get => activityImage;
            set => activityImage = value;
        }
        private string activityImage;

        [JsonProperty(PropertyName = "markdown")]
        public bool Markdown
        {
            get => markdown;
            set => markdown = value;
        }
        /// <summary>
        /// The webhook path sets this to true for its section.
        /// </summary>
        private bool markdown;
    }
}
