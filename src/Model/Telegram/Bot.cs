/*
 * Defines the persisted Telegram bot and bot member entities with their embedded settings. A bot
 * keeps its API key, operating mode and two sets of users; a member is one Telegram chat that
 * gains access once it is approved and linked to a user. Access checks go from the member to its
 * linked user and then to the bot's sets. Settings objects may be missing, so the methods that
 * write status create them on demand.
 */
using CALRIBEX.LANVARO.Api.Telegram.Client;
using CALRIBEX.LANVARO.Diagnostics;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model.Communication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALRIBEX.LANVARO.Model.Telegram
{
    /// <summary>
    /// Operating-mode settings embedded in a bot; Offset and LastPollDateTime are tied to polling
    /// mode and Webhook to webhook mode.
    /// </summary>
    public class BotSettings
    {
        [Availability]
        [PersistedState]
        public virtual OperatingMode Mode
        {
            get;
            set;
        }

        /// <summary>
        /// Highest update id already processed by the poller; the next poll asks for updates from
        /// Offset + 1.
        /// </summary>
        [Availability]
        [PersistedState]
        [ConditionalAvailability("Mode", ConditionalAvailabilityMode.Selected, OperatingMode.Polling)]
        public virtual int Offset
        {
            get;
            set;
        }

        [Availability]
        [PersistedState]
        [ConditionalAvailability("Mode", ConditionalAvailabilityMode.Selected, OperatingMode.Polling)]
        [PropertyContext("datetime")]
        public virtual DateTime? LastPollDateTime
        {
            get;
            set;
        }

        [Availability]
        [PersistedState]
        [ConditionalAvailability("Mode", ConditionalAvailabilityMode.Selected, OperatingMode.Webhook)]
        public virtual string Webhook
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Telegram bot entity. Name is also the last segment of its webhook URL, and GetByName throws
    /// if two bots share it.
    /// </summary>
    [Artwork("telegram", "bot")]
    [PersistedEntity(Name = "Telegram_Bot")]
    [SettingsItem("Virtual assistants", "Bots")]
    public class Bot : Entity
    {
        [InsertPath]
        [PersistedState]
        public virtual BotSettings Settings
        {
            get;
            set;
        }

        [Required]
        [PersistedState]
        public virtual string ApiKey
        {
            get;
            set;
        }

        [DefaultOutput]
        [Searchable]
        [Required]
        [PersistedState]
        public virtual string Name
        {
            get;
            set;
        }

        [PersistedState]
        [Required]
        [Searchable]
        [DefaultOutput]
        public virtual string PublicName
        {
            get;
            set;
        }

        /// <summary>
        /// Users whose linked members may talk to the bot; HasAccess checks against this set.
        /// </summary>
        [InsertPath]
        [PersistedState]
        [PropertyContext("quick-select")]
        public virtual ISet<ITelegramUser> Members
        {
            get;
            set;
        }

        /// <summary>
        /// Users whose linked members may send media, checked by CanSendMedia separately from
        /// Members.
        /// </summary>
        [InsertPath]
        [PersistedState]
        [PropertyContext("quick-select")]
        public virtual ISet<ITelegramUser> AllowedMediaSending
        {
            get;
            set;
        }

        [ModelMethod(GroupName = "Telegram")]
        public virtual void SetOperatingMode(OperatingMode mode, [ConditionalAvailability("mode", ConditionalAvailabilityMode.Selected, OperatingMode.Webhook)] string domain)
        {
            TelegramClient telegramClient = new TelegramClient(ApiKey);
            string webhookUrl = string.Format("https://{0}{1}{2}", domain, Application.Current.ResolveUrl("api/telegram/webhook/"), Name);
            if (Settings == null)
            {
                Settings = new BotSettings();
            }
            Settings.Mode = mode;
            Settings.Webhook = webhookUrl;
            switch (mode)
            {
                case OperatingMode.Polling:
                    telegramClient.RemoveWebhook();
                    break;
                case OperatingMode.Webhook:
                    telegramClient.AddWebhook(webhookUrl);
                    break;
            }
            this.Save();
        }

        /// <summary>
        /// Returns null when no bot has the name, and throws when several do.
        /// </summary>
        public static Bot GetByName(string name)
        {
            return (from i in EntityStore.Query<Bot>()
                    where i.Name == name
                    select i).SingleOrDefault();
        }

        /// <summary>
        /// True only when the member's linked user is in Members and the member is approved; e.g. a
        /// linked member still in New status is refused.
        /// </summary>
        public virtual bool HasAccess(BotMember member)
        {
            return Members != null && Members.Any(i => i.TelegramUsers.Contains(member)) && member != null && member.Settings != null && member.Settings.Status == BotMemberStatus.Approved;
        }

        /// <summary>
        /// Same rule as HasAccess but checked against AllowedMediaSending, so chat access and media
        /// rights are granted independently.
        /// </summary>
        public virtual bool CanSendMedia(BotMember member)
        {
            return AllowedMediaSending != null && AllowedMediaSending.Any(j => j.TelegramUsers.Contains(member)) && member != null && member.Settings != null && member.Settings.Status == BotMemberStatus.Approved;
        }

        /// <summary>
        /// Sends formatted text to the member's chat, so the member must have a Channel.
        /// </summary>
        public virtual void SendMessage(BotMember member, string message)
        {
            TelegramClient telegramClient = new TelegramClient(ApiKey);
            telegramClient.SendFormattedText(member.Channel.ID, message);
        }

        public override string ToString()
        {
            return PublicName;
        }
    }

    /// <summary>
    /// Registration state of a member; RegistrationReceiver is the bot used to tell the member
    /// about approval.
    /// </summary>
    public class BotMemberSettings
    {
        [DefaultOutput]
        [PersistedState]
        [Availability]
        [PropertyContext("datetime")]
        [FormatString("{0:d MMM yyyy HH:mm}")]
        public virtual DateTime RegistrationDate
        {
            get;
            set;
        }

        [PersistedState]
        public virtual BotMemberStatus Status
        {
            get;
            set;
        }

        [PersistedState]
        [Availability(Availability.View)]
        public virtual Bot RegistrationReceiver
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One Telegram chat known to the bots. It reaches the chat through Channel and only gains
    /// access once approved and linked to a user.
    /// </summary>
    [Artwork("telegram", "member")]
    [PersistedEntity(Name = "Telegram_BotMember")]
    [SettingsItem("Virtual assistants", "Members")]
    public class BotMember : Entity, IStatusContainer, ITelegramChannel, IEntity, IArchivableEntity
    {
        /// <summary>
        /// Maintenance action that creates missing settings, sets every member's registration date
        /// to its creation date, and saves each member.
        /// </summary>
        [ModelMethod]
        public static void Fix()
        {
            foreach (BotMember member in EntityStore.Query<BotMember>())
            {
                if (member.Settings == null)
                {
                    member.Settings = new BotMemberSettings();
                }
                member.Settings.RegistrationDate = member.CreatedDate;
                member.Save(false);
            }
        }

        [InsertPath]
        [PersistedState]
        public virtual BotMemberSettings Settings
        {
            get;
            set;
        }

        /// <summary>
        /// Runs a new query on each read for the one user whose TelegramUsers contains this member;
        /// no match gives null. Any query failure, such as several matching users making
        /// SingleOrDefault throw, is logged as a warning and also gives null.
        /// </summary>
        public virtual ITelegramUser User
        {
            get
            {
                try
                {
                    return (from i in EntityStore.Query<ITelegramUser>()
                            where i.TelegramUsers.Contains(this)
                            select i).SingleOrDefault();
                }
                catch (Exception ex)
                {
                    this.TraceWarning(ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Bots whose Members contain the linked user, ordered by name, or null when no user is
        /// linked; User is queried once for the check and again inside the query.
        /// </summary>
        public virtual IQueryable<Bot> MemberOf
        {
            get
            {
                if (User != null)
                {
                    return from i in EntityStore.Query<Bot>()
                           where i.Members.Contains(User)
                           orderby i.Name
                           select i;
                }
                return null;
            }
        }
        
        public virtual IQueryable<Bot> MediaSending
        {
            get
            {
                if (User != null)
                {
                    return from i in EntityStore.Query<Bot>()
                           where i.AllowedMediaSending.Contains(User)
                           orderby i.Name
                           select i;
                }
                return null;
            }
        }

        /// <summary>
        /// Marks the member approved and links it to user, saving the user only when the link is
        /// new, so repeated approval adds no duplicate.
        /// </summary>
        [ModelMethod(GroupName = "Approval")]
        public virtual void Approve([Required] ITelegramUser user)
        {
            if (Settings == null)
            {
                Settings = new BotMemberSettings();
            }
            Settings.Status = BotMemberStatus.Approved;
            if (!user.TelegramUsers.Contains(this))
            {
                user.TelegramUsers.Add(this);
                user.Save(false);
            }
            // Notifies the member through the bot that received the registration, then clears that
            // bot so a later approval sends no second notice.
            if (Settings.RegistrationReceiver != null)
            {
                Settings.RegistrationReceiver.SendMessage(this, "Your registration has been approved.");
                Settings.RegistrationReceiver = null;
            }
            this.Save();
        }

        /// <summary>
        /// Only the status changes; any user link and registration receiver stay as they were.
        /// </summary>
        [ModelMethod(GroupName = "Approval", ConfirmMessage = "Are you sure you wish to decline access for this telegram user?")]
        public virtual void Decline()
        {
            if (Settings == null)
            {
                Settings = new BotMemberSettings();
            }
            Settings.Status = BotMemberStatus.Declined;
            this.Save();
        }

        /// <summary>
        /// Detaches this member from its linked user before deletion, so the user's set keeps no
        /// reference to a deleted member.
        /// </summary>
        protected override void OnBeforeDelete()
        {
            if (User != null && User.TelegramUsers != null)
            {
                User.TelegramUsers.Remove(this);
            }
        }

        /// <summary>
        /// Chat target for this member; its ID is the Telegram chat id that Get and SendMessage
        /// use.
        /// </summary>
        [InsertPath]
        [PersistedState]
        public virtual TelegramCommunicationChannel Channel
        {
            get;
            set;
        }

        public static BotMember Get(string id)
        {
            return (from i in EntityStore.Query<BotMember>()
                    where i.Channel.ID == id
                    select i).SingleOrDefault();
        }

        [PersistedState]
        public virtual string Username
        {
            get;
            set;
        }

        [PersistedState]
        [DefaultSortValue]
        public virtual string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Creates missing settings as a side effect, so a member without settings reports the
        /// status of a fresh BotMemberSettings.
        /// </summary>
        public virtual EntityStatus GetStatus()
        {
            if (Settings == null)
            {
                Settings = new BotMemberSettings();
            }
            switch (Settings.Status)
            {
                case BotMemberStatus.New:
                    return new EntityStatus(EntityStatus.StatusSeverity.Warning, "waiting for approval");
                case BotMemberStatus.Approved:
                    return new EntityStatus(EntityStatus.StatusSeverity.Success, "active");
                case BotMemberStatus.Declined:
                    return new EntityStatus(EntityStatus.StatusSeverity.Error, "declined");
                case BotMemberStatus.Archived:
                    return new EntityStatus(EntityStatus.StatusSeverity.Error, "archived");
                default:
                    return new EntityStatus(EntityStatus.StatusSeverity.Error, "unknown");
            }
        }

        /// <summary>
        /// Picks the most descriptive label: name N and username U together give "N (U)", then name
        /// alone, username alone, the channel ID, and finally "Unknown".
        /// </summary>
        public override string ToString()
        {
            if (!(string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Username)))
            {
                return $"{Name} ({Username})";
            }
            if (!string.IsNullOrEmpty(Name))
            {
                return Name;
            }
            if (!string.IsNullOrEmpty(Username))
            {
                return Username;
            }
            if (Channel != null)
            {
                return Channel.ID;
            }
            return "Unknown";
        }

        /// <summary>
        /// Archiving only changes the status; IsArchived treats missing settings as not archived.
        /// </summary>
        public virtual void Archive()
        {
            if (Settings == null)
            {
                Settings = new BotMemberSettings();
            }
            Settings.Status = BotMemberStatus.Archived;
            this.Save();
        }

        public virtual bool IsArchived()
        {
            return Settings != null && Settings.Status == BotMemberStatus.Archived;
        }
    }
}
