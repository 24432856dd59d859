/*
 * Answers one update for one bot: Read turns the API message into a communication Message, the
 * sender's chat id finds the member, and replies go through the member's channel or a new unsaved
 * one, in resource texts chosen by the channel's culture. An unknown chat is registered only by
 * /start, as a saved member with status New; a known member is answered by status, then by the
 * bot's access check, then by command.
 */
using CALRIBEX.LANVARO.Api.Telegram.Client.Model;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Communication;
using CALRIBEX.LANVARO.Model.Telegram;
using System;
using System.Globalization;
using System.Resources;
using BotResources = CALRIBEX.LANVARO.Meta.Resources.Bot;

namespace CALRIBEX.LANVARO.Api.Telegram
{
    /// <summary>
    /// Answers an update's message by the state of the member that sent it, registering the
    /// chats that start the bot as new members.
    /// </summary>
    public class MessageProcessor
    {
        public virtual void Process(Bot bot, Update update)
        {
            if (update.message == null)
            {
                return;
            }
            Model.Communication.Message message = Read(bot, update.message);
            string language = update.message.from?.language_code;
            BotMember member = BotMember.Get(message.Sender);
            // For an unknown sender the channel carries the sender's language code, so even the
            // not-registered reply can be localized.
            TelegramCommunicationChannel channel = member?.Channel ?? new TelegramCommunicationChannel { ID = message.Sender, PreferredLanguage = language };
            CultureInfo culture = channel.GetCulture();
            ResourceManager resources = BotResources.ResourceManager;
            if (member == null)
            {
                if (message.Command != "start")
                {
                    // Private chats and other chat types get different texts.
                    channel.SendText(bot, resources.GetString(update.message.chat.type == "private" ? nameof(BotResources.AccountNotRegisteredPrivate) : nameof(BotResources.AccountNotRegistered), culture));
                    return;
                }
                member = new BotMember
                {
                    Channel = channel,
                    Username = update.message.from?.username,
                    Name = message.Name,
                    Settings = new BotMemberSettings { Status = BotMemberStatus.New, RegistrationDate = DateTime.UtcNow, RegistrationReceiver = bot }
                };
                // The member is saved before any reply is sent.
                member.Save();
                channel.SendText(bot, resources.GetString(nameof(BotResources.Start), culture), message.Name, bot.PublicName);
                channel.SendText(bot, resources.GetString(nameof(BotResources.RegistrationStatus), culture));
                return;
            }
            // A member without settings counts as New.
            BotMemberStatus status = member.Settings == null ? BotMemberStatus.New : member.Settings.Status;
            if (status == BotMemberStatus.New)
            {
                channel.SendText(bot, resources.GetString(nameof(BotResources.WaitingForApproval), culture));
            }
            else if (status != BotMemberStatus.Approved)
            {
                // The status, for example Declined or Archived, is a format argument of the text.
                channel.SendText(bot, resources.GetString(nameof(BotResources.AccountNotApproved), culture), status);
            }
            else if (!bot.HasAccess(member))
            {
                channel.SendText(bot, resources.GetString(nameof(BotResources.AccountNoAccess), culture), message.Sender);
            }
            else if (message.Command == "start")
            {
                channel.SendText(bot, resources.GetString(nameof(BotResources.Start), culture), message.Name, bot.PublicName);
            }
            else
            {
                // Any other input from an approved member with access, plain text or an unknown
                // command, is answered as a reply to that message.
                channel.ReplyTo(bot, message.ID, resources.GetString(nameof(BotResources.CommandUnknown), culture));
            }
        }

        private static Model.Communication.Message Read(Bot bot, Client.Model.Message source)
        {
            string text = source.text ?? string.Empty;
            string command = null;
            if (text.StartsWith("/"))
            {
                // The command is the text after the slash up to the first space or newline,
                // without an @ suffix: "/start@SomeBot hi" gives "start"; text without a leading
                // slash leaves it null.
                command = text.Substring(1).Split(' ', '\n')[0].Split('@')[0];
            }
            CultureInfo language = null;
            try
            {
                // An unknown language code leaves Language null instead of failing.
                language = string.IsNullOrEmpty(source.from?.language_code) ? null : new CultureInfo(source.from.language_code);
            }
            catch (CultureNotFoundException)
            {
            }
            return new Model.Communication.Message
            {
                ID = source.message_id.ToString(),
                Bot = bot.Name,
                Sender = source.chat.id.ToString(),
                Name = (source.from?.first_name + " " + source.from?.last_name).Trim(),
                Language = language,
                Command = command,
                Text = source.text
            };
        }
    }
}
