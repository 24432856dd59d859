using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace CALRIBEX.LANVARO.Security.AccessPolicy
{
    /// <summary>
    /// An access profile whose rules Configure sets in code, per type.
    /// </summary>
    public abstract class CodedAccessProfile
    {
        private readonly Dictionary<Type, object> policies = new Dictionary<Type, object>();

        private readonly Dictionary<string, LambdaExpression> subSelections = new Dictionary<string, LambdaExpression>();

        protected CodedAccessProfile()
        {
            Configure();
        }

        protected abstract void Configure();

        protected CodedAccessPolicyBuilder<T> Set<T>()
        {
            object policy;
            if (!policies.TryGetValue(typeof(T), out policy))
            {
                policy = new CodedAccessPolicyBuilder<T>();
                policies[typeof(T)] = policy;
            }
            return (CodedAccessPolicyBuilder<T>)policy;
        }

        protected void RegisterSubSelection<T>(string name, Expression<Func<T, bool>> predicate)
        {
            subSelections[typeof(T).FullName + "/" + name] = predicate;
        }

        /// <summary>
        /// A copy of the policy for T, narrowed by each claim that applies to the instance; the
        /// profile's own policy stays as it is.
        /// </summary>
        public virtual CodedAccessPolicyBuilder<T> GetPolicy<T>(T instance, params Claim.Claim<T>[] claims)
        {
            CodedAccessPolicyBuilder<T> policy = Set<T>().Copy();
            foreach (Claim.Claim<T> claim in claims)
            {
                claim.Apply(instance, policy);
            }
            return policy;
        }

        /// <summary>
        /// Narrows the query to the named sub-selection; an unknown name throws.
        /// </summary>
        public virtual IQueryable<T> SubSelect<T>(string name, IQueryable<T> query)
        {
            return query.Where((Expression<Func<T, bool>>)subSelections[typeof(T).FullName + "/" + name]);
        }
    }
}
