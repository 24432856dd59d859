/*
 * Checks that a bot gives access only to an approved member whose contact is among its Members,
 * and lets it send media only when that contact is also in AllowedMediaSending.
 */
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Contacts;
using CALRIBEX.LANVARO.Model.Telegram;
using Xunit;

namespace CALRIBEX.LANVARO.Tests
{
    public class BotTests : StoreTest
    {
        [Fact]
        public void AccessAndMediaNeedAnApprovedMemberOfAListedUser()
        {
            Contact contact = new Contact { Name = "Ann" };
            Bot bot = SaveBot(OperatingMode.None, contact);
            BotMember member = new BotMember { Settings = new BotMemberSettings() };
            contact.TelegramUsers.Add(member);

            Assert.False(bot.HasAccess(member));
            member.Settings.Status = BotMemberStatus.Approved;
            Assert.True(bot.HasAccess(member));
            Assert.False(bot.CanSendMedia(member));
            bot.AllowedMediaSending.Add(contact);
            Assert.True(bot.CanSendMedia(member));
            // A member that shares the approved settings but is linked to no listed contact must
            // be refused.
            Assert.False(bot.HasAccess(new BotMember { Settings = member.Settings }));
            // A null Members set must deny access rather than throw.
            bot.Members = null;
            Assert.False(bot.HasAccess(member));
        }
    }
}
