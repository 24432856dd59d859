using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace CALRIBEX.LANVARO.Sorter
{
    /// <summary>
    /// Orders sequences by the keys that Sort sets for their type.
    /// </summary>
    public abstract class ModelSorter
    {
        private readonly Dictionary<Type, object> orders = new Dictionary<Type, object>();

        protected abstract void Sort();

        protected ModelSortOrder<T> SetOrder<T>()
        {
            ModelSortOrder<T> order = new ModelSortOrder<T>();
            orders[typeof(T)] = order;
            return order;
        }

        /// <summary>
        /// Orders by each key in turn; a sequence of a type without an order is returned as is.
        /// </summary>
        public virtual IEnumerable<T> Order<T>(IEnumerable<T> items)
        {
            if (orders.Count == 0)
            {
                Sort();
            }
            object order;
            if (!orders.TryGetValue(typeof(T), out order))
            {
                return items;
            }
            return ((ModelSortOrder<T>)order).Apply(items);
        }
    }

    public class ModelSortOrder<T>
    {
        private readonly List<Func<T, object>> keys = new List<Func<T, object>>();

        public virtual ModelSortOrder<T> ThenBy(Expression<Func<T, object>> key)
        {
            keys.Add(key.Compile());
            return this;
        }

        internal IEnumerable<T> Apply(IEnumerable<T> items)
        {
            IOrderedEnumerable<T> ordered = items.OrderBy(i => 0);
            foreach (Func<T, object> key in keys)
            {
                ordered = ordered.ThenBy(key, Comparer<object>.Create(Compare));
            }
            return ordered;
        }

        /// <summary>
        /// Nulls come first; values of one comparable type compare as themselves, others (an
        /// entity) by ToString.
        /// </summary>
        private static int Compare(object x, object y)
        {
            if (x == null || y == null)
            {
                return (x == null ? 0 : 1) - (y == null ? 0 : 1);
            }
            if (x is IComparable && x.GetType() == y.GetType())
            {
                return ((IComparable)x).CompareTo(y);
            }
            return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
        }
    }
}
