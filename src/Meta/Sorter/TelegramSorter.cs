/*
 * Registers default sort orders: bot members by username, then name, then linked user, and member
 * settings by status, then registration date, then receiving bot.
 */
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Sorter;

namespace CALRIBEX.LANVARO.Meta.Sorter
{
    public class TelegramSorter : ModelSorter
    {
        protected override void Sort()
        {
            SetOrder<BotMember>().ThenBy(i => i.Username).ThenBy(i => i.Name).ThenBy(i => i.User);
            SetOrder<BotMemberSettings>().ThenBy(i => i.Status).ThenBy(i => i.RegistrationDate)
                .ThenBy(i => i.RegistrationReceiver);
        }
    }
}
