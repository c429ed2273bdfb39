/*
 * Adds no state or behaviour of its own: both constructors hand the errors dictionary, and
 * optionally an inner exception, to ValidationException, which builds the message and stores the
 * errors.
 */
using System.Collections.Generic;

namespace Galvetix.Base.Exceptions
{
    [System.Serializable]
    public class ListValidationException : ValidationException
    {
        public ListValidationException(Dictionary<string, string> errors)
            : base(errors)
        {
        }

        public ListValidationException(Dictionary<string, string> errors, System.Exception innerException)
            : base(errors, innerException)
        {
        }
    }
}
