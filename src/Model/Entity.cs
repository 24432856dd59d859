/*
 * Base of stored entities: a persisted creation time and a delete hook; BeforeDelete is internal,
 * so only code in this assembly, such as Delete, triggers the overridable OnBeforeDelete.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using System;

namespace CALRIBEX.LANVARO.Model
{
    public abstract class Entity : IEntity
    {
        /// <summary>
        /// Set by the first Save.
        /// </summary>
        [PersistedState]
        public virtual DateTime CreatedDate
        {
            get;
            set;
        }

        protected virtual void OnBeforeDelete()
        {
        }

        internal void BeforeDelete()
        {
            OnBeforeDelete();
        }
    }
}
