/*
 * A person entity with a persisted name and a set of bot members; it implements ITelegramUser
 * through that set and prints as its name.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model.Telegram;
using System.Collections.Generic;

namespace CALRIBEX.LANVARO.Model.Contacts
{
    /// <summary>
    /// A person whose bot members are linked to it.
    /// </summary>
    public class Contact : Entity, ITelegramUser
    {
        [PersistedState]
        public virtual string Name
        {
            get;
            set;
        }

        [PersistedState]
        public virtual ISet<BotMember> TelegramUsers
        {
            get;
            // A new contact starts with an empty set, not null.
            set;
        } = new HashSet<BotMember>();

        public override string ToString()
        {
            return Name;
        }
    }
}
