/*
 * Keeps every saved entity in one in-memory list and mirrors it to a JSON file. Open sets the file
 * and loads it, and it must run before any other call. Query reloads the list when the file's
 * write time differs from the time last read or written. It then hands out a snapshot wrapped in
 * NullSafeQuery, whose NullSafeVisitor rewrites each expression before the in-memory provider runs
 * it. Store and Remove change the list and write the whole file again.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace CALRIBEX.LANVARO.Model
{
    /// <summary>
    /// Holds the saved entities and keeps them in one JSON data file, read again when another
    /// process has written it.
    /// </summary>
    public static class EntityStore
    {
        /// <summary>
        /// The list is typed as IEntity, so TypeNameHandling.Auto writes a $type for each entity
        /// and it reads back as its concrete class. PreserveReferences writes an object shared by
        /// two entities once, so it reads back as one instance.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new PersistedStateResolver(),
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented
        };

        private static List<IEntity> entities = new List<IEntity>();

        private static string path;

        /// <summary>
        /// The file's write time as last loaded or written by this process; the default value means
        /// no file existed.
        /// </summary>
        private static DateTime readTime;

        public static void Open(string file)
        {
            path = file;
            Load();
        }

        /// <summary>
        /// The saved entities that are T; a member or method reached through null reads as its
        /// default instead of throwing.
        /// </summary>
        public static IQueryable<T> Query<T>()
        {
            if (File.Exists(path) && File.GetLastWriteTimeUtc(path) != readTime)
            {
                Load();
            }
            // ToList takes a snapshot, so entities stored after this call do not appear in the
            // returned query.
            IQueryable<T> saved = entities.OfType<T>().ToList().AsQueryable();
            return new NullSafeQuery<T>(saved.Provider, saved.Expression);
        }

        internal static void Store(IEntity entity)
        {
            // Contains uses the entity's equality, so the same entity is not listed twice; the
            // file is still rewritten so its changed properties are saved.
            if (!entities.Contains(entity))
            {
                entities.Add(entity);
            }
            Write();
        }

        internal static void Remove(IEntity entity)
        {
            entities.Remove(entity);
            Write();
        }

        private static void Load()
        {
            // The time is taken before the read, so a write that comes during it is read next time.
            readTime = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : default(DateTime);
            // With no file the store starts empty instead of reading.
            entities = readTime != default(DateTime) ? JsonConvert.DeserializeObject<List<IEntity>>(File.ReadAllText(path), settings) : new List<IEntity>();
        }

        private static void Write()
        {
            // The process id keeps two processes from sharing a temporary file. The overwriting
            // Move replaces the data file whole, so a reader sees either the old content or the
            // new.
            string temporary = path + "." + Environment.ProcessId + ".tmp";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(entities, settings));
            File.Move(temporary, path, true);
            // Recording the new time keeps Query from reloading what this process has just
            // written.
            readTime = File.GetLastWriteTimeUtc(path);
        }

        /// <summary>
        /// Keeps only the [PersistedState] properties.
        /// </summary>
        private class PersistedStateResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                // A property counts only if it, or an inherited declaration of it, carries
                // PersistedStateAttribute; all other properties are neither written nor read.
                return base.CreateProperties(type, memberSerialization).Where(i => i.AttributeProvider.GetAttributes(typeof(PersistedStateAttribute), true).Count > 0).ToList();
            }
        }

        /// <summary>
        /// Runs a query over the entities in memory after NullSafeVisitor has rewritten it.
        /// </summary>
        private class NullSafeQuery<T> : IOrderedQueryable<T>, IQueryProvider
        {
            private readonly IQueryProvider inner;

            public NullSafeQuery(IQueryProvider inner, Expression expression)
            {
                this.inner = inner;
                Expression = expression;
            }

            public Type ElementType => typeof(T);

            public Expression Expression
            {
                get;
            }

            /// <summary>
            /// Each LINQ operator calls CreateQuery&lt;TElement&gt; here, which wraps the longer
            /// expression again, so the rewrite runs over the whole tree only at enumeration or
            /// execution.
            /// </summary>
            public IQueryProvider Provider => this;

            public IEnumerator<T> GetEnumerator()
            {
                return inner.CreateQuery<T>(new NullSafeVisitor().Visit(Expression)).GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
            {
                return new NullSafeQuery<TElement>(inner, expression);
            }

            public IQueryable CreateQuery(Expression expression)
            {
                return inner.CreateQuery(new NullSafeVisitor().Visit(expression));
            }

            public TResult Execute<TResult>(Expression expression)
            {
                // Reached by operators that return one value, such as Count or First.
                return inner.Execute<TResult>(new NullSafeVisitor().Visit(expression));
            }

            public object Execute(Expression expression)
            {
                return inner.Execute(new NullSafeVisitor().Visit(expression));
            }
        }

        /// <summary>
        /// Guards each member access and method call inside the query with a null test on its
        /// target, as a database reads a path through a null reference as null.
        /// </summary>
        private class NullSafeVisitor : ExpressionVisitor
        {
            protected override Expression VisitMember(MemberExpression node)
            {
                Expression target = Visit(node.Expression);
                return Guard(target, node.Update(target));
            }

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                MethodCallExpression call = (MethodCallExpression)base.VisitMethodCall(node);
                // Operators such as Where take the query itself as their source, so they need no
                // guard; their lambdas are still rewritten by the base visit.
                if (node.Method.DeclaringType == typeof(Queryable))
                {
                    return call;
                }
                // An extension method is guarded on its first argument, as an instance method is
                // on its object.
                return Guard(call.Object ?? (node.Method.IsDefined(typeof(ExtensionAttribute), false) ? call.Arguments[0] : null), call);
            }

            private static Expression Guard(Expression target, Expression access)
            {
                // A static member, a constant, a value-type target or a void call cannot be
                // null-tested or yield a default, so it is left as it is.
                if (target == null || target is ConstantExpression || target.Type.IsValueType || access.Type == typeof(void))
                {
                    return access;
                }
                // For example, e.Owner.Name with a null Owner yields null, and e.Owner.Age yields
                // 0, instead of throwing.
                return Expression.Condition(Expression.ReferenceEqual(target, Expression.Constant(null, target.Type)), Expression.Default(access.Type), access);
            }
        }
    }
}
