/*
 * Checks the entity store: links among bots, members and contacts come back as the same objects
 * after a reload. Null settings and member sets don't break a poll. An empty required value stops
 * a save.
 */
using CALRIBEX.LANVARO.Meta.Workflow;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Contacts;
using CALRIBEX.LANVARO.Model.Telegram;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace CALRIBEX.LANVARO.Tests
{
    public class StoreTests : StoreTest
    {
        [Fact]
        public void SavedEntitiesAreReadBackFromTheFileWithTheirLinks()
        {
            Contact contact = new Contact { Name = "Ann" };
            Bot bot = SaveBot(OperatingMode.Polling, contact);
            BotMember member = SaveMember("7", BotMemberStatus.New, bot);
            contact.TelegramUsers.Add(member);
            contact.Save();

            // Reopening forces every following read to come from the file.
            EntityStore.Open(DataFile);

            Bot read = Bot.GetByName("assistant");
            BotMember readMember = BotMember.Get("7");
            Assert.Equal(bot.ApiKey, read.ApiKey);
            Assert.Equal(OperatingMode.Polling, read.Settings.Mode);
            // Assert.Same requires the reload to resolve links to one shared instance, not to
            // copies.
            Assert.Same(read, readMember.Settings.RegistrationReceiver);
            Assert.Same(read.Members.Single(), readMember.User);
            Assert.Same(readMember, ((Contact)readMember.User).TelegramUsers.Single());
            Assert.Equal(new[] { read }, readMember.MemberOf);
        }

        [Fact]
        public async Task QueriesReadPathsThroughNullAsNothing()
        {
            Contact contact = new Contact { Name = "Ann" };
            Bot bot = SaveBot(OperatingMode.Polling);
            // The bot keeps no settings or members, and the member has no channel. The poll below
            // must pass over both without throwing or creating anything.
            bot.Settings = null;
            bot.Members = null;
            bot.Save();
            BotMember member = new BotMember();
            member.Save();
            contact.TelegramUsers.Add(member);
            contact.Save();

            await new TelegramMessagePoller().Apply();

            Assert.Null(bot.Settings);
            Assert.Null(BotMember.Get("7"));
            // The bot's Members is null, so the member belongs to no bot.
            Assert.Empty(member.MemberOf);
        }

        [Fact]
        public void SaveRefusesAnEmptyRequiredMember()
        {
            // An empty PublicName counts as missing, and the refused save must leave nothing in
            // the store.
            Bot bot = new Bot { Name = "assistant", PublicName = "", ApiKey = "key" };

            Assert.Throws<ValidationException>(() => bot.Save());
            Assert.Empty(EntityStore.Query<Bot>());
        }
    }
}
