using System;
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

        public void Debug(string message)
        {
            _log.Debug(message);
        }

        public void Info(string message)
        {
            _log.Info(message);
        }

        public void Warn(string message)
        {
            _log.Warn(message);
        }

        public void Error(string message, Exception e = null)
        {
            _log.Error(message, e);
        }
    }
}
