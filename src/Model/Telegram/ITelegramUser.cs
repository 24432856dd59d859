using System.Collections.Generic;

namespace CALRIBEX.LANVARO.Model.Telegram
{
    /// <summary>
    /// A user the bot members of a person are linked to.
    /// </summary>
    public interface ITelegramUser : IEntity
    {
        ISet<BotMember> TelegramUsers
        {
            get;
            set;
        }
    }
}
