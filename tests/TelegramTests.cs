using CALRIBEX.LANVARO.Api.Telegram;
using CALRIBEX.LANVARO.Api.Telegram.Client.Model;
using CALRIBEX.LANVARO.Meta.Workflow;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Communication;
using CALRIBEX.LANVARO.Model.Contacts;
using CALRIBEX.LANVARO.Model.Telegram;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace CALRIBEX.LANVARO.Tests
{
    /// <summary>
    /// The jobs that reach Telegram, through the real client and the Bot API stand-in.
    /// </summary>
    public class TelegramTests : StoreTest
    {
        /// <summary>
        /// Sent returns the messages to every chat, so this keeps one chat's texts, in the order
        /// they were sent.
        /// </summary>
        private static string[] Texts(Bot bot, long chat)
        {
            return (from i in Sent(bot)
                    where (long)i["chat"]["id"] == chat
                    select (string)i["text"]).ToArray();
        }

        [Fact]
        public async Task PollerRegistersANewChatAndMovesTheOffset()
        {
            Bot bot = SaveBot(OperatingMode.Polling);
            int update = (int)Post(bot, 7, "/start")["update_id"];

            await new TelegramMessagePoller().Apply();
            // The second poll must send nothing new, since exactly two texts are expected for the
            // chat.
            await new TelegramMessagePoller().Apply();

            BotMember member = BotMember.Get("7");
            Assert.Equal(BotMemberStatus.New, member.Settings.Status);
            Assert.Same(bot, member.Settings.RegistrationReceiver);
            // The name comes from the sender Post fills in, first and last name with the username
            // in brackets.
            Assert.Equal("Ann Lee (ann)", member.ToString());
            Assert.Equal(update, bot.Settings.Offset);
            Assert.NotNull(bot.Settings.LastPollDateTime);
            Assert.Equal(new[] { Text("Start", "Ann Lee", "Assistant"), Text("RegistrationStatus") }, Texts(bot, 7));
        }

        [Fact]
        public void ProcessorAnswersByTheMembersState()
        {
            Contact contact = new Contact { Name = "Ann" };
            Bot bot = SaveBot(OperatingMode.Polling, contact);
            foreach (BotMemberStatus status in Enum.GetValues<BotMemberStatus>())
            {
                // One member is saved per status, with the status's number as chat ID. None is
                // linked to the bot's contact, unlike member "9", which is approved for it.
                SaveMember(((int)status).ToString(), status);
            }
            SaveMember("9").Approve(contact);
            MessageProcessor processor = new MessageProcessor();
            Action<long, string, string> process = (chat, text, type) => processor.Process(bot, Post(bot, chat, text, type).ToObject<Update>());

            // Chats 5 and 6 have no member. A private chat and a group get different texts, and no
            // member is created for either.
            process(5, "hello", "private");
            process(6, "hello", "group");
            process(0, "/start", "private");
            process(2, "/start", "private");
            process(1, "/start", "private");
            // A command addressed to the bot by name must count as /start.
            process(9, "/start@assistant", "private");
            JObject help = Post(bot, 9, "/help");
            processor.Process(bot, help.ToObject<Update>());

            Assert.Equal(new[] { Text("AccountNotRegisteredPrivate") }, Texts(bot, 5));
            Assert.Equal(new[] { Text("AccountNotRegistered") }, Texts(bot, 6));
            Assert.Null(BotMember.Get("5"));
            Assert.Null(BotMember.Get("6"));
            Assert.Equal(new[] { Text("WaitingForApproval") }, Texts(bot, 0));
            Assert.Equal(new[] { Text("AccountNotApproved", "Declined") }, Texts(bot, 2));
            Assert.Equal(new[] { Text("AccountNoAccess", 1) }, Texts(bot, 1));
            Assert.Equal(new[] { Text("Start", "Ann Lee", "Assistant"), Text("CommandUnknown") }, Texts(bot, 9));
            Assert.Equal((string)help["message"]["message_id"], (string)Sent(bot).Last()["reply_to_message_id"]);
        }

        [Fact]
        public async Task WebhookRouteOfTheRunningHostProcessesUpdates()
        {
            Bot bot = SaveBot(OperatingMode.None);
            bot.SetOperatingMode(OperatingMode.Webhook, "example.org");
            string host = Launch("Backend.dll", "--DataFile", DataFile, "--TelegramApiUrl", TelegramUrl, "--PollSeconds", "3600");
            HttpContent update = new StringContent(Post(bot, 7, "/start").ToString(), Encoding.UTF8, "application/json");

            Assert.Equal(HttpStatusCode.OK, (await Http.PostAsync(host + "/api/telegram/webhook/assistant", update)).StatusCode);
            // The route is keyed by bot name, so an unknown name gives 404.
            Assert.Equal(HttpStatusCode.NotFound, (await Http.PostAsync(host + "/api/telegram/webhook/other", update)).StatusCode);
            Assert.Equal(BotMemberStatus.New, BotMember.Get("7").Settings.Status);
            // Only the post to the bot's own route was processed, giving the two texts for a new
            // chat.
            Assert.Equal(2, Texts(bot, 7).Length);
        }

        [Fact]
        public async Task SetOperatingModeSetsTheWebhookAndKeepsTheModeWhenRefused()
        {
            Bot bot = SaveBot(OperatingMode.None);
            string webhook = TelegramUrl + "/test/" + bot.ApiKey + "/webhook";

            bot.SetOperatingMode(OperatingMode.Webhook, "example.org");
            // The URL is built from the given host and the bot's name.
            Assert.Equal("https://example.org/api/telegram/webhook/assistant", await Http.GetStringAsync(webhook));
            bot.SetOperatingMode(OperatingMode.Polling, null);
            Assert.Equal("", await Http.GetStringAsync(webhook));
            Assert.ThrowsAny<InvalidOperationException>(() => bot.SetOperatingMode(OperatingMode.Webhook, ""));

            EntityStore.Open(DataFile);
            Assert.Equal(OperatingMode.Polling, Bot.GetByName("assistant").Settings.Mode);
        }

        [Fact]
        public void ApproveNotifiesThroughTheReceivingBotOnce()
        {
            Bot bot = SaveBot(OperatingMode.Polling);
            BotMember member = SaveMember("7", BotMemberStatus.New, bot);

            member.Approve(new Contact { Name = "Ann" });
            // A second approval must send no further notice through the receiving bot.
            member.Approve(member.User);

            JToken notice = Sent(bot).Single();
            Assert.Equal("Your registration has been approved.", (string)notice["text"]);
            Assert.Equal("HTML", (string)notice["parse_mode"]);
        }

        [Fact]
        public void ChannelSendsFilesRepliesAndTemplates()
        {
            Bot bot = SaveBot(OperatingMode.Polling);
            TelegramCommunicationChannel channel = new TelegramCommunicationChannel { ID = "7" };

            channel.SendFile(bot, new byte[] { 1, 2 }, "list.pdf");
            channel.ReplyTo(bot, "3", "Noted");
            // TemplateParser replaces only named placeholders, so the resource's "{0}" stays in
            // the sent text.
            channel.SendTemplate(bot, CultureInfo.InvariantCulture, Resources, "Status", new BotMember());
            // Each property path in braces is read from the bot: "{PublicName} is {Name}" gives
            // "Assistant is assistant".
            channel.SendTemplate(bot, "{PublicName} is {Name}", bot);
            // A missing resource key is expected to send nothing, since only two templated texts
            // follow the file and the reply.
            channel.SendTemplate(bot, CultureInfo.InvariantCulture, Resources, "Missing", bot);

            JArray sent = Sent(bot);
            Assert.Equal("list.pdf", (string)sent[0]["document"]["file_name"]);
            Assert.Equal(new[] { "3", "Noted" }, new[] { (string)sent[1]["reply_to_message_id"], (string)sent[1]["text"] });
            Assert.Equal(new[] { "Status: {0}", "Assistant is assistant" }, sent.Skip(2).Select(i => (string)i["text"]));
        }
    }
}
