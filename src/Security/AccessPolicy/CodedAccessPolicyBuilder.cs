/*
 * Holds one type's permissions as three flags and four name sets: the Allow and Deny methods set
 * them fluently and the Can methods answer checks. Method rules are keyed by the name taken from a
 * call lambda, property rules by a dotted path built from a member chain. Copy gives an
 * independent builder, so claims can narrow it without touching the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace CALRIBEX.LANVARO.Security.AccessPolicy
{
    /// <summary>
    /// The rules for one type: nothing is allowed that no rule allows, except reading, which is
    /// allowed unless denied.
    /// </summary>
    public class CodedAccessPolicyBuilder<T>
    {
        private bool create;

        private bool update;

        private bool archive;

        private HashSet<string> allowedMethods = new HashSet<string>();

        private HashSet<string> deniedMethods = new HashSet<string>();

        private HashSet<string> deniedUpdates = new HashSet<string>();

        private HashSet<string> deniedReads = new HashSet<string>();

        public virtual CodedAccessPolicyBuilder<T> AllowAllCreate()
        {
            create = true;
            return this;
        }

        public virtual CodedAccessPolicyBuilder<T> AllowAllUpdate()
        {
            update = true;
            return this;
        }

        public virtual CodedAccessPolicyBuilder<T> AllowArchive()
        {
            archive = true;
            return this;
        }

        public virtual CodedAccessPolicyBuilder<T> AllowMethod(Expression<Action<T>> method)
        {
            // Only the method name is kept, so overloads share a rule; a lambda body that is not a
            // method call throws InvalidCastException.
            allowedMethods.Add(((MethodCallExpression)method.Body).Method.Name);
            return this;
        }

        public virtual CodedAccessPolicyBuilder<T> DenyMethod(Expression<Action<T>> method)
        {
            deniedMethods.Add(((MethodCallExpression)method.Body).Method.Name);
            return this;
        }

        public virtual CodedAccessPolicyBuilder<T> DenyUpdate(Expression<Func<T, object>> property)
        {
            deniedUpdates.Add(PathOf(property));
            return this;
        }

        public virtual CodedAccessPolicyBuilder<T> DenyRead(Expression<Func<T, object>> property)
        {
            deniedReads.Add(PathOf(property));
            return this;
        }

        public virtual bool CanCreate()
        {
            return create;
        }

        /// <summary>
        /// A path such as "Channel.ID"; a property that can't be read can't be updated.
        /// </summary>
        public virtual bool CanUpdate(string path)
        {
            // Needs AllowAllUpdate, no update denial on the path or a parent, and read access:
            // after DenyRead(x => x.Channel), CanUpdate("Channel.ID") is false.
            return update && !IsDenied(deniedUpdates, path) && CanRead(path);
        }

        public virtual bool CanRead(string path)
        {
            return !IsDenied(deniedReads, path);
        }

        public virtual bool CanInvoke(string method)
        {
            // A denial wins: a method both allowed and denied is refused.
            return allowedMethods.Contains(method) && !deniedMethods.Contains(method);
        }

        public virtual bool CanArchive()
        {
            return archive;
        }

        internal CodedAccessPolicyBuilder<T> Copy()
        {
            // MemberwiseClone copies the flags but would share the sets, so each set is replaced
            // by a new one.
            CodedAccessPolicyBuilder<T> copy = (CodedAccessPolicyBuilder<T>)MemberwiseClone();
            copy.allowedMethods = new HashSet<string>(allowedMethods);
            copy.deniedMethods = new HashSet<string>(deniedMethods);
            copy.deniedUpdates = new HashSet<string>(deniedUpdates);
            copy.deniedReads = new HashSet<string>(deniedReads);
            return copy;
        }

        /// <summary>
        /// A denied path denies the properties below it too.
        /// </summary>
        private static bool IsDenied(HashSet<string> denied, string path)
        {
            // The dot keeps "Channel" from denying "ChannelName" while still denying "Channel.ID".
            return denied.Any(i => path == i || path.StartsWith(i + "."));
        }

        private static string PathOf(LambdaExpression property)
        {
            // A value-type property is boxed to object, which wraps it in a conversion; unwrapping
            // it reaches the member access.
            Expression body = property.Body is UnaryExpression ? ((UnaryExpression)property.Body).Operand : property.Body;
            string path = null;
            // Walks from the last member outward: x => x.Channel.ID gives "ID", then "Channel.ID",
            // and stops at the parameter; a body without member access gives null.
            for (MemberExpression member = body as MemberExpression; member != null; member = member.Expression as MemberExpression)
            {
                path = path == null ? member.Member.Name : member.Member.Name + "." + path;
            }
            return path;
        }
    }
}
