using System;

namespace Galvetix.Base.Logging
{
    /// <summary>
    /// Hands out loggers from log4net's default repository.
    /// </summary>
    public class LogManager : ILogManager
    {
        public Log GetLogger(string name)
        {
            return new Log(log4net.LogManager.GetLogger(typeof(LogManager).Assembly, name));
        }

        public Log GetLogger(Type type)
        {
            return new Log(log4net.LogManager.GetLogger(type));
        }
    }
}
