using log4net;

namespace Galvetix.Base.Logging
{
    /// <summary>
    /// A named logger over log4net.
    /// </summary>
    public class Log
    {
        private readonly ILog _log;

        public Log(ILog log)
        {
            _log = log;
        }
    }
}
