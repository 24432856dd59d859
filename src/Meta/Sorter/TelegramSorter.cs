using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Sorter;
using System;
using System.Linq.Expressions;

namespace CALRIBEX.LANVARO.Meta.Sorter
{
    public class TelegramSorter : ModelSorter
    {
        /// <summary>
        /// Defines the default member sort: username, name, then linked user; settings sort by
        /// status, registration date, receiver.
        /// </summary>
        protected override void Sort()
        {
            base.SetOrder<BotMember>().ThenBy((Expression<Func<BotMember, object>>)((BotMember i) => i.Username)).ThenBy((Expression<Func<BotMember, object>>)((BotMember i) => i.Name)).ThenBy((Expression<Func<BotMember, object>>)((BotMember i) => i.User));
            base.SetOrder<BotMemberSettings>().ThenBy((Expression<Func<BotMemberSettings, object>>)((BotMemberSettings i) => i.Status)).ThenBy((Expression<Func<BotMemberSettings, object>>)((BotMemberSettings i) => i.RegistrationDate))
                .ThenBy((Expression<Func<BotMemberSettings, object>>)((BotMemberSettings i) => i.RegistrationReceiver));
        }
    }
}
