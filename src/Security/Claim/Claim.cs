using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace CALRIBEX.LANVARO.Security.Claim
{
    /// <summary>
    /// Narrows the access policy of each instance it applies to.
    /// </summary>
    public abstract class Claim<T>
    {
        protected abstract bool CanApply(T instance);

        protected abstract void Set(CodedAccessPolicyBuilder<T> policy);

        public virtual void Apply(T instance, CodedAccessPolicyBuilder<T> policy)
        {
            if (CanApply(instance))
            {
                Set(policy);
            }
        }
    }
}
