/*
 * Shapes of a Bot API update as read from JSON; the lowercase snake_case property names mirror the
 * field names, so they bind by name.
 */
namespace CALRIBEX.LANVARO.Api.Telegram.Client.Model
{
    /// <summary>
    /// An update of the Bot API, with only the fields read here.
    /// </summary>
    public class Update
    {
        public int update_id { get; set; }

        /// <summary>
        /// Null when the update carries no message; MessageProcessor gives no answer then.
        /// </summary>
        public Message message { get; set; }
    }

    public class Message
    {
        public int message_id { get; set; }

        public long date { get; set; }

        public string text { get; set; }

        public Chat chat { get; set; }

        public User from { get; set; }
    }

    public class Chat
    {
        /// <summary>
        /// MessageProcessor turns this chat id into the string that identifies a member.
        /// </summary>
        public long id { get; set; }

        public string type { get; set; }
    }

    public class User
    {
        public long id { get; set; }

        public string username { get; set; }

        public string first_name { get; set; }

        public string last_name { get; set; }

        public string language_code { get; set; }
    }
}
