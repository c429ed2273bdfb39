/*
 * Carries validation errors as a key-to-message dictionary and turns them into the exception
 * message; each constructor builds the message first, then keeps the same dictionary in Errors.
 */
using System.Collections.Generic;
using System.Linq;

namespace Galvetix.Base.Exceptions
{
    [System.Serializable]
    public class ValidationException : System.Exception
    {
        #region Properties
        public Dictionary<string, string> Errors { get; private set; }
        #endregion

        #region Constructors
        public ValidationException(Dictionary<string, string> errors)
            : base(GetExceptionMessageFromErrors(errors))
        {
            Errors = errors;
        }

        public ValidationException(Dictionary<string, string> errors, System.Exception innerException)
            : base(GetExceptionMessageFromErrors(errors), innerException)
        {
            Errors = errors;
        }
        #endregion

        #region Public static methods
        public static string GetExceptionMessageFromErrors(Dictionary<string, string> errors)
        {
            // Joins each pair as "key : value; " in enumeration order, so {Name: required, Age:
            // negative} gives "Name : required; Age : negative; ", and an empty dictionary gives
            // an empty message.
            return errors.Aggregate(string.Empty, (current, error) => current + (error.Key + " : " + error.Value + "; "));
        }
        #endregion
    }
}
