/*
 * Dispatches on an object's runtime type through a list of cases, each pairing a target type with
 * an action. Case builds typed entries and Default builds a catch-all, and Do runs the first entry
 * that matches.
 */
using System;

namespace Galvetix.Base.Utils
{
    public static class TypeSwitch
    {
        public class CaseInfo
        {
            public bool IsDefault { get; set; }
            public Type Target { get; set; }
            public Action<object> Action { get; set; }
        }

        /// <summary>
        /// Order decides the result: with Case&lt;Exception&gt; listed before
        /// Case&lt;ArgumentException&gt;, an ArgumentException runs the first action. Default
        /// matches anything, so it belongs last. A null source throws on GetType.
        /// </summary>
        public static void Do(object source, params CaseInfo[] cases)
        {
            var type = source.GetType();
            foreach (var entry in cases)
            {
                if (entry.IsDefault || entry.Target.IsAssignableFrom(type))
                {
                    entry.Action(source);
                    break;
                }
            }
        }

        public static CaseInfo Case<T>(Action action)
        {
            return new CaseInfo
            {
                Action = x => action(),
                Target = typeof(T)
            };
        }

        /// <summary>
        /// The cast cannot fail inside Do, because the entry only runs when T is assignable from
        /// the source's type.
        /// </summary>
        public static CaseInfo Case<T>(Action<T> action)
        {
            return new CaseInfo
            {
                Action = x => action((T)x),
                Target = typeof(T)
            };
        }

        public static CaseInfo Default(Action action)
        {
            return new CaseInfo
            {
                Action = x => action(),
                IsDefault = true
            };
        }
    }
}
