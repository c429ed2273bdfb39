using System;
using System.Linq;
using Galvetix.Base.Utils;

namespace Galvetix.Base.Exceptions
{
    /// <summary>
    /// A failed business rule, with a message meant for the user.
    /// </summary>
    [Serializable]
    public class BusinessException : Exception
    {
        public BusinessException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The inner exception's message is {0} of the format and args follow from {1} on.
        /// </summary>
        public BusinessException(string format, Exception e, params object[] args)
            : base(format.FormatString(new object[] { e.Message }.Concat(args ?? new object[0]).ToArray()), e)
        {
        }
    }
}
