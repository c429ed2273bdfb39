using System;

namespace Galvetix.Base.Exceptions
{
    /// <summary>
    /// A technical failure of the application, wrapping its cause.
    /// </summary>
    [Serializable]
    public class AppException : Exception
    {
        public AppException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
