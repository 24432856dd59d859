/*
 * Represents one Telegram chat as a communication channel: its ID is the chat target for every
 * send, and a stored language picks the culture. Each send builds a fresh Telegram client from the
 * calling bot's API key, so the channel holds no credentials of its own. Template sends fetch a
 * localized resource string, fill it through the template parser with a model instance, then send
 * it as formatted or plain text.
 */
using CALRIBEX.LANVARO.Api.Telegram.Client;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Template;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace CALRIBEX.LANVARO.Model.Communication
{
    public class TelegramCommunicationChannel : ICommunicationChannel
    {
        /// <summary>
        /// Returns null when no stored channel owner has this channel ID; SingleOrDefault throws if
        /// more than one matches.
        /// </summary>
        public static ITelegramChannel Get(string id)
        {
            return (from i in EntityStore.Query<ITelegramChannel>()
                where i.Channel.ID == id
                select i).SingleOrDefault();
        }

        [PersistedState]
        public virtual string ID { get; set; }

        /// <summary>
        /// Falls back to the application culture when no language is stored, or when the stored
        /// name is not a valid culture and the CultureInfo constructor throws into the catch.
        /// </summary>
        public virtual CultureInfo GetCulture()
        {
            if (string.IsNullOrEmpty(PreferredLanguage))
            {
                return Application.Current.Culture;
            }
            try
            {
                return new CultureInfo(PreferredLanguage);
            }
            catch
            {
                return Application.Current.Culture;
            }
        }

        [PersistedState]
        public virtual string PreferredLanguage { get; set; }

        public virtual void ReplyTo(Bot bot, string messageId, string text)
        {
            TelegramClient telegramClient = new TelegramClient(bot.ApiKey);
            telegramClient.ReplyTo(ID, messageId, text);
        }

        public virtual void SendFile(Bot bot, byte[] file, string fileName)
        {
            TelegramClient telegramClient = new TelegramClient(bot.ApiKey);
            telegramClient.SendDocument(ID, file, fileName);
        }

        public virtual void SendFormattedText(Bot bot, string text)
        {
            TelegramClient telegramClient = new TelegramClient(bot.ApiKey);
            telegramClient.SendFormattedText(ID, text);
        }

        /// <summary>
        /// The composite format is filled before sending, so "{0} of {1}" with values 3 and 5 sends
        /// "3 of 5"; a placeholder index with no matching value makes string.Format throw.
        /// </summary>
        public virtual void SendFormattedText(Bot bot, string format, params object[] values)
        {
            TelegramClient telegramClient = new TelegramClient(bot.ApiKey);
            telegramClient.SendFormattedText(ID, string.Format(format, values));
        }

        public virtual void SendText(Bot bot, string text)
        {
            TelegramClient telegramClient = new TelegramClient(bot.ApiKey);
            telegramClient.SendText(ID, text);
        }

        public virtual void SendText(Bot bot, string format, params object[] values)
        {
            TelegramClient telegramClient = new TelegramClient(bot.ApiKey);
            telegramClient.SendText(ID, string.Format(format, values));
        }

        /// <summary>
        /// Looks the template up by key for the given culture; a missing or empty resource sends
        /// nothing.
        /// </summary>
        public virtual void SendFormattedTemplate(Bot bot, CultureInfo culture, ResourceManager resourceManager, string key, object instance)
        {
            string template = resourceManager.GetString(key, culture);
            if (!string.IsNullOrEmpty(template))
            {
                SendFormattedTemplate(bot, template, instance);
            }
        }

        /// <summary>
        /// Empty text is skipped; otherwise placeholders are resolved against instance and the
        /// result goes out as formatted text.
        /// </summary>
        public virtual void SendFormattedTemplate(Bot bot, string text, object instance)
        {
            if (!string.IsNullOrEmpty(text))
            {
                text = TemplateParser.Parse(text, instance);
                TelegramClient telegramClient = new TelegramClient(bot.ApiKey);
                telegramClient.SendFormattedText(ID, text);
            }
        }

        /// <summary>
        /// Same lookup as the formatted variant, but the parsed result is sent as plain text.
        /// </summary>
        public virtual void SendTemplate(Bot bot, CultureInfo culture, ResourceManager resourceManager, string key, object instance)
        {
            string template = resourceManager.GetString(key, culture);
            if (!string.IsNullOrEmpty(template))
            {
                SendTemplate(bot, template, instance);
            }
        }

        public virtual void SendTemplate(Bot bot, string text, object instance)
        {
            if (!string.IsNullOrEmpty(text))
            {
                text = TemplateParser.Parse(text, instance);
                TelegramClient telegramClient = new TelegramClient(bot.ApiKey);
                telegramClient.SendText(ID, text);
            }
        }
    }
}
