using System.Linq;

namespace CALRIBEX.LANVARO.Model.DataFilter
{
    /// <summary>
    /// Narrows every query of T made for a pointer.
    /// </summary>
    public abstract class EntityDataFilter<T>
    {
        public virtual IQueryable<T> Apply(ContentPointer pointer, IQueryable<T> query)
        {
            return ApplyInternal(pointer, query);
        }

        protected abstract IQueryable<T> ApplyInternal(ContentPointer pointer, IQueryable<T> baseQuery);
    }
}
