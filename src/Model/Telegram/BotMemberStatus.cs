/*
 * Approval states of a member; New comes first, so it is the default.
 */
namespace CALRIBEX.LANVARO.Model.Telegram
{
    public enum BotMemberStatus
    {
        New,
        Approved,
        Declined,
        Archived
    }
}
