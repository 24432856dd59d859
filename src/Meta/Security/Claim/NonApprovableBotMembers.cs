/*
 * Bot members whose status is already Approved or Declined are matched here, and the Set policy
 * denies the Approve and Decline methods on them.
 */
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class NonApprovableBotMembers : Claim<BotMember>
    {
        protected override bool CanApply(BotMember instance)
        {
            // This returns false for New or any other status.
            return instance.Settings.Status == BotMemberStatus.Approved || instance.Settings.Status == BotMemberStatus.Declined;
        }

        protected override void Set(CodedAccessPolicyBuilder<BotMember> policy)
        {
            policy
                .DenyMethod(i => i.Approve(null))
                .DenyMethod(i => i.Decline());
        }
    }
}
