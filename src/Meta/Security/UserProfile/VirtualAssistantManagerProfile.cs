/*
 * Sets up an access profile for bots and bot members, with field-level read and update denials,
 * and registers three named subsets of members by status.
 */
using CALRIBEX.LANVARO.Model.Contacts;
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace CALRIBEX.LANVARO.Meta.Security.UserProfile
{
    public class VirtualAssistantManagerProfile : CodedAccessProfile
    {
        protected override void Configure()
        {
            // Name updates and reads of the API key are denied.
            Set<Bot>()
                .AllowAllCreate()
                .AllowAllUpdate()
                    .AllowMethod(i => i.SetOperatingMode(OperatingMode.Webhook, null))
                .DenyUpdate(i => i.Name)
                .DenyRead(i => i.ApiKey);

            Set<BotMember>()
                .AllowMethod(i => i.Approve(null))
                .AllowMethod(i => i.Decline())
                .DenyRead(i => i.Settings.Status)
                .DenyUpdate(i => i.Channel.ID)
                .DenyUpdate(i => i.Username)
                .AllowArchive()
                .AllowAllUpdate();

            // Each name maps to exactly one status value.
            RegisterSubSelection<BotMember>("approved", i => i.Settings.Status == BotMemberStatus.Approved);
            RegisterSubSelection<BotMember>("new", i => i.Settings.Status == BotMemberStatus.New);
            RegisterSubSelection<BotMember>("declined", i => i.Settings.Status == BotMemberStatus.Declined);
        }
    }
}
