using System;
using System.Collections.Generic;
using Galvetix.Base.Utils;

namespace Galvetix.Base.Exceptions
{
    /// <summary>
    /// Checks business rules and throws BusinessException with the formatted message when one fails.
    /// Assert holds the instance in use and may be replaced.
    /// </summary>
    public class BusinessAssertor : IAssert
    {
        /// <summary>
        /// Static and settable: replacing it changes the assertor for every caller that goes
        /// through Assert.
        /// </summary>
        public static IAssert Assert { get; set; } = new BusinessAssertor();

        /// <summary>
        /// Always throws and never returns.
        /// </summary>
        public void Fail(string errorMsg, params object[] errorParameters)
        {
            throw NewException(errorMsg, errorParameters);
        }

        /// <summary>
        /// Unlike the overload below, the message is passed to BusinessException unformatted,
        /// together with the parameters and the inner exception.
        /// </summary>
        public Exception NewException(string errorMsg, Exception e, params object[] parameters)
        {
            return new BusinessException(errorMsg, e, parameters);
        }

        public Exception NewException(string errorMsg, params object[] parameters)
        {
            return new BusinessException(errorMsg.FormatString(parameters));
        }

        /// <summary>
        /// Fails when the value is not null.
        /// </summary>
        public void IsNull<T>(T value, string errorMsg, params object[] errorParameters)
        {
            if (value != null) Fail(errorMsg, errorParameters);
        }

        public void IsNotNull<T>(T value, string errorMsg, params object[] errorParameters)
        {
            // For a non-nullable value type T the comparison with null is always false, so this
            // check never fails.
            if (value == null) Fail(errorMsg, errorParameters);
        }

        public void IsNotEmpty<T>(IList<T> value, string errorMsg, params object[] errorParameters)
        {
            // A null list fails the same as an empty one.
            if (value == null || value.Count == 0) Fail(errorMsg, errorParameters);
        }

        public void IsNotEmpty<T>(ICollection<T> value, string errorMsg, params object[] errorParameters)
        {
            if (value == null || value.Count == 0) Fail(errorMsg, errorParameters);
        }

        public void IsTrue(bool value, string errorMsg, params object[] errorParameters)
        {
            if (!value) Fail(errorMsg, errorParameters);
        }

        public void IsFalse(bool value, string errorMsg, params object[] errorParameters)
        {
            if (value) Fail(errorMsg, errorParameters);
        }
    }
}
