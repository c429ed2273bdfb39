/*
 * Declares assertion checks that take a message format with parameters, plus NewException
 * overloads that return an exception, optionally wrapping an inner one.
 */
using System;
using System.Collections.Generic;

using Galvetix.Base.Utils;

using log4net;

namespace Galvetix.Base.Exceptions
{
    public interface IAssert
    {
        void Fail(string errorMsg, params object[] errorParameters);

        Exception NewException(string errorMsg, Exception e, params object[] parameters);

        Exception NewException(string errorMsg, params object[] parameters);

        void IsNull<T>(T value, string errorMsg, params object[] errorParameters);

        void IsNotNull<T>(T value, string errorMsg, params object[] errorParameters);

        /// <summary>
        /// A List&lt;T&gt; or array binds to this overload, because IList&lt;T&gt; converts to
        /// ICollection&lt;T&gt; and so is more specific; a type that implements only
        /// ICollection&lt;T&gt;, such as HashSet&lt;T&gt;, binds to the next one.
        /// </summary>
        void IsNotEmpty<T>(IList<T> value, string errorMsg, params object[] errorParameters);

        void IsNotEmpty<T>(ICollection<T> value, string errorMsg, params object[] errorParameters);

        void IsTrue(bool value, string errorMsg, params object[] errorParameters);

        void IsFalse(bool value, string errorMsg, params object[] errorParameters);
    }
}
