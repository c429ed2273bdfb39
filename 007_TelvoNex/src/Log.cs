/*
 * Writes messages through a single log4net logger, choosing the logger method that matches the
 * given LogLevel. It attaches the exception whenever one is passed. Each message is prefixed with
 * its source. WriteLogForThread also adds the managed thread id and echoes every message to the
 * console.
 */
using System;
using System.Threading;
using log4net;

namespace TelvoNex
{
    public static class Log
    {
        /// <summary>
        /// Every entry uses the logger named after this Log class, so the source argument is the
        /// only marker of the caller.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(Log));

        /// <summary>
        /// Write message to log file 
        /// </summary>
        /// <param name="level"></param>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="e">Exception, may be null</param>
        public static void WriteLog(LogLevel level, string source, string message, Exception e = null)
        {
            // Example: source "Import" and message "started" give "(Import) :: started".
            var formattedMessage = string.Format("({0}) :: {1}", source, message);
            // The switch has no default, so a LogLevel outside these four cases writes nothing.
            switch (level)
            {
                case LogLevel.Debug:
                    if (null != e)
                        log.Debug(formattedMessage, e);
                    else
                        log.Debug(formattedMessage);
                    break;
                case LogLevel.Error:
                    if (null != e)
                        log.Error(formattedMessage, e);
                    else
                        log.Error(formattedMessage);
                    break;
                case LogLevel.Info:
                    if (null != e)
                        log.Info(formattedMessage, e);
                    else
                        log.Info(formattedMessage);
                    break;
                case LogLevel.Warning:
                    if (null != e)
                        log.Warn(formattedMessage, e);
                    else
                        log.Warn(formattedMessage);
                    break;
           
            }
        }

        public static void WriteLogForThread(LogLevel level, string source, string message, Exception e = null)
        {
            // Example: source "Sync", thread 7 and message "done" give "(Sync. TID: 7) :: done".
            var formattedMessage = string.Format("({0}. TID: {1}) :: {2}", source, Thread.CurrentThread.ManagedThreadId, message);
            // A level outside these cases skips log4net but still reaches the console below.
            switch (level)
            {
                case LogLevel.Debug:
                    if (null != e)
                        log.Debug(formattedMessage, e);
                    else
                        log.Debug(formattedMessage);
                    break;
                case LogLevel.Error:
                    if (null != e)
                        log.Error(formattedMessage, e);
                    else
                        log.Error(formattedMessage);
                    break;
                case LogLevel.Info:
                    if (null != e)
                        log.Info(formattedMessage, e);
                    else
                        log.Info(formattedMessage);
                    break;
                case LogLevel.Warning:
                    if (null != e)
                        log.Warn(formattedMessage, e);
                    else
                        log.Warn(formattedMessage);
                    break;
            }
            // The message is written as is, followed by the exception when one is given.
            Console.WriteLine(null != e ? formattedMessage + Environment.NewLine + e : formattedMessage);
        }

    }
}
