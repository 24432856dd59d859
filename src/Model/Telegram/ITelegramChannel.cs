/*
 * An entity that owns a Telegram communication channel, readable and replaceable.
 */
using CALRIBEX.LANVARO.Model.Communication;

namespace CALRIBEX.LANVARO.Model.Telegram
{
    public interface ITelegramChannel : IEntity
    {
        TelegramCommunicationChannel Channel
        {
            get;
            set;
        }
    }
}
