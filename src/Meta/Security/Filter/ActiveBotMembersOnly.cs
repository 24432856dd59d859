/*
 * Narrows bot member queries to those whose settings status is Approved.
 */
using System.Linq;
using CALRIBEX.LANVARO.Model.DataFilter;
using CALRIBEX.LANVARO.Model.Telegram;

namespace CALRIBEX.LANVARO.Meta.Security.Filter
{
    public class ActiveBotMembersOnly : EntityDataFilter<BotMember>
    {
        protected override IQueryable<BotMember> ApplyInternal(ContentPointer pointer, IQueryable<BotMember> baseQuery)
        {
            // The pointer is ignored, so the result depends only on status.
            return baseQuery.Where(i => i.Settings.Status == BotMemberStatus.Approved);
        }
    }
}
