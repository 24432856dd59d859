/*
 * Checks a member's own operations, approve, decline, archive, fix and delete, and that their
 * effects on status, links and stored data are read back from the data file.
 */
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Contacts;
using CALRIBEX.LANVARO.Model.Telegram;
using System;
using System.Linq;
using Xunit;

namespace CALRIBEX.LANVARO.Tests
{
    public class BotMemberTests : StoreTest
    {
        [Fact]
        public void ApproveLinksTheMemberToTheUserAndIsSaved()
        {
            BotMember member = SaveMember("7");
            Contact contact = new Contact { Name = "Ann" };

            member.Approve(contact);
            // Approving twice with the same contact must leave a single link, which Assert.Single
            // checks after the reload.
            member.Approve(contact);

            // Reopening the store from the file makes the asserts see what was written, not the
            // objects still in memory.
            EntityStore.Open(DataFile);
            BotMember read = BotMember.Get("7");
            Assert.Equal(BotMemberStatus.Approved, read.Settings.Status);
            Assert.Equal("Ann", read.User.ToString());
            Assert.Single(read.User.TelegramUsers);
        }

        [Fact]
        public void DeclineAndArchiveSetTheStatusThatGetStatusTells()
        {
            BotMember member = SaveMember("7");
            // A freshly saved member, in New status, must report a warning.
            Assert.Equal(EntityStatus.StatusSeverity.Warning, member.GetStatus().Severity);
            Assert.Equal("waiting for approval", member.GetStatus().Text);
            Assert.False(member.IsArchived());

            member.Decline();
            Assert.Equal("declined", member.GetStatus().Text);

            member.Archive();
            EntityStore.Open(DataFile);
            BotMember read = BotMember.Get("7");
            Assert.True(read.IsArchived());
            Assert.Equal("archived", read.GetStatus().Text);
            // The test expects an Approved status to read as "active" with Success severity, even
            // on a member that was archived.
            read.Settings.Status = BotMemberStatus.Approved;
            Assert.Equal(EntityStatus.StatusSeverity.Success, read.GetStatus().Severity);
            Assert.Equal("active", read.GetStatus().Text);
        }

        [Fact]
        public void FixSetsTheRegistrationDateFromTheCreatedDate()
        {
            BotMember member = SaveMember("7");
            // With Settings removed, Fix has to create the settings and take RegistrationDate from
            // CreatedDate.
            member.Settings = null;
            member.CreatedDate = new DateTime(2026, 1, 2);

            BotMember.Fix();

            Assert.Equal(new DateTime(2026, 1, 2), member.Settings.RegistrationDate);
        }

        [Fact]
        public void DeleteUnlinksTheMemberFromItsUser()
        {
            BotMember member = SaveMember("7");
            Contact contact = new Contact { Name = "Ann" };
            member.Approve(contact);

            // Delete must both remove the member from the store and unlink it from its contact.
            member.Delete();

            Assert.Empty(contact.TelegramUsers);
            Assert.Empty(EntityStore.Query<BotMember>());
        }
    }
}
