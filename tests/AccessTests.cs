/*
 * Asks VirtualAssistantManagerProfile what a manager may read, update, invoke, create and archive
 * on bots and members, and how a member's status changes that. Then it saves members in every
 * status to check the profile's sub-selections and the active-members filter. A last test checks
 * the order TelegramSorter gives. Every test runs on StoreTest's fresh data file, so members saved
 * in one test are not seen by another.
 */
using CALRIBEX.LANVARO.Meta.Security.Claim;
using CALRIBEX.LANVARO.Meta.Security.Filter;
using CALRIBEX.LANVARO.Meta.Security.UserProfile;
using CALRIBEX.LANVARO.Meta.Sorter;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Contacts;
using CALRIBEX.LANVARO.Model.DataFilter;
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using System;
using System.Linq;
using Xunit;

namespace CALRIBEX.LANVARO.Tests
{
    /// <summary>
    /// The rules the back office reads: the manager's profile, its claim, filter, sub-selections
    /// and sorter.
    /// </summary>
    public class AccessTests : StoreTest
    {
        private readonly VirtualAssistantManagerProfile profile = new VirtualAssistantManagerProfile();

        [Fact]
        public void ManagersMayCreateAndUpdateBotsButNotRenameThemOrTouchTheirKey()
        {
            // No entity is given, so these are the rights on the type as a whole.
            CodedAccessPolicyBuilder<Bot> bot = profile.GetPolicy<Bot>(null);

            Assert.True(bot.CanCreate());
            Assert.True(bot.CanUpdate("PublicName"));
            Assert.True(bot.CanUpdate("Settings.Mode"));
            Assert.True(bot.CanInvoke("SetOperatingMode"));
            Assert.True(bot.CanRead("Name"));
            // Name is readable but fixed, and ApiKey is hidden as well as fixed.
            Assert.False(bot.CanUpdate("Name"));
            Assert.False(bot.CanRead("ApiKey"));
            Assert.False(bot.CanUpdate("ApiKey"));
            Assert.False(bot.CanArchive());
        }

        [Fact]
        public void ManagersMayApproveDeclineArchiveAndUpdateMembersButNotReadTheirStatus()
        {
            CodedAccessPolicyBuilder<BotMember> member = profile.GetPolicy<BotMember>(null);

            Assert.True(member.CanInvoke("Approve"));
            Assert.True(member.CanInvoke("Decline"));
            Assert.True(member.CanArchive());
            Assert.True(member.CanUpdate("Name"));
            // Dotted paths reach into nested members, so rights on Channel.ID and Settings.Status
            // are separate from rights on the member itself.
            Assert.False(member.CanUpdate("Channel.ID"));
            Assert.False(member.CanUpdate("Username"));
            Assert.False(member.CanRead("Settings.Status"));
            Assert.False(member.CanUpdate("Settings.Status"));
            Assert.False(member.CanCreate());
            Assert.False(member.CanInvoke("Fix"));
        }

        [Fact]
        public void OnlyNewMembersMayBeApprovedOrDeclined()
        {
            // Loops over every value of the enum, so each status the enum defines is checked, not
            // only the three the test names.
            foreach (BotMemberStatus status in Enum.GetValues<BotMemberStatus>())
            {
                BotMember member = new BotMember { Settings = new BotMemberSettings { Status = status } };
                CodedAccessPolicyBuilder<BotMember> policy = profile.GetPolicy(member, new NonApprovableBotMembers());
                // Only Approved and Declined count as decided. Any other status, New for one, must
                // still allow both actions.
                bool decided = status == BotMemberStatus.Approved || status == BotMemberStatus.Declined;

                Assert.Equal(!decided, policy.CanInvoke("Approve"));
                Assert.Equal(!decided, policy.CanInvoke("Decline"));
                // Archiving stays allowed whatever the status.
                Assert.True(policy.CanArchive());
            }
        }

        [Fact]
        public void SubSelectionsAndTheActiveFilterSplitMembersByStatus()
        {
            foreach (BotMemberStatus status in Enum.GetValues<BotMemberStatus>())
            {
                // Each member's chat ID is its status name, so the joined IDs tell which statuses
                // a query let through. For example, "approved" must give exactly "Approved".
                SaveMember(status.ToString(), status);
            }
            // Sorting by chat ID makes the joined string stable when more than one member matches.
            Func<IQueryable<BotMember>, string> ids = query => string.Join(",", from i in query
                                                                                 orderby i.Channel.ID
                                                                                 select i.Channel.ID);

            Assert.Equal("Approved", ids(profile.SubSelect("approved", EntityStore.Query<BotMember>())));
            Assert.Equal("New", ids(profile.SubSelect("new", EntityStore.Query<BotMember>())));
            Assert.Equal("Declined", ids(profile.SubSelect("declined", EntityStore.Query<BotMember>())));
            // The active-members filter must keep the same single member as the "approved"
            // sub-selection.
            Assert.Equal("Approved", ids(new ActiveBotMembersOnly().Apply(new ContentPointer(), EntityStore.Query<BotMember>())));
        }

        [Fact]
        public void SorterOrdersMembersByUsernameNameThenUser()
        {
            BotMember first = SaveMember("1");
            BotMember second = SaveMember("2");
            BotMember third = SaveMember("3");
            BotMember fourth = SaveMember("4");
            // first has a name but no username. second and third tie on both username and name,
            // and only their contacts differ, Ann for third and Cid for second.
            first.Name = "Zoe";
            second.Username = "ann";
            second.Name = "Bea";
            third.Username = "ann";
            third.Name = "Bea";
            fourth.Username = "bob";
            new Contact { Name = "Ann", TelegramUsers = { third } }.Save();
            new Contact { Name = "Cid", TelegramUsers = { second } }.Save();

            // The expected order puts the member without a username first. It breaks the tie
            // between second and third by their contacts, Ann before Cid, and puts "bob" last.
            Assert.Equal(new[] { first, third, second, fourth }, new TelegramSorter().Order(new[] { fourth, second, third, first }));
        }
    }
}
